/*
 * Lets the user request a password reset: the email entry is prefilled from stored app properties,
 * checked locally, then sent to the recovery service. On success the user moves on to the reset
 * page; otherwise the service message is shown in the error label. Cancel closes the modal that
 * contains this page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;
using CalvaLio.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.WelcomePages {

	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class RecoverPasswordPage : ContentPage {

		public RecoverPasswordPage ()
		{
			InitializeComponent ();
			// Prefills only when the "Email" key exists and holds a non-null value.
			if (Application.Current.Properties.ContainsKey ("Email") && Application.Current.Properties["Email"] != null) {
				EmailEntry.Text = (string)Application.Current.Properties["Email"];
			}
		}

		protected override async void OnAppearing ()
		{
			base.OnAppearing ();
			if (Device.RuntimePlatform == Device.Android) {
				// On Android the page waits 150 ms before focusing the entry; other platforms
				// focus at once.
				await Task.Delay (150);
			}
			EmailEntry.Focus ();
		}

		private async void SendEmail_Clicked (object sender, EventArgs e)
		{
			ButtonExtension.ShowBusy (sender as Button, true);
			if (Validate ()) {
				ServiceResponse response = await AccountServices.RecoverPassword (EmailEntry.Text);
				// Only code 0 counts as success; any other code shows the response's message.
				if (response.Code == 0) {
					await Navigation.PushAsync (new ResetPasswordPage ());
				} else {
					ToggleError (response.GetMessage ());
				}
			}
			ButtonExtension.HideBusy (sender as Button, true);
		}

		private async void Cancel_Clicked (object sender, EventArgs e)
		{
			Page modalPage = Navigation.ModalStack.LastOrDefault ();
			// Pops only when the topmost modal's navigation stack holds this page; otherwise
			// Cancel does nothing.
			if (modalPage != null && modalPage.Navigation.NavigationStack.Contains (this)) {
				await Navigation.PopModalAsync ();
			}
		}

		private bool Validate ()
		{
			// Hides any earlier error, then checks in order for an empty entry, a missing "@" and
			// a bad format; the first failure shows its message and returns false.
			ToggleError ();
			if (string.IsNullOrWhiteSpace (EmailEntry.Text)) {
				ToggleError (Utility.Translate ("FieldCannotBeEmpty"));
				return false;
			}
			if (!EmailEntry.Text.Contains ("@")) {
				ToggleError (Utility.Translate ("TeamMemberResetPasswordInstruction"));
				return false;
			}
			if (!Utility.IsValidEmail (EmailEntry.Text)) {
				ToggleError (Utility.Translate ("EmailFormatIncorrect"));
				return false;
			}
			return true;
		}

		public void ToggleError ()
		{
			ErrorLabel.IsVisible = false;
		}

		public void ToggleError (string errorMessage)
		{
			ErrorLabel.IsVisible = true;
			ErrorLabel.Text = errorMessage;
		}
	}
}
