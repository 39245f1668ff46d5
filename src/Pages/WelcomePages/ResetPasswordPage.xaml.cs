/*
 * Lets a user reset their password with a code and a new password. Tapping the update button
 * validates both fields locally, then sends them to AccountServices.ResetPassword. A zero response
 * code shows a success popup and closes the modal page; any other code shows the service's
 * message. Validate and the two ToggleError overloads share ErrorLabel: one hides it, the other
 * shows text. The button stays busy from the tap until validation fails or the request finishes.
 */
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;
using CalvaLio.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.WelcomePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordPage : ContentPage
    {
        public ResetPasswordPage()
        {
            InitializeComponent();
            // The reset code is entered with the keyboard set to capitalize each character.
            CodeEntry.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android, focus waits 150 ms; other platforms focus at once.
                await Task.Delay(150);
            }
            CodeEntry.Focus();
        }

        async void Update_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy(true);

            // Validate
            if (Validate())
            {
                ServiceResponse resp = await AccountServices.ResetPassword(CodeEntry.Text, CreatePasswordEntry.GetPassword());
                // Only code 0 counts as success; every other code is shown as an error through
                // GetMessage.
                if (resp.Code == 0)
                {
                    // Display message saying password was successfully reset
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new MessagePopup()
                    {
                        Header = Utility.Translate("Updated"),
                        Message = Utility.Translate("YourPasswordHasBeenUpdated")
                    }, true);

                    // Close the modal page
                    var topView = Navigation.ModalStack.LastOrDefault();
                    // The pop happens only when this page is in the top modal's navigation stack,
                    // so a page not shown modally is left in place.
                    if (topView != null && topView.Navigation.NavigationStack.Contains(this))
                    {
                        await Navigation.PopModalAsync();
                    }
                }
                else
                {
                    ToggleError(resp.GetMessage());
                }
            }

            (sender as Button).HideBusy(true);
        }

        bool Validate()
        {
            // Any earlier error is hidden first, so input that passes validation leaves no stale
            // message.
            ToggleError();

            // Check if empty
            if (string.IsNullOrWhiteSpace(CodeEntry.Text) || string.IsNullOrWhiteSpace(CreatePasswordEntry.GetPassword()))
            {
                // Whitespace-only input counts as empty, so a code of "  " fails here before the
                // password rules are checked.
                ToggleError(Utility.Translate("FieldCannotBeEmpty"));
                return false;
            }

            // Check if password follows min requirements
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
    }
}
