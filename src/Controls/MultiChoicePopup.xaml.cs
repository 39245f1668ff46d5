/*
 * Shows a popup of actions on one customer: rename, change phone number, delete, or cancel. Each
 * action button pushes further popups (an entry box, a confirmation, or both), and their callbacks
 * call CustomerServices with the stored customer id. A response Code of 0 counts as success; any
 * other code pushes a MessagePopup carrying the response message. On success the matching callback
 * from the opener runs first, and then CloseModal removes this popup. The customer fields are set
 * once in the constructor and read by every handler.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using CalvaLio.CustomClasses;
using CalvaLio.Models;
using CalvaLio.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiChoicePopup : PopupPage
    {
        /// <summary>
        /// Callbacks from the opener; each is awaited only after the service reports success and
        /// receives the new value, or nothing for deletion.
        /// </summary>
        private Func<string, Task> _onChangeNameFinish;
        private Func<string, Task> _onChangePhoneFinish;
        private Func<Task> _onDeleteFinish;

        /// <summary>
        /// Customer data as given at construction; the handlers compare against and display these
        /// values but never reassign them.
        /// </summary>
        private int _customerId;
        private string _customerName;
        private string _customerPhone;
        private ulong _availablePoints;

        public MultiChoicePopup(int customerId, string customerName, string customerPhone, ulong availablePoints, Func<string, Task> onChangeNameFinish, Func<string, Task> onChangePhoneFinish, Func<Task> onDeleteFinish)
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this page itself.
            BindingContext = this;

            _customerId = customerId;
            _customerName = customerName;
            _customerPhone = customerPhone;
            _availablePoints = availablePoints;

            _onChangeNameFinish = onChangeNameFinish;
            _onChangePhoneFinish = onChangePhoneFinish;
            _onDeleteFinish = onDeleteFinish;
        }

        private async void ChangeName_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new EntryPopup(async name =>
            {
                // An unchanged name ends the callback without a service call, and this popup stays
                // open.
                if (name == _customerName) { return; }

                // The string "name" tells UpdateCustomer which customer field to change.
                ServiceResponse updateName = await CustomerServices.UpdateCustomer(_customerId, "name", name);
                if (updateName.Code == 0)
                {
                    // The opener's callback runs before this popup is closed, so it sees the new
                    // name while the popup is still on the stack.
                    await _onChangeNameFinish(name);
                    await CloseModal();
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new MessagePopup()
                    {
                        Header = Utility.Translate("AnErrorOccured"),
                        Message = updateName.GetMessage()
                    });
                }
            })
            {
                // Prefills the entry with the current name.
                Text = _customerName,
                Placeholder = Utility.Translate("FirstName"),
                Header = Utility.Translate("ChangeName")
            });
        }

        private async void ChangePhoneNumber_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new EntryPopup(async maskedPhone =>
            {
                // The entry returns the masked text, so Utility.StripNonNumbers produces the value
                // that is compared against the stored phone and sent to the service.
                string phone = Utility.StripNonNumbers(maskedPhone);

                if (phone == _customerPhone) { return; }

                // A phone change needs a second confirmation; its warning shows the masked number
                // as typed, while the stripped number is what gets saved.
                await PopupNavigation.Instance.PushAsync(new ConfirmationPopup(async () =>
                {
                    ServiceResponse updatePhone = await CustomerServices.UpdateCustomer(_customerId, "phone", phone);
                    if (updatePhone.Code == 0)
                    {
                        await _onChangePhoneFinish(phone);
                        await CloseModal();
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new MessagePopup()
                        {
                            Header = Utility.Translate("AnErrorOccured"),
                            Message = updatePhone.GetMessage()
                        });
                    }
                })
                {
                    Header = Utility.Translate("ChangePhoneNumber"),
                    Message = Utility.Translate("ChangePhoneNumberWarning").Replace("<CustomerName>", _customerName).Replace("<PhoneNumber>", maskedPhone),
                    SubmitButtonText = Utility.Translate("Confirm")
                });
            })
            {
                // These settings prepare the entry popup for phone input, prefilled with the
                // current number.
                Text = _customerPhone,
                Placeholder = Utility.Translate("PhoneNumberSymbol"),
                Header = Utility.Translate("ChangePhoneNumber"),
                IsPhoneNumber = true,
                KeyboardType = Keyboard.Numeric
            });
        }

        private async void DeleteCustomer_Clicked(object sender, EventArgs e)
        {
            // Deletion takes two steps: a confirmation with a Continue button, then an entry popup
            // given ConfirmCode "DELETE". The delete request is made only from the second popup's
            // callback.
            await PopupNavigation.Instance.PushAsync(new ConfirmationPopup(async () =>
            {
                await PopupNavigation.Instance.PushAsync(new EntryPopup(async confirmCode =>
                {
                    ServiceResponse deleteCustomer = await CustomerServices.DeleteCustomer(_customerId);
                    if (deleteCustomer.Code == 0)
                    {
                        await _onDeleteFinish();
                        await CloseModal();
                        // After a successful delete, the customer's available points are recorded
                        // under the "redeemed" label together with the phone and name.
                        AnalyticServices.AddAnalytic(_availablePoints, "redeemed", _customerPhone, _customerName);
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new MessagePopup()
                        {
                            Header = Utility.Translate("AnErrorOccured"),
                            Message = deleteCustomer.GetMessage()
                        });
                    }
                })
                {
                    Header = Utility.Translate("DeleteCustomer"),
                    Message = Utility.Translate("ConfirmDeleteInstruction"),
                    SubmitButtonText = Utility.Translate("Confirm"),
                    SubmitButtonStyle = (Style)Application.Current.Resources["DangerButtonSmall"],
                    ConfirmCode = "DELETE"
                });
            })
            {
                Header = Utility.Translate("DeleteCustomer"),
                Message = Utility.Translate("DeleteCustomerConfirmation").Replace("<CustomerName>", _customerName),
                SubmitButtonText = Utility.Translate("Continue"),
                SubmitButtonStyle = (Style)Application.Current.Resources["DangerButtonSmall"]
            });
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            // Cancel makes no service call.
            await CloseModal();
        }

        /// <summary>
        /// Waits 75 ms, then removes this page only if it is still in the popup stack. A repeated
        /// close, or one after the page was already dismissed, therefore does nothing.
        /// </summary>
        private async Task CloseModal()
        {
            await Task.Delay(75);
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        /// <summary>
        /// This override and the others below only forward to PopupPage, so animation and dismissal
        /// keep the base class behavior.
        /// </summary>
        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
        }

        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
        }

        protected override void OnDisappearingAnimationBegin()
        {
            base.OnDisappearingAnimationBegin();
        }

        protected override void OnDisappearingAnimationEnd()
        {
            base.OnDisappearingAnimationEnd();
        }

        protected override Task OnAppearingAnimationBeginAsync()
        {
            return base.OnAppearingAnimationBeginAsync();
        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            return base.OnAppearingAnimationEndAsync();
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return base.OnDisappearingAnimationBeginAsync();
        }

        protected override Task OnDisappearingAnimationEndAsync()
        {
            return base.OnDisappearingAnimationEndAsync();
        }

        /// <summary>
        /// Back-button presses and background taps keep the base behavior and do not go through
        /// CloseModal.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }
    }
}
