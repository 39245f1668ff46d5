/*
 * Runs a two-step password change: the first step asks the account service to email a code, then
 * shows a second step where the user enters that code and a new password. Which step is visible is
 * the shared state. It decides whether OnAppearing focuses the code field, and a successful update
 * resets the page to step one and removes it from navigation if it is still on the stack.
 * Validation and service errors share one label, which each attempt hides first.
 */
namespace CalvaLio.Pages.DashboardPages.ProfilePages {
    using System;
    using System.IdentityModel.Tokens.Jwt;
    using System.Linq;
    using System.Threading.Tasks;
    using Rg.Plugins.Popup.Services;
    using CalvaLio.Extensions;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage {
        
        public ChangePasswordPage() {
            this.InitializeComponent();
            this.CodeEntry.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
        }

        protected override async void OnAppearing() {
            base.OnAppearing();
            if (Step2Container.IsVisible) {

                // Only Android waits 150 ms before focusing the code field; other platforms focus
                // at once.
                if (Device.RuntimePlatform == Device.Android) {
                    await Task.Delay(150);
                }

                CodeEntry.Focus();
            }
        }

        async void SendEmail_Clicked(object sender, EventArgs e) {
            ButtonExtension.ShowBusy(sender as Button, true);

            ToggleError();
            var response = await Services.AccountServices.EmailCode();
            // A response Code of 0 counts as success, and any other value keeps step one visible
            // and shows the service's message.
            if (response.Code == 0) {
                Step1Container.IsVisible = false;
                Step2Container.IsVisible = true;

                if (Device.RuntimePlatform == Device.Android) {
                    await Task.Delay(150);
                }

                CodeEntry.Focus();
            } else {
                ToggleError(response.GetMessage());
            }

            // Runs after both outcomes, so the button leaves its busy state whether the code was
            // sent or not.
            ButtonExtension.HideBusy(sender as Button, true);
        }

        async void Update_Clicked(object sender, EventArgs e) {
            ButtonExtension.ShowBusy(sender as Button, true);

            // A failed validation skips the service call but still falls through to HideBusy.
            if (Validate()) {
                var response = await Services.AccountServices.ResetPassword(CodeEntry.Text, CreatePasswordEntry.GetPassword());

                if (response.Code == 0) {
                    await PopupNavigation.Instance.PushAsync(new Controls.MessagePopup { Header = CustomClasses.Utility.Translate("Updated"), Message = CustomClasses.Utility.Translate("YourPasswordHasBeenUpdated") });
                    // Clearing both fields and showing step one again leaves the page fresh if it
                    // stays reachable.
                    CodeEntry.Text = string.Empty;
                    CreatePasswordEntry.ClearPassword();
                    Step1Container.IsVisible = true;
                    Step2Container.IsVisible = false;

                    if (Navigation.NavigationStack.Contains(this)) {
                        Navigation.RemovePage(this);
                    }
                } else {
                    ToggleError(response.GetMessage());
                }
            }

            ButtonExtension.HideBusy(sender as Button, true);
        }

        bool Validate() {
            ToggleError();
            // Empty or whitespace-only fields are checked before the password rules, so only the
            // first failing message appears.
            if (string.IsNullOrWhiteSpace(CodeEntry.Text) || string.IsNullOrWhiteSpace(CreatePasswordEntry.GetPassword())) {
                ToggleError(CustomClasses.Utility.Translate("FieldCannotBeEmpty"));
                return false;
            }

            if (!CreatePasswordEntry.IsValidPassword()) {
                ToggleError(CustomClasses.Utility.Translate("PasswordDoesNotMeetRequirements"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hides the label without clearing its text, which the overload below replaces before
        /// showing it again.
        /// </summary>
        public void ToggleError() {
            ErrorLabel.IsVisible = false;
        }

        public void ToggleError(string errorMessage) {
            ErrorLabel.IsVisible = true;
            ErrorLabel.Text = errorMessage;
        }
    }
}
