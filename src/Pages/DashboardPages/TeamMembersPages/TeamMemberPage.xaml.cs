/*
 * Shows one team member's username and name, and lets the user change that member's password,
 * rename them or delete them. Each button handler marks its button busy, pushes a popup whose
 * callback calls SubuserServices with the stored id, and clears the busy state once the push
 * completes. The callback runs later, and only if the popup invokes it. A response code of 0
 * counts as success, and any other code opens a MessagePopup with the response message. Rename and
 * delete broadcast "SubusersUpdated" through MessagingCenter, and password change and delete
 * remove this page from the stack.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalvaLio.Extensions;
using CalvaLio.CustomClasses;
using CalvaLio.Services;
using CalvaLio.Controls;
using Rg.Plugins.Popup.Services;

namespace CalvaLio.Pages.DashboardPages.TeamMembersPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamMemberPage : ContentPage
    {
        /// <summary>
        /// Id of the member being shown, set once in the constructor and sent with every update and
        /// delete call.
        /// </summary>
        int _userId;

        /// <summary>
        /// The username and name are only displayed here, while edits are sent to the service by
        /// _userId.
        /// </summary>
        public TeamMemberPage(int userId, string username, string name)
        {
            InitializeComponent();
            _userId = userId;
            UsernameLabel.Text = username;
            NameLabel.Text = name;
        }

        private async void ChangePassword_Clicked(object sender, EventArgs e)
        {
            (sender as Button)?.ShowBusy();
            await PopupNavigation.Instance.PushAsync(new CreatePasswordPopup(async password => 
            {
                var response = await SubuserServices.UpdateSubuser(_userId, "password", password);
                // On success the page closes itself without sending "SubusersUpdated", unlike
                // rename and delete.
                if (response.Code == 0)
                {
                    // The page may already have left the navigation stack by the time the
                    // asynchronous update returns, so it is removed only if it is still present.
                    if (Navigation.NavigationStack.Contains(this))
                        Navigation.RemovePage(this);
                }
                else
                    await PopupNavigation.Instance.PushAsync(new MessagePopup
                    {
                        Header = Utility.Translate("AnErrorOccured"),
                        Message = response.GetMessage()
                    });
            })
            {
                Header = Utility.Translate("ChangePassword"),
            });
            (sender as Button)?.HideBusy();
        }

        private async void EditName_Clicked(object sender, EventArgs e)
        {
            (sender as Button)?.ShowBusy();
            await PopupNavigation.Instance.PushAsync(new EntryPopup(async name => 
            {
                var response = await SubuserServices.UpdateSubuser(_userId, "name", name);
                if (response.Code == 0)
                {
                    MessagingCenter.Send("app", "SubusersUpdated");
                    // The label changes only after the service accepts the new name.
                    NameLabel.Text = name;
                }
                else
                    await PopupNavigation.Instance.PushAsync(new MessagePopup
                    {
                        Header = Utility.Translate("AnErrorOccured"),
                        Message = response.GetMessage()
                    });
            })
            {
                // The popup starts with the label's current text, so a later edit begins from the
                // last accepted name.
                Text = NameLabel.Text,
                Placeholder = Utility.Translate("FirstAndLastName"),
                Header = Utility.Translate("ChangeName")
            });
            (sender as Button)?.HideBusy();
        }

        private async void Delete_Clicked(object sender, EventArgs e)
        {
            (sender as Button)?.ShowBusy();
            // Deleting takes two steps: this popup's callback opens a second EntryPopup with
            // ConfirmCode "DELETE", and only that second popup's callback calls DeleteSubuser.
            await PopupNavigation.Instance.PushAsync(new ConfirmationPopup(async () => 
            {
                await PopupNavigation.Instance.PushAsync(new EntryPopup(async confirmCode =>
                {
                    var response = await SubuserServices.DeleteSubuser(_userId);
                    if (response.Code == 0)
                    {
                        MessagingCenter.Send("app", "SubusersUpdated");
                        // The same stack check as in the password change keeps a page that has
                        // already left the stack from being removed again.
                        if (Navigation.NavigationStack.Contains(this))
                            Navigation.RemovePage(this);
                    }
                    else
                        await PopupNavigation.Instance.PushAsync(new MessagePopup
                        {
                            Header = Utility.Translate("AnErrorOccured"),
                            Message = response.GetMessage()
                        });
                })
                {
                    Header = Utility.Translate("DeleteAccount"),
                    Message = Utility.Translate("ConfirmDeleteInstruction"),
                    SubmitButtonText = Utility.Translate("Confirm"),
                    SubmitButtonStyle = (Style)Application.Current.Resources["DangerButtonSmall"],
                    ConfirmCode = "DELETE"
                });
            })
            {
                Header = Utility.Translate("DeleteAccount"),
                Message = Utility.Translate("DeleteAccountConfirmation"),
                SubmitButtonText = Utility.Translate("Continue"),
                SubmitButtonStyle = (Style)Application.Current.Resources["DangerButtonSmall"]
            });
            (sender as Button)?.HideBusy();
        }
    }
}
