/*
 * Shows whether the user has an active subscription and lets them buy or cancel one. Load asks
 * BillingServices to validate the subscription, then fetches the localized store price, and
 * switches between the subscribed layout (with next billing date) and the purchase layout (with
 * price and any introductory price). LoadWithBusyScreen wraps Load in a busy overlay on the main
 * thread and runs from the constructor, from later appearances and from the refresh button.
 * _hasLoaded lets handlers skip the next appearance's reload, and _isProcessingPayment keeps the
 * overlay up while a purchase is running.
 */
using System;
using System.Threading.Tasks;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;
using CalvaLio.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.DashboardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionPage : ContentPage
    {
        /// <summary>
        /// Set on the first OnAppearing so that appearance does not repeat the constructor's load;
        /// handlers that open other screens clear it so the next appearance skips one reload.
        /// </summary>
        bool _hasLoaded;
        /// <summary>
        /// True while UpgradeButton_Clicked awaits the purchase; LoadWithBusyScreen checks it so a
        /// reload finishing mid-purchase does not hide the overlay the purchase still needs.
        /// </summary>
        bool _isProcessingPayment;

        /// <summary>
        /// Both casts use as, so if the root is not a MasterDetailPage the Master access throws a
        /// NullReferenceException.
        /// </summary>
        private MenuPage MenuPage => (Application.Current.MainPage as MasterDetailPage).Master as MenuPage;

        public SubscriptionPage()
        {
            InitializeComponent();
            // Starts the first load; OnAppearing skips its reload the first time because
            // _hasLoaded is still false.
            LoadWithBusyScreen();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_hasLoaded)
            {
                LoadWithBusyScreen();
            }
            _hasLoaded = true;
        }

        private async void SubscriptionListView_Refreshing(object sender, EventArgs e)
        {
            await Load();
        }

        private void LoadWithBusyScreen()
        {
            // Marshals to the main thread because BusyScreen and the labels are UI; the lambda is
            // async void, so callers return before Load finishes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                BusyScreen.Show();
                await Load();

                if (!_isProcessingPayment)
                {
                    BusyScreen.Hide();
                }
            });
        }

        private async Task Load()
        {
            try
            {
                // Clears any earlier error before a new attempt.
                ToggleError();

                var response = await BillingServices.ValidateSubscription();

                // Code 0 means success; any other code shows the purchase layout with only the
                // refresh button and a generic error.
                if (response.Code == 0)
                {
                    var localizedPriceResponse = await BillingServices.GetLocalizedPrice();

                    if (localizedPriceResponse.Code == 0)
                    {
                        var subscriptionProduct = localizedPriceResponse.Content as Plugin.InAppBilling.InAppBillingProduct;

                        // isActive and expireEpoch are read dynamically from Content; a missing or
                        // wrongly typed value throws and is caught below.
                        if ((bool)response.Content.isActive)
                        {
                            AlreadySubscribedLayout.IsVisible = true;
                            SubscriptionNeededLayout.IsVisible = false;

                            // expireEpoch is milliseconds since the Unix epoch in UTC; for example
                            // 86,400,000 gives 2 January 1970 UTC, which is then shown in the
                            // device's local zone.
                            DateTime utcTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                            utcTime = utcTime.AddMilliseconds((double)response.Content.expireEpoch);
                            var date = utcTime.ToLocalTime().ToShortDateString();

                            SubscribedDescriptionLabel.Text = Utility.Translate("AlreadySubscribed");
                            NextBillingDateLabel.Text = Utility.Translate("NextBillingDate").Replace("<ExpireDate>", date);
                        }
                        else
                        {
                            AlreadySubscribedLayout.IsVisible = false;
                            SubscriptionNeededLayout.IsVisible = true;

                            RefreshButton.IsVisible = false;
                            UpgradeButton.IsVisible = true;

                            SubscriptionNameLabel.Text = subscriptionProduct.Name + ":";

                            // With an introductory price, the regular price is shown struck
                            // through and the introductory price becomes the monthly price.
                            if (!string.IsNullOrWhiteSpace(subscriptionProduct.AndroidExtras.LocalizedIntroductoryPrice))
                            {
                                StrikeThroughPriceLabel.IsVisible = true;
                                StrikeThroughPriceLabel.Text = subscriptionProduct.LocalizedPrice ?? "";
                                PriceLabel.Text = subscriptionProduct.AndroidExtras.LocalizedIntroductoryPrice + " / " + Utility.Translate("month");

                                PromotionalPeriodLabel.IsVisible = true;
                            }
                            else
                            {
                                StrikeThroughPriceLabel.IsVisible = false;
                                PriceLabel.Text = subscriptionProduct.LocalizedPrice + " / " + Utility.Translate("month");

                                PromotionalPeriodLabel.IsVisible = false;
                            }

                            SubscriptionDescriptionLabel.Text = Utility.Translate("AndroidSubscriptionDescription")
                                .Replace("<CurrencyCode>", subscriptionProduct.CurrencyCode);
                        }
                    }
                    else
                    {
                        ToggleError(localizedPriceResponse.GetMessage());
                    }
                }
                else
                {
                    AlreadySubscribedLayout.IsVisible = false;
                    SubscriptionNeededLayout.IsVisible = true;
                    RefreshButton.IsVisible = true;
                    UpgradeButton.IsVisible = false;

                    ToggleError(Utility.Translate("AnErrorOccured"));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only written to the console; no error label is shown and
                // execution continues to end the refresh.
                Console.WriteLine(ex.Message);
            }

            // Normalize Android ListView behaviour on refreshing - pull ListView down to be normalized
            if (Device.RuntimePlatform == Device.Android)
            {
                await Task.Delay(150);
            }
            // Runs after both successful and caught failed loads so the pull-to-refresh indicator
            // is stopped.
            SubscriptionListView.EndRefresh();
        }

        private async void UpgradeButton_Clicked(object sender, EventArgs e)
        {
            ToggleError();
            _isProcessingPayment = true;

            BusyScreen.Show();
            (sender as Button).ShowBusy(true);
            // Makes the next OnAppearing skip its reload; on success Load is called directly below
            // instead.
            _hasLoaded = false;

            var response = await BillingServices.MakeInAppPurchase();

            if (response.Code == 0)
            {
                // Runs while _isProcessingPayment is still true, so Load's caller here keeps the
                // overlay until the lines below.
                await Load();
            }
            else
            {
				ToggleError(response.GetMessage());
            }

            (sender as Button).HideBusy(true);
			BusyScreen.Hide();
            // Reset only after the overlay is hidden, so any background reload ending earlier left
            // it visible.
            _isProcessingPayment = false;
        }

        private void RefreshButton_Clicked(object sender, EventArgs e)
        {
            LoadWithBusyScreen();
        }

        /// <summary>
        /// The overload without a message hides the error label; the one with a message shows it.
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

        private void Menu_Clicked(object sender, EventArgs e)
        {
            (Application.Current.MainPage as MainPage).IsPresented = true;
        }

        private async void CancelSubscription_Clicked(object sender, EventArgs e)
        {
            ConfirmationPopup popup = new ConfirmationPopup(async() => {
                // Runs only when the user confirms in the popup; opens the store's subscription
                // management page for this app's package and the fixed sku in the browser.
                await Browser.OpenAsync("https://play.google.com/store/account/subscriptions?package=" + AppInfo.PackageName + "&sku=" + "completeplan_01");
            }) {               
                Header = Utility.Translate("CancelSubscription"),
                Message = Utility.Translate("CancelSubscriptionWarning"),
                SubmitButtonStyle = (Style)Application.Current.Resources["DangerButton"],
                SubmitButtonText = Utility.Translate("Proceed")
            };

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
        }

        private async void TermsButton_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy();
            // Skips the reload on the appearance that follows closing the terms modal.
            _hasLoaded = false;
            await Navigation.PushModalAsync(new Controls.NavigationSheetPage(new Pages.WelcomePages.TermsPage()));
            (sender as Button).HideBusy();
        }
    }
}
