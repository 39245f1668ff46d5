/*
 * Event handlers for the profile page: opening the side menu, reloading on pull-to-refresh,
 * renaming the company, deleting the account, changing the password and opening the phone-format
 * page. Most button handlers mark the tapped button busy, open a popup or page, then clear the
 * busy state. Where a popup is used, the service call runs later, inside a callback handed to that
 * popup. When such a call fails, the response message is shown in a MessagePopup under a
 * translated error header.
 */
using Rg.Plugins.Popup.Services;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Enums;
using CalvaLio.Extensions;
using CalvaLio.Models;
using CalvaLio.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.DashboardPages.ProfilePages
{
    public partial class ProfilePage : ContentPage
    {
        void Menu_Clicked(object sender, EventArgs e)
        {
            // Assumes the app's main page is a MainPage; setting IsPresented to true slides its
            // menu open.
            var mainPage = Application.Current.MainPage as MainPage;
            mainPage.IsPresented = true;
        }

        /// <summary>
        /// Pull-to-refresh simply reruns Load.
        /// </summary>
        async void CompanyListView_Refreshing(object sender, EventArgs e) => await Load();
        async void EditNameButton_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy();
            // The sender's busy state is cleared once this push finishes, so it does not cover the
            // later Update call made from the callback.
            await PopupNavigation.Instance.PushAsync(new EntryPopup(async (name) =>
            {
                // Sends the field key "name" with the entered value, and the label changes only on
                // an Ok response, so a failed update leaves the old name showing.
                ServiceResponse response = await CompanyServices.Update("name", name);
                if (response.Code == CustomResponseCode.Ok)
                {
                    CompanyNameLabel.Text = name;
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new MessagePopup
                    {
                        Header = Utility.Translate("AnErrorOccured"),
                        Message = response.GetMessage()
                    });
                }

            })
            {
                // The entry starts with the current name so the user edits rather than retypes it.
                Text = CompanyNameLabel.Text,
                Placeholder = Utility.Translate("CompanyName"),
                Header = Utility.Translate("ChangeName")
            });
            (sender as Button).HideBusy();
        }

        async void Delete_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy();
            // Deletion takes two steps: a confirmation popup whose callback opens an entry popup
            // given ConfirmCode "DELETE", and only that second callback calls DeleteAccount.
            await PopupNavigation.Instance.PushAsync(new ConfirmationPopup(async () =>
            {
                await PopupNavigation.Instance.PushAsync(new EntryPopup(async (confirmCode) =>
                {
                    // DeleteButton is marked busy by name here because the sender's busy state was
                    // already cleared when the first popup was pushed.
                    DeleteButton.ShowBusy(true);
                    ServiceResponse response = await AccountServices.DeleteAccount();
                    if (response.Code == CustomResponseCode.Ok)
                    {
                        // A successful deletion ends the session through Logout(true).
                        AccountServices.Logout(true);
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new MessagePopup
                        {
                            Header = Utility.Translate("AnErrorOccured"),
                            Message = response.GetMessage()
                        });
                    }
                    DeleteButton.HideBusy(true);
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
                SubmitButtonStyle = (Style)Application.Current.Resources["DangerButtonSmall"],
            });
            (sender as Button).HideBusy();
        }

        async void ChangePassword_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy();
            // Regular users get the full ChangePasswordPage, while subusers set a new password in
            // a popup that updates their own record, using the userId read from the JWT.
            if (!Utility.IsSubuser())
            {
                await Navigation.PushAsync(new ChangePasswordPage());
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new CreatePasswordPopup(async (password) =>
                {
                    ServiceResponse response = await SubuserServices.UpdateSubuser(Utility.GetValueFromJwt<int>("userId"), "password", password);
                    if (response.Code != CustomResponseCode.Ok)
                    {
                        await PopupNavigation.Instance.PushAsync(new MessagePopup
                        {
                            Header = Utility.Translate("AnErrorOccured"),
                            Message = response.GetMessage()
                        }, true);
                    }
                })
                {
                    Header = Utility.Translate("ChangePassword")
                });
            }
            (sender as Button).HideBusy();
        }

        async void ChangePhoneFormat_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy();
            // Plain navigation with no service call, so busy is only shown while the page is
            // pushed.
            await Navigation.PushAsync(new ChangePhoneFormatPage());
            (sender as Button).HideBusy();
        }
    }
}
