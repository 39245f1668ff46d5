/*
 * Lets the user edit the welcome SMS text, with a live character count against a 135-character
 * limit. The text is reloaded from App.WelcomeText each time the page appears. Saving validates
 * the text, then chains three popups: a confirmation that shows the text, a password prompt, and
 * finally the CompanyServices.UpdateWelcomeText call. The response code picks the outcome: 0
 * refreshes the previous SmsTopPage and removes this page, 601 offers the subscription page, 606
 * offers the terms, and any other code shows the server message in the error label.
 */
using Rg.Plugins.Popup.Services;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;
using CalvaLio.Pages.WelcomePages;
using CalvaLio.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.DashboardPages.SmsPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeSmsPage : ContentPage
    {
        /// <summary>
        /// Evaluated on each access and used only on the 601 path; it expects MainPage to be a
        /// MasterDetailPage whose Master is a MenuPage.
        /// </summary>
        private MenuPage MenuPage { get => ((Application.Current.MainPage as MasterDetailPage).Master as MenuPage); }
        /// <summary>
        /// Shared by Validate and the live counter, so the red colour and the rejection agree: 136
        /// characters both turn the label red and fail validation.
        /// </summary>
        private const int _characterLimit = 135;

        public WelcomeSmsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so unsaved edits are replaced by App.WelcomeText when the
            // user comes back to this page.
            Device.BeginInvokeOnMainThread(() => WelcomeSmsEntry.Text = App.WelcomeText);
        }

        private bool Validate()
        {
            // Hides any earlier error first, so text that passes both checks leaves the label
            // hidden.
            ToggleError();

            // Empty text passes this check, so a blank welcome message is allowed; the
            // confirmation popup has its own wording for that case.
            if (!StringContainsNonSpace(WelcomeSmsEntry.Text))
            {
                ToggleError("FieldCannotContainOnlySpaces".Translate());
                return false;
            }

            if(WelcomeSmsEntry.Text.Length > _characterLimit)
            {
                ToggleError("TextMessageTooLong".Translate());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true as soon as any character is not a plain space, and also for empty input;
        /// only ' ' counts as blank, so tabs or newlines count as content. For example, "   " gives
        /// false, "" gives true and " a" gives true.
        /// </summary>
        private bool StringContainsNonSpace(string input)
        {
            bool contains = false;

            for (int i = 0; i < input.Length; i++)
            {
                if (WelcomeSmsEntry.Text[i] != ' ')
                {
                    contains = true;
                    break;
                }
            }

            if (input.Length == 0)
                contains = true;

            return contains;
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy();

            if (Validate())
            {
                // Each popup runs its callback only on submit, so the password is asked for only
                // after the user confirms the text.
                await PopupNavigation.Instance.PushAsync(new ConfirmationPopup(async () =>
                {
                    await PopupNavigation.Instance.PushAsync(new EntryPopup(async (password) =>
                    {
                        ServiceResponse response = await CompanyServices.UpdateWelcomeText(WelcomeSmsEntry.Text, password);

                        if (response.Code == 0) //success
                        {
                            // The page directly below this one is refreshed only when it is an
                            // SmsTopPage; for any other page the as-cast yields null and nothing
                            // is reloaded.
                            var smsTopPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2] as SmsTopPage;

                            if (smsTopPage != null)
                                smsTopPage.LoadWithBusyScreen();

                            // The Contains check avoids calling RemovePage once this page has
                            // already left the stack.
                            if (Navigation.NavigationStack.Contains(this))
                                Navigation.RemovePage(this);
                        }
                        else if (response.Code == 601)
                        {
                            await PopupNavigation.Instance.PushAsync(new ConfirmationPopup(async () =>
                            {
                                await MenuPage.GoToPage(MenuItemType.Subscription);

                                // After switching to the subscription page, the top modal is
                                // popped if its navigation stack still holds this page.
                                Page modal = Navigation.ModalStack.LastOrDefault();

                                if (modal != null && modal.Navigation.NavigationStack.Contains(this))
                                    await Navigation.PopModalAsync();
                            })
                            {
                                Header = "SubscriptionRequired".Translate(),
                                Message = response.GetMessage(),
                                SubmitButtonText = "Proceed".Translate(),
                                AnimationName = "Bell"
                            });
                        }
                        else if (response.Code == 606)
                        {
                            await PopupNavigation.Instance.PushAsync(new ConfirmationPopup(async () =>
                            {
                                await Navigation.PushModalAsync(new NavigationSheetPage(new TermsPage()));
                            })
                            {
                                Header = "RestrictedContent".Translate(),
                                Message = response.GetMessage(),
                                SubmitButtonText = "ViewTerms".Translate()
                            });
                        }
                        else
                        {
                            // Any code other than 0, 601 or 606 shows the server's message inline.
                            ToggleError(response.GetMessage());
                        }

                    })
                    {
                        Header = "EnterPassword".Translate(),
                        Message = "EnterPasswordInstruction".Translate(),
                        SubmitButtonText = "Save".Translate(),
                        IsPassword = true
                    });
                })
                {
                    Header = "WelcomeTextMessage".Translate(),
                    Message = WelcomeSmsEntry.Text.Length > 0 ? "VerifyWelcomeTextMessage".Translate().Replace("<WelcomeTextMessage>", WelcomeSmsEntry.Text) : "VerifyBlankWelcomeTextMessage".Translate(),
                    SubmitButtonText = "Continue".Translate()
                });
            }

            (sender as Button).HideBusy();
        }

        private void WelcomeSmsEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = (sender as Editor).Text;

            // For example, 140 characters shows "140/135" in the FailureRed resource colour, while
            // 135 shows "135/135" in black.
            CharacterCountLabel.TextColor = text.Length > _characterLimit ? (Color)Application.Current.Resources["FailureRed"] : Color.Black;
            CharacterCountLabel.Text = $"{ text.Length }/{ _characterLimit }";
        }

        /// <summary>
        /// The overload with no argument hides the error label, and the overload with a message
        /// shows it.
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
    }
}
