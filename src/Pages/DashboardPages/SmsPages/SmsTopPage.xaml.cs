using FFImageLoading.Svg.Forms;
using Newtonsoft.Json;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Button = Xamarin.Forms.Button;

namespace CalvaLio.Pages.DashboardPages.SmsPages
{
    public partial class SmsTopPage : ContentPage
    {
        #region Constructors

        public SmsTopPage()
        {
            InitializeComponent();

            // Any sender of "CountryUpdated" with a string argument triggers a UI refresh, so the
            // label follows changes made elsewhere. The subscription is never removed here, so it
            // lasts as long as the page object.
            MessagingCenter.Subscribe<string>("app", "CountryUpdated", (s) => {
                UpdateSelectedCountryUi();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Refreshes on every appearance so the country shows correctly after returning from
            // SetCountryCodePage.
            UpdateSelectedCountryUi();
        }

        #endregion

        #region Data handling

        /// <summary>
        /// Loads data using the BusyScreen that is an overlay on the screen locking usage in the process.
        /// </summary>
        public void LoadWithBusyScreen()
        {
            // Runs on the main thread because Load updates labels and the list view, and the busy
            // overlay blocks input until the load finishes.
            Device.BeginInvokeOnMainThread(async () => {
                BusyScreen.Show();

                await Load();

                BusyScreen.Hide();
            });
        }

        /// <summary>
        /// Load try to get the SMS settings in the app.
        /// </summary>
        private async Task Load()
        {
            await Utility.TryToGetAndStoreSmsSettingsInApp();

            // Update the UI based on the result
            UpdateSelectedCountryUi();

            // EndRefresh is reached from both pull-to-refresh and the busy-screen load, so the
            // Android delay applies to both paths.
            if (Device.RuntimePlatform == Device.Android)
                // Need to wait as the EndRefresh() only does NOT work without it on Android
                await Task.Delay(150);

            PageListView.EndRefresh();
        }

        /// <summary>
        /// Will update the UI to the correct country
        /// </summary>
        public void UpdateSelectedCountryUi()
        {
            if (!string.IsNullOrWhiteSpace(App.CountryIsoCode))
            {
                // Matches the stored ISO code exactly against Constants.Countries and takes the
                // first hit.
                var country = Constants.Countries.FirstOrDefault(c => c.IsoCode == App.CountryIsoCode);

                if (country != null)
                {
                    CountryMetaContainer.IsVisible = true;
                    FlagImage.Source = country.ImageSource;
                    CountryCodeLabel.Text = country.PhoneCode;
                    CountryNameLabel.Text = country.Name;
                    CountryNameLabel.TextColor = Color.Black;
                    return;
                }
            }

            // Not enabled no country selected
            CountryMetaContainer.IsVisible = false;
            CountryNameLabel.Text = Utility.Translate("NotEnabled");
            CountryNameLabel.TextColor = (Color)Application.Current.Resources["FailureRed"];
            // Clearing the stored code keeps the app state in line with the screen, so a code that
            // matches no country is treated the same as no country set.
            App.CountryIsoCode = null;
        }

        #endregion

        #region Events

        /// <summary>
        /// This handler is async void, so an exception thrown in Load is not returned to any
        /// caller.
        /// </summary>
        private async void PageListView_Refreshing(object sender, EventArgs e)
        {
            await Load();
        }

        /// <summary>
        /// This will call the flyout to appear
        /// </summary>
        private void Menu_Clicked(object sender, EventArgs e)
        {
            (Application.Current.MainPage as MainPage).IsPresented = true;
        }

        /// <summary>
        /// Push the setting page thet enables the user to input phone code and see the flag for the country selected
        /// </summary>
        private async void ChangeCountry_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy();

            await Navigation.PushAsync(new SetCountryCodePage(false));

            (sender as Button).HideBusy();
        }

        /// <summary>
        /// Show the welcomes message settings.
        /// </summary>
        private async void WelcomeSmsButton_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new WelcomeSmsPage());
        }

        /// <summary>
        /// Show the generic sms settings.
        /// </summary>
        private async void SendSmsButton_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SendSmsPage());
        }

        #endregion
    }
}
