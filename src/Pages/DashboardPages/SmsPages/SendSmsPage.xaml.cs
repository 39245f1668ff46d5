using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using CalvaLio.Models;
using CalvaLio.Extensions;
					namespace CalvaLio.Pages.DashboardPages.SmsPages {
					
					public partial class SendSmsPage : ContentPage {
						/// <summary>
						/// The limit is counted in string.Length. Validate rejects longer text, and
						/// the counter label shows it as the maximum.
						/// </summary>
						private const int _characterLimit = 135;
						/// <summary>
						/// Needs the app's main page to be a MasterDetailPage. If it is not, the
						/// cast gives null and the getter throws. If its Master is not a MenuPage,
						/// the getter returns null.
						/// </summary>
						private MenuPage MenuPage
						{
							get
							{
								return (Application.Current.MainPage as MasterDetailPage).Master as MenuPage;
							}
						}
						
						public SendSmsPage() {
							this.InitializeComponent();
							SendSmsEntry.Text = string.Empty;
						}
						
						/// <summary>
						/// The checks run in a fixed order: empty, then too long, then non-GSM
						/// characters. Only the first failure's message is shown.
						/// </summary>
						private bool Validate() {
							ToggleError();
							
							if(string.IsNullOrWhiteSpace(SendSmsEntry.Text)) {
								ToggleError(CustomClasses.Utility.Translate("FieldCannotBeEmpty"));
								return false;
							}
							if(SendSmsEntry.Text.Length > _characterLimit) {
								ToggleError(CustomClasses.Utility.Translate("TextMessageTooLong"));
								return false;
							}
							if(!CustomClasses.Utility.IsGsmAlphabet(SendSmsEntry.Text)) {
								ToggleError(CustomClasses.Utility.Translate("NonGsmCharacterFound"));
								return false;
							}

							return true;
	 					}

						/// <summary>
						/// The flow is a confirmation, then password entry, then the send. HideBusy
						/// runs once the first popup is pushed, not after the message is sent.
						/// </summary>
						private async void Send_Clicked(object sender, EventArgs e) {
							(sender as Button).ShowBusy(false);
							
							if(Validate()) {
								await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Controls.ConfirmationPopup(async() => {
									await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Controls.EntryPopup(async(password) => {
										ServiceResponse serviceData = await Services.SmsServices.SendMessage(SendSmsEntry.Text, password);
										if(serviceData.Code == 0) {
											if(Navigation.NavigationStack.Contains(this)) {
												// On success this page leaves the stack before the
												// success popup opens.
												Navigation.RemovePage(this);
											}
											
											await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Controls.MessagePopup() {
												Header = CustomClasses.Utility.Translate("Success"),
												Message = CustomClasses.Utility.Translate("SmsTextSent").Replace("<SmsBlackoutPeriod>", App.SmsBlackoutPeriod.ToString())
											}, true);
										}
										else if(serviceData.Code == 601) {
											// Code 601 offers a move to the subscription page. The
											// modal is then popped only if this page is still in
											// it.
											await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Controls.ConfirmationPopup(async() => {
												await MenuPage.GoToPage(MenuItemType.Subscription);
												
												Page lastPage = Navigation.ModalStack.LastOrDefault();
												if(lastPage != null && lastPage.Navigation.NavigationStack.Contains(this)) {
													await Navigation.PopModalAsync();
												}
											}) {
												Header = CustomClasses.Utility.Translate("SubscriptionRequired"),
												Message = serviceData.GetMessage(),
												SubmitButtonText = CustomClasses.Utility.Translate("Proceed"),
												AnimationName = "Bell"
											}, true);
										}
										else if(serviceData.Code == 605) {
											// Code 605 gets the same blackout placeholder filled
											// in as the success message.
											await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Controls.MessagePopup() {
												Header = CustomClasses.Utility.Translate("Oops"),
												Message = serviceData.GetMessage().Replace("<SmsBlackoutPeriod>", App.SmsBlackoutPeriod.ToString()),
												AnimationName = "Bell"
											}, true);
										}
										else {
											// Any other nonzero code is shown inline under the
											// editor.
											ToggleError(serviceData.GetMessage());
										}
									}) {
										Header = CustomClasses.Utility.Translate("EnterPassword"),
										Message = CustomClasses.Utility.Translate("EnterPasswordInstruction"),
										SubmitButtonText = CustomClasses.Utility.Translate("Send"),
										IsPassword = true
									}, true);
								}) {
									Header = CustomClasses.Utility.Translate("SendTextMessage"),
									Message = CustomClasses.Utility.Translate("VerifySendTextMessage").Replace("<TextMessage>", SendSmsEntry.Text),
									SubmitButtonText = CustomClasses.Utility.Translate("Continue")
								}, true);
							}
							
							(sender as Button).HideBusy(false);
						}
						
						private void SendSmsEntry_TextChanged(object sender, TextChangedEventArgs e) {
							// Assigning a changed Text fires TextChanged again with the replaced
							// string, which then sets the counter.
							string text = (sender as Editor).Text;
							(sender as Editor).Text = CustomClasses.Utility.ReplaceQuotesWithGsmEquivalent(text);
	 						
							// Text over the limit turns the counter red but is not blocked.
							// Validate stops it at send time.
							CharacterCountLabel.TextColor = text.Length > _characterLimit ? (Color)Application.Current.Resources["FailureRed"] : Color.Black;
							CharacterCountLabel.Text = string.Format("{0}/{1}", text.Length, _characterLimit);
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
