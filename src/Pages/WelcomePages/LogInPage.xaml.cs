/*
 * Runs the login screen. The constructor fills the email-or-username field from the persisted
 * "Email" app property, and OnAppearing focuses the first empty field. Login_Clicked checks the
 * input locally with Validate, then calls AccountServices.LogIn; text without "@" is sent as a
 * username. Code 0 saves the entered text and replaces the app's MainPage, code 202 shows a
 * verification popup, and any other code shows its message in ErrorLabel. Clearing the field
 * erases the saved value.
 */
using Rg.Plugins.Popup.Services;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.CustomRenderers;
using CalvaLio.Extensions;
using CalvaLio.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.WelcomePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogInPage : ContentPage
    {
        public LogInPage()
        {
            InitializeComponent();

            // The key can exist with a null value, because clearing the field stores null there.
            if (Application.Current.Properties.ContainsKey("Email")
                && Application.Current.Properties["Email"] != null)
            {
                EmailOrUsernameEntry.Text = (string)Application.Current.Properties["Email"];
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Only one field gets focus. If "Email" was prefilled, focus goes to the password
            // field, and if both fields hold text, neither is focused.
            if (string.IsNullOrEmpty(EmailOrUsernameEntry.Text))
            {
                if (Device.RuntimePlatform == Device.Android) await Task.Delay(150);
                EmailOrUsernameEntry.Focus();
            }
            else if (string.IsNullOrEmpty(PasswordEntry.Text))
            {
                if (Device.RuntimePlatform == Device.Android) await Task.Delay(150);
                PasswordEntry.Focus();
            }
        }

        private async void ForgotPassword_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy(false);
            await Navigation.PushModalAsync(new NavigationSheetPage(new RecoverPasswordPage()));
            (sender as Button).HideBusy(false);
        }

        private async void Login_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy(true);
            if (Validate())
            {
                var loginResponse = await AccountServices.LogIn(EmailOrUsernameEntry.Text, PasswordEntry.Text, !EmailOrUsernameEntry.Text.Contains("@"));
                if (loginResponse.Code == 0)
                {
                    // The entered text is stored under "Email" even when it is a username, so the
                    // next LogInPage prefills it.
                    Application.Current.Properties["Email"] = EmailOrUsernameEntry.Text;
                    await Application.Current.SavePropertiesAsync();
                    // Replacing MainPage discards this page rather than pushing onto its
                    // navigation stack.
                    Application.Current.MainPage = new DashboardPages.MainPage();
                }
                else if (loginResponse.Code == 202)
                {
                    await PopupNavigation.Instance.PushAsync(new MessagePopup()
                    {
                        Header = Utility.Translate("VerificationNeeded"),
                        Message = loginResponse.GetMessage(),
                        CloseButtonStyle = (Style)Application.Current.Resources["DangerButtonSmall"],
                        AnimationName = "Mail"
                    }, true);
                }
                else
                {
                    ToggleError(loginResponse.GetMessage());
                }
            }
            (sender as Button).HideBusy(true);
        }

        private bool Validate()
        {
            // Hiding the error first means a passing validation leaves no stale message from an
            // earlier attempt.
            ToggleError();

            if (string.IsNullOrWhiteSpace(EmailOrUsernameEntry.Text)
                || string.IsNullOrWhiteSpace(PasswordEntry.Text))
            {
                ToggleError(Utility.Translate("FieldCannotBeEmpty"));
                return false;
            }
            else if (EmailOrUsernameEntry.Text.Contains("@"))
            {
                if (!Utility.IsValidEmail(EmailOrUsernameEntry.Text))
                {
                    ToggleError(Utility.Translate("EmailFormatIncorrect"));
                    return false;
                }
            }
            else
            {
                // Usernames need at least 3 characters. For example, "ab" fails the length check
                // and "a_b" fails the character check, because only letters, digits, '.' and '-'
                // are allowed.
                if (EmailOrUsernameEntry.Text.Length < 3)
                {
                    ToggleError(Utility.Translate("UsernameLengthError"));
                    return false;
                }
                else if (!EmailOrUsernameEntry.Text.All(c => char.IsLetterOrDigit(c) || c == '.' || c == '-'))
                {
                    ToggleError(Utility.Translate("UsernameCharacterError"));
                    return false;
                }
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

        /// <summary>
        /// Text that is only whitespace also clears the stored value. Non-empty edits are never
        /// saved here; only a successful login writes "Email".
        /// </summary>
        private async void EmailOrUsernameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                Application.Current.Properties["Email"] = null;
                await Application.Current.SavePropertiesAsync();
            }
        }
    }
}
