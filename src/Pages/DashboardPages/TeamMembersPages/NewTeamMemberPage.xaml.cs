/*
 * Shows a modal form that creates a sub-user. Submit first checks the username, name and password
 * locally and puts the first failed rule in ErrorLabel, then calls SubuserServices.AddSubuser.
 * When the response code is 0 it sends "SubusersUpdated" through MessagingCenter and closes the
 * modal; otherwise it shows the response message. Cancel closes the modal with the same check.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CalvaLio.Extensions;
using CalvaLio.Services;
using CalvaLio.CustomClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.DashboardPages.TeamMembersPages {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewTeamMemberPage : ContentPage {
		public NewTeamMemberPage() {
			InitializeComponent();
		}

		protected async override void OnAppearing() {
			base.OnAppearing();
			if (Device.RuntimePlatform == Device.Android) {
				await Task.Delay(150);
			}
			UsernameEntry.Focus();
		}

		async void Submit_Clicked(System.Object sender, System.EventArgs e) {
			SubmitButton.ShowBusy(true);

			if (Validate()) {
				var response = await SubuserServices.AddSubuser(UsernameEntry.Text, NameEntry.Text, CreatePasswordEntry.GetPassword());

				if (response.Code == 0) {
					MessagingCenter.Send("app", "SubusersUpdated");
					Page activePage = Navigation.ModalStack.LastOrDefault();
					// Pops only while the topmost modal's stack still holds this page, so the call
					// cannot close some other modal.
					if (activePage != null && activePage.Navigation.NavigationStack.Contains(this)) {
						await Navigation.PopModalAsync();
					}
				}
				else {
					ToggleError(response.GetMessage());
				}
			}
			// Reached after a validation failure, an error response or a success.
			SubmitButton.HideBusy(true);
		}

		bool Validate() {
			// Hides any earlier error first, so a form that passes leaves no stale message.
			ToggleError();
			if (string.IsNullOrWhiteSpace(UsernameEntry.Text) || string.IsNullOrWhiteSpace(NameEntry.Text) || string.IsNullOrWhiteSpace(CreatePasswordEntry.GetPassword())) {
				ToggleError(Utility.Translate("FieldCannotBeEmpty"));
				return false;
			}
			// Example: "ab" fails here, and "a_b" fails the next rule.
			if (UsernameEntry.Text.Length < 3) {
				ToggleError(Utility.Translate("UsernameLengthError"));
				return false;
			}
			// IsLetterOrDigit also accepts non-ASCII letters, so "josé.l" passes.
			if (!UsernameEntry.Text.All(c => char.IsLetterOrDigit(c) || c == '.' || c == '-')) {
				ToggleError(Utility.Translate("UsernameCharacterError"));
				return false;
			}
			if (!CreatePasswordEntry.IsValidPassword()) {
				ToggleError(Utility.Translate("PasswordDoesNotMeetRequirements"));
				return false;
			}

			return true;
		}

		public void ToggleError() {
			ErrorLabel.IsVisible = false;
		}

		public void ToggleError(string errorMessage) {
			ErrorLabel.IsVisible = true;
			ErrorLabel.Text = errorMessage;
		}

		async void Cancel_Clicked(System.Object sender, System.EventArgs e) {
			Page activePage = Navigation.ModalStack.LastOrDefault();
			if (activePage != null && activePage.Navigation.NavigationStack.Contains(this)) {
				await Navigation.PopModalAsync();
			}
		}
	}
}
