/*
 * A Xamarin.Forms page that collects a phone number, a name and a starting point balance, creates
 * a customer from them and reports the outcome in popups. The constructor fills in the phone field
 * and subscribes to app-wide messages that reset the phone mask and refresh the welcome-text
 * checkbox. The add button runs Validate, checks the points limit and calls
 * CustomerServices.AddCustomer. It then branches on the returned code: 0 closes the modal and runs
 * the optional callback, 501 offers a way to the subscription page, and any other code shows the
 * error label.
 */
using Rg.Plugins.Popup.Services;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;
using CalvaLio.Pages.DashboardPages.SmsPages;
using CalvaLio.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.DashboardPages.CustomerPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewCustomerPage : ContentPage
    {
        /// <summary>
        /// Optional callback that receives the digits-only phone number after a successful add;
        /// when it is null nothing extra runs.
        /// </summary>
        Func<string, Task> _onFinish;

        /// <summary>
        /// Used only by the 501 branch to open the subscription page; the cast chain expects the
        /// main page to be a MasterDetailPage whose Master is a MenuPage.
        /// </summary>
        MenuPage MenuPage => (Application.Current.MainPage as MasterDetailPage).Master as MenuPage;

        /// <summary>
        /// An empty phoneNumber leaves the phone field blank, so OnAppearing focuses that field
        /// first.
        /// </summary>
        public NewCustomerPage(string phoneNumber = "", Func<string, Task> onFinish = null)
        {
            InitializeComponent();
            _onFinish = onFinish;
            NameEntry.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord);
            BillingServices.ValidateSubscription();
            PhoneEntry.Text = phoneNumber;
            // A mask update clears the text and swaps every behavior for a new
            // PhoneMaskEntryBehavior, so the new format starts from an empty field.
            MessagingCenter.Subscribe<String>("app", "PhoneMaskUpdated", (s) =>
            {
                PhoneEntry.Text = string.Empty;
                PhoneEntry.Behaviors.Clear();
                PhoneEntry.Behaviors.Add(new PhoneMaskEntryBehavior());
            });

            MessagingCenter.Subscribe<String>("app", "CountryUpdated", (s) =>
            {
                UpdateWelcomeTextCheckboxUi();
            });
            // Called directly as well, so the checkbox is correct before any CountryUpdated
            // message arrives.
            UpdateWelcomeTextCheckboxUi();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the focus call runs 150 ms after the page appears.
                await Task.Delay(150);
            }
            // Focus goes to the first empty field, phone before name; when both are filled nothing
            // is focused.
            if (string.IsNullOrEmpty(PhoneEntry.Text))
            {
                PhoneEntry.Focus();
            }
            else if (string.IsNullOrEmpty(NameEntry.Text))
            {
                NameEntry.Focus();
            }
        }

        public void UpdateWelcomeTextCheckboxUi()
        {
            // The welcome SMS option is usable only when a country ISO code is set; otherwise the
            // checkbox is disabled and RepairSmsGrid is shown. The saved preference is restored
            // only if its key exists; otherwise the checkbox keeps its current state.
            if (!string.IsNullOrWhiteSpace(App.CountryIsoCode))
            {
                IsSendWelcomeTextCheckBox.InputTransparent = false;
                IsSendWelcomeTextCheckBox.IsEnabled = true;
                RepairSmsGrid.IsVisible = false;
                if (Application.Current.Properties.ContainsKey("IsSendWelcomeText"))
                {
                    IsSendWelcomeTextCheckBox.IsChecked = (bool)Application.Current.Properties["IsSendWelcomeText"];
                }
            }
            else
            {
                IsSendWelcomeTextCheckBox.InputTransparent = true;
                IsSendWelcomeTextCheckBox.IsEnabled = false;
                RepairSmsGrid.IsVisible = true;
            }
        }

        async void AddCustomer_Clicked(object sender, EventArgs e)
        {
            if (Validate())
            {
                // ulong.Parse relies on PointsEntry_TextChanged having already turned the text
                // into a non-negative integer string.
                var adjustmentPoints = ulong.Parse(PointsEntry.Text);

                // For example, 150000 shows this popup and returns before the button goes busy, so
                // the service is never called.
                if(adjustmentPoints > 100000ul)
                {
                    await PopupNavigation.Instance.PushAsync(new MessagePopup
                    {
                        Header = "Limit Exceeded",
                        Message = "The maximum amount that can be earned in one transaction is 100,000 ★",
                        CloseButtonStyle = (Style)Application.Current.Resources["DangerButtonSmall"],
                        FontAwesomeIconText = "\uF071"
                    });
                    return;
                }

                (sender as Button).ShowBusy(true);
                // The digits-only number goes to the service, analytics and callback, while the
                // success popup shows the formatted PhoneEntry.Text.
                string phoneNumber = Utility.StripNonNumbers(PhoneEntry.Text);

                var result = await CustomerServices.AddCustomer(
                    phoneNumber,
                    NameEntry.Text,
                    adjustmentPoints,
                    IsSendWelcomeTextCheckBox.IsChecked,
                    string.Empty);

                if (result.Code == 0)
                {
                    // The page pops only when it sits in the navigation stack of the top modal
                    // page; if it was pushed some other way, the popup still appears but nothing
                    // is popped.
                    var topPage = Navigation.ModalStack.LastOrDefault();
                    if (topPage != null
                        && topPage.Navigation
                        .NavigationStack
                        .Contains(this))
                    {
                        await Navigation
                            .PopModalAsync();
                    }
                    // The translated template's <CustomerName> and <Points> placeholders are
                    // filled in; for example, 50 points becomes "50 ★".
                    string popupMessage = IsSendWelcomeTextCheckBox.IsChecked ? Utility.Translate("CustomerXAddedWithSms") : Utility.Translate("CustomerXAdded");
                    await PopupNavigation.Instance.PushAsync(new MessagePopup
                    {
                        Header = Utility.Translate("CustomerAdded"),
                        Message = popupMessage
                        .Replace("<CustomerName>", $"{PhoneEntry.Text} \"{NameEntry.Text}\"")
                        .Replace("<Points>", $"{adjustmentPoints} ★"),
                        AnimationName = "Star"
                    });
                    // Logged as "earned" with the same points that were sent to the service.
                    AnalyticServices.AddAnalytic(adjustmentPoints, "earned", phoneNumber, NameEntry.Text);
                    if (_onFinish != null)
                    {
                        await _onFinish(phoneNumber);
                    }

                }
                else if (result.Code == 501)
                {
                    // The second argument to PushAsync is true here and in the sub-user popup
                    // below; proceeding first opens the subscription page from the menu and then
                    // closes this modal the same way as the success branch.
                    await PopupNavigation.Instance.PushAsync(new ConfirmationPopup(async () =>
                    {
                        await MenuPage.GoToPage(MenuItemType.Subscription);
                        var topPage = Navigation.ModalStack.LastOrDefault();
                        if (topPage != null
                            && topPage.Navigation
                            .NavigationStack
                            .Contains(this))
                        {
                            await Navigation
                                .PopModalAsync();
                        }
                    })
                    {
                        Header = Utility.Translate("SubscriptionRequired"),
                        Message = result.GetMessage(),
                        SubmitButtonText = Utility.Translate("Proceed"),
                        AnimationName = "Bell"
                    },
                    true);
                }
                else
                {
                    // Any other code keeps the page open and shows the service's message in the
                    // error label.
                    ToggleError(result.GetMessage());
                }
                (sender as Button).HideBusy(true);
            }
        }

        bool Validate()
        {
            // Any earlier error is cleared first, so a passing check leaves no stale message;
            // empty fields are checked before the phone format.
            ToggleError();
            if (string.IsNullOrWhiteSpace(PhoneEntry.Text)
                || string.IsNullOrWhiteSpace(NameEntry.Text))
            {
                ToggleError(Utility.Translate("FieldCannotBeEmpty"));
                return false;
            }

            if (!Utility.IsValidPhoneNumber(Utility.StripNonNumbers(PhoneEntry.Text)))
            {
                ToggleError(Utility.Translate("PhoneFormatIncorrect"));
                return false;
            }

            return true;
        }

        public void ToggleError()
        {
            ErrorLabel.IsVisible = false;
        }

        public void ToggleError(string errorMessage)
        {
            ErrorLabel.IsVisible = true;
            ErrorLabel.Text = errorMessage;
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            var topPage = Navigation.ModalStack.LastOrDefault();
            if (topPage != null
                && topPage.Navigation
                .NavigationStack
                .Contains(this))
            {
                await Navigation
                    .PopModalAsync();
            }
        }

        void Decrement_Clicked(object sender, EventArgs e)
        {
            // The value stops at 0, so the unsigned subtraction never wraps around.
            var currentValue = ulong.Parse(PointsEntry.Text);
            currentValue = currentValue > 0 ? currentValue - 1 : currentValue;
            PointsEntry.Text = currentValue.ToString();
        }

        void Increment_Clicked(object sender, EventArgs e)
        {
            var currentValue = ulong.Parse(PointsEntry.Text);
            // There is no cap here; setting Text fires PointsEntry_TextChanged, which clamps the
            // value to Constants.MaxPoints.
            currentValue++;
            PointsEntry.Text = currentValue.ToString();
        }

        void PhoneEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhoneEntryPlaceholder.IsVisible = string.IsNullOrEmpty(PhoneEntry.Text);
            // Trim removes dots only at the ends, so ".555." becomes "555" while inner dots stay.
            if (PhoneEntry.Text.Contains("."))
            {
                PhoneEntry.Text = PhoneEntry.Text.Trim('.');
            }
        }

        void PointsEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text is parsed as a double, rounded and clamped: "12.6" becomes 13, "-4" becomes 0
            // through Math.Max, and Math.Round rounds "2.5" to 2. Empty or non-numeric text
            // becomes "0". Writing Text raises this event again, but the second pass finds the
            // same normalised value and writes nothing new.
            if (double.TryParse(PointsEntry.Text, out var val))
            {
                var rounded = (ulong)Math.Max(0, Math.Round(val));
                if (rounded > Constants.MaxPoints)
                {
                    PointsEntry.Text = Constants.MaxPoints.ToString();
                }
                else
                {
                    PointsEntry.Text = rounded.ToString();
                }
            }
            else
            {
                PointsEntry.Text = "0";
            }
            ulong.TryParse(PointsEntry.Text, out var points);
            // At zero the decrement button is greyed and ignores taps; any positive value restores
            // its colour and input.
            if (points == 0)
            {
                DecrementButton.TextColor = DecrementButton.BorderColor = (Color)Application.Current.Resources["LightGray"];
                DecrementButton.InputTransparent = true;
            }
            else
            {
                DecrementButton.TextColor = DecrementButton.BorderColor = (Color)Application.Current.Resources["SnapGreen"];
                DecrementButton.InputTransparent = false;
            }
        }

        async void IsSendWelcomeTextCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Stored as a bool to match the cast in UpdateWelcomeTextCheckboxUi;
            // SavePropertiesAsync writes it to storage so the choice carries over to later visits.
            Application.Current.Properties["IsSendWelcomeText"] = (sender as CheckBox).IsChecked;
            await Application.Current.SavePropertiesAsync();
        }

        async void RepairSmsTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            (sender as Layout).InputTransparent = true;
            // The tapped layout stays input-transparent while navigating, which blocks repeat taps
            // until the await finishes. Sub-users get a popup telling them to contact their admin
            // instead of the country-code page.
            if (!Utility.IsSubuser())
            {
                await Navigation.PushAsync(new SetCountryCodePage(false));
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new MessagePopup
                {
                    Header = Utility.Translate("ContactYourAdmin"),
                    Message = Utility.Translate("SmsNotSetupByAdmin")
                }, true);
            }
            (sender as Layout).InputTransparent = false;
        }
    }
}
