/*
 * Drives a sign-up form: on submit it validates the email, name and password fields, calls the
 * account service, and on success shows a verification popup, saves the email in persisted
 * application properties and pushes the login page. Validation and service failures share one
 * error label. A separate button opens the terms page modally.
 */
using Rg.Plugins.Popup.Services;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.WelcomePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : ContentPage
    {
        public SignUpPage()
        {
            InitializeComponent();
            NameEntry.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.Android)
            {
                // Android waits 150 ms before requesting focus; other platforms focus the email
                // field at once.
                await Task.Delay(150);
            }
            EmailEntry.Focus();
        }

        private async void SignUp_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy(true);

            if (Validate())
            {
                // Trimming happens only after validation passed, so the trimmed email is what gets
                // sent, shown in the popup and saved.
                EmailEntry.Text = EmailEntry.Text.Trim();
                var serviceResponse = await AccountServices.SignUp(EmailEntry.Text, NameEntry.Text, CreatePasswordEntry.GetPassword());
                // A code of zero counts as success; any other code shows the response's message in
                // the error label.
                if (serviceResponse.Code == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new MessagePopup { Header = Utility.Translate("VerificationNeeded"), Message = Utility.Translate("VerificationInstruction").Replace("<Email>", EmailEntry.Text), AnimationName = "Mail" }, true);
                    Application.Current.Properties["Email"] = EmailEntry.Text;
                    // Properties are written to storage here, so the saved email outlasts an app
                    // restart.
                    await Application.Current.SavePropertiesAsync();
                    await Navigation.PushAsync(new LogInPage());
                }
                else
                {
                    ToggleError(serviceResponse.GetMessage());
                }
            }
            (sender as Button).HideBusy(true);
        }

        private bool Validate()
        {
            // Hides any earlier error first, so a passing check leaves the label hidden.
            ToggleError();
            if (string.IsNullOrWhiteSpace(EmailEntry.Text) || string.IsNullOrWhiteSpace(NameEntry.Text) || string.IsNullOrWhiteSpace(CreatePasswordEntry.GetPassword()))
            {
                ToggleError(Utility.Translate("FieldCannotBeEmpty"));
                return false;
            }
            // Checks run in order and stop at the first failure, so only one message is ever
            // shown.
            if (!Utility.IsValidEmail(EmailEntry.Text))
            {
                ToggleError(Utility.Translate("EmailFormatIncorrect"));
                return false;
            }
            if (!CreatePasswordEntry.IsValidPassword())
            {
                ToggleError(Utility.Translate("PasswordDoesNotMeetRequirements"));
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

        private async void Terms_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy(false);
            // The button stays busy until the modal push completes.
            await Navigation.PushModalAsync(new NavigationSheetPage(new TermsPage()));
            (sender as Button).HideBusy(false);
        }
    }
}
