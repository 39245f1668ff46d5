/*
 * Looks up a customer by phone number and sends the user to a profile, an offer to create the
 * customer, or an inline error. The constructor subscribes to the "PhoneMaskUpdated" message and
 * then runs Load under a busy screen. Load fetches SMS settings, may ask for a venue country,
 * stores the country's phone format example and broadcasts the mask update, then fetches rewards.
 * The search and transaction-history pages hand back a phone number through a callback, which
 * refills the entry and reruns Find_Clicked. On Android every focus request waits 150 ms first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;
using CalvaLio.Pages.DashboardPages.SmsPages;
using CalvaLio.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.DashboardPages.CustomerPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerPage : ContentPage
    {
        /// <summary>
        /// Works only while the main page is a MasterDetailPage; otherwise the null from the
        /// as-cast makes the .Master access throw.
        /// </summary>
        private MenuPage MenuPage => (Application.Current.MainPage as MasterDetailPage).Master as MenuPage;

        public CustomerPage()
        {
            InitializeComponent();

            // Clearing the behaviors before adding a fresh PhoneMaskEntryBehavior leaves exactly
            // one mask behavior on the entry, and the text is emptied so no number stays formatted
            // with the old mask.
            MessagingCenter.Subscribe<string>("app", "PhoneMaskUpdated", (s) =>
            {
                //reset entry
                PhoneEntry.Text = string.Empty;
                PhoneEntry.Behaviors.Clear();
                PhoneEntry.Behaviors.Add(new PhoneMaskEntryBehavior());
            });

            // Runs once per page instance, from the constructor and not from OnAppearing, so
            // returning to this page does not reload settings or rewards.
            LoadWithBusyScreen();
        }

        //use this to open a busyscreen before running your onappearing methods
        private void LoadWithBusyScreen()
        {

            // The work is posted to the main thread, so the constructor returns before Load
            // finishes and the busy screen covers the whole load.
            Device.BeginInvokeOnMainThread(async () =>
            {
                BusyScreen.Show();
                await Load();
                BusyScreen.Hide();
            });
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.Android)
            {
                await Task.Delay(150);
            }

            PhoneEntry.Focus();
        }

        private async Task Load()
        {
            // The country and phone-mask steps run only when the settings call succeeds; rewards
            // are fetched either way.
            var smsSettingsResult = await Utility.TryToGetAndStoreSmsSettingsInApp();

            if (smsSettingsResult)
            {
                // A subuser with no country code skips the picker and the entry is focused
                // instead.
                if (App.CountryIsoCode == null && !Utility.IsSubuser()) //subusers dont have access to country settings and dont need them, based on their stores assigned country
                {
                    //first time venue access, need to define venue country
                    await Navigation.PushModalAsync(new NavigationSheetPage(new SetCountryCodePage(true)));
                }
                else
                {
                    PhoneEntry.Focus();
                }

                //always do this to update phone mask
                if (!Application.Current.Properties.ContainsKey("PhoneFormatExample"))
                {
                    // If no country matches, for example when App.CountryIsoCode is still null,
                    // nothing is saved and no message is sent, so the check repeats on the next
                    // load.
                    var countrySettings = Constants.Countries.FirstOrDefault(c => c.IsoCode == App.CountryIsoCode);
                    if (countrySettings != null)
                    {
                        //we saved a default country earlier, so select a set it as default
                        Application.Current.Properties["PhoneFormatExample"] = countrySettings.PhoneFormatExample;

                        await Application.Current.SavePropertiesAsync();
                        //this triggers the phone number entry behavior to apply an appropriate number mask as per the selected country
                        MessagingCenter.Send("app", "PhoneMaskUpdated");
                    }
                }
            }

            var rewardResult = await RewardServices.GetRewards();

            // A nonzero code shows an error popup; on success the rewards result is not used in
            // this page.
            if (rewardResult.Code != 0)
            {
                await PopupNavigation.Instance.PushAsync(new MessagePopup() { Header = Utility.Translate("AnErrorOccured"), Message = rewardResult.GetMessage() });
                return;
            }
        }

        /// <summary>
        /// Also called directly, with FindButton as sender and null event args, from the search and
        /// transaction callbacks.
        /// </summary>
        private async void Find_Clicked(object sender, System.EventArgs e)
        {
            if (Validate())
            {
                (sender as Button).ShowBusy(true);

                // The lookup uses the stripped number, while the 303 popup message below shows the
                // entry text as typed.
                var phoneNumber = Utility.StripNonNumbers(PhoneEntry.Text);

                var result = await CustomerServices.GetCustomer(phoneNumber);

                if (result.Code == 0)
                {
                    int id = result.Id;
                    string name = result.Content.Name;
                    ulong earned = result.Content.Earned;
                    ulong redeemed = result.Content.Redeemed;
                    ulong points = result.Content.Points;
                    string phone = result.Content.Phone;
                    string notes = result.Content.Notes;
                    string joinDate = result.Content.JoinDate;


                    await OpenCustomerModal(id, name, earned, redeemed, points, phone, notes, joinDate);
                }
                else if (result.Code == 303)
                {

                    // Choosing Yes opens NewCustomerPage with the stripped number and a null
                    // callback; that push is not awaited.
                    await PopupNavigation.Instance.PushAsync(new ConfirmationPopup((async () =>
                    {
                        Navigation.PushModalAsync(new NavigationSheetPage(new NewCustomerPage(phoneNumber, null)));

                    }))
                    {

                        Header = Utility.Translate("AddCustomerQuestionMark"),
                        Message = result.GetMessage().Replace("<PhoneNumber>", PhoneEntry.Text),
                        SubmitButtonText = Utility.Translate("Yes"),
                        SubmitButtonStyle = (Style)Application.Current.Resources["PrimaryButtonSmall"],
                        CancelButtonText = Utility.Translate("No"),
                        AnimationName = "Bell"

                    });

                }
                else
                {
                    // Any code other than 0 or 303 shows the service message under the entry and
                    // refocuses it.
                    ToggleError(result.GetMessage());

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await Task.Delay(150);
                    }

                    PhoneEntry.Focus();
                }

                (sender as Button).HideBusy(true);
            }
            else
            {
                // Validate has already shown the reason, so only focus is restored.
                if (Device.RuntimePlatform == Device.Android)
                {
                    await Task.Delay(150);
                }

                PhoneEntry.Focus();
            }
        }

        private async void AdvancedSearch_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy();

            // The busy state is cleared once the push completes, not when the search page closes;
            // a blank phone from the callback changes nothing.
            await Navigation.PushModalAsync(new NavigationSheetPage(new CustomerSearchPage(async (phone) =>
            {
                if (!string.IsNullOrWhiteSpace(phone))
                {
                    PhoneEntry.Unfocus();
                    PhoneEntry.Text = phone;
                    Find_Clicked(FindButton, null);
                }

            })));

            (sender as Button).HideBusy();
        }

        private async Task OpenCustomerModal(int id, string name, ulong earned, ulong redeemed, ulong points, string phone, string notes, string joinDate)
        {
            PhoneEntry.Unfocus();

            // The callback clears and refocuses the entry; when it is invoked is decided by
            // CustomerProfilePage.
            await Navigation.PushModalAsync(new NavigationSheetPage(new CustomerProfilePage(id, name, earned, redeemed, points, phone, notes, joinDate, true, (async () =>
            {
                PhoneEntry.Text = string.Empty;

                if (Device.RuntimePlatform == Device.Android)
                {
                    await Task.Delay(150);
                }

                PhoneEntry.Focus();
            }))));

        }

        bool Validate()
        {
            // The old error is hidden first, so it stays hidden when both checks pass.
            ToggleError();

            if (string.IsNullOrWhiteSpace(PhoneEntry.Text))
            {
                ToggleError(Utility.Translate("FieldCannotBeEmpty"));
                return false;
            }
            else if (!Utility.IsValidPhoneNumber(Utility.StripNonNumbers(PhoneEntry.Text)))
            {
                ToggleError(Utility.Translate("PhoneFormatIncorrect"));
                return false;
            }
            else
            {
                return true;
            }
        }

        private async void AddCustomer_Clicked(object sender, System.EventArgs e)
        {
            (sender as Button).ShowBusy();
            ToggleError();

            // Unlike search, the returned phone only fills the entry and does not start a lookup.
            await Navigation.PushModalAsync(new NavigationSheetPage(new NewCustomerPage(string.Empty, async (phone) =>
            {
                PhoneEntry.Text = phone;

            })));

            (sender as Button).HideBusy();
        }

        /// <summary>
        /// The overload with no argument hides the error label; the one with a message shows it
        /// with that text.
        /// </summary>
        public void ToggleError()
        {
            ErrorLabel.IsVisible = false;
        }

        public void ToggleError(string errorMessage)
        {
            ErrorLabel.IsVisible = true;
            ErrorLabel.Text = errorMessage;
        }

        private void Menu_Clicked(object sender, System.EventArgs e)
        {
            (App.Current.MainPage as MainPage).IsPresented = true;
        }

        private void PhoneEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The custom placeholder label is visible only while the entry is empty.
            PhoneEntryPlaceholder.IsVisible = string.IsNullOrEmpty(PhoneEntry.Text);

            // Trim removes only leading and trailing dots, so "555." becomes "555" while a dot in
            // the middle stays.
            if (PhoneEntry.Text.Contains("."))
            {
                PhoneEntry.Text = PhoneEntry.Text.Trim('.');
            }
        }

        private async void TransactionHistory_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy();

            // Same flow as advanced search: a nonblank phone from the transactions page fills the
            // entry and runs the lookup.
            await Navigation.PushModalAsync(new NavigationSheetPage(new TransactionsPage(async (phone) =>
            {
                if (!string.IsNullOrWhiteSpace(phone))
                {
                    PhoneEntry.Unfocus();
                    PhoneEntry.Text = phone;
                    Find_Clicked(FindButton, null);
                }

            })));

            (sender as Button).HideBusy();
        }
    }
}
