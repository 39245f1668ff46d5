/*
 * A general single-entry popup. Callers set its header, message, entry options and an optional
 * confirm code. When Submit is pressed on non-blank text, the callback receives the entry text,
 * and the popup then closes itself. Cancel only closes it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryPopup : PopupPage
    {
        readonly Func<string, Task> _onSubmit;
        /// <summary>
        /// The comparison is exact and case-sensitive, so with a code of "DELETE" the text "delete"
        /// keeps Submit disabled.
        /// </summary>
        string _confirmCode;

        public EntryPopup(Func<string, Task> onSubmit)
        {
            InitializeComponent();
            _onSubmit = onSubmit;
        }

        async void Submit_Clicked(object sender, EventArgs e)
        {
            // Whitespace-only text counts as empty and never reaches the callback.
            if (string.IsNullOrWhiteSpace(PopupEntry.Text))
            {
                ErrorLabel.Text = Utility.Translate("FieldCannotBeEmpty");
                ErrorLabel.IsVisible = true;
                return;
            }
            SubmitButton.ShowBusy();
            await _onSubmit(PopupEntry.Text);
            await CloseModal();
            SubmitButton.HideBusy();
        }

        async void Cancel_Clicked(object sender, EventArgs e) => await CloseModal();

        async Task CloseModal()
        {
            await Task.Delay(75);
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this);
        }

        // With a ConfirmCode, Submit is enabled only while the entry holds exactly that code.
        void PopupEntry_TextChanged(object sender, TextChangedEventArgs e) =>
            SubmitButton.IsEnabled = _confirmCode == null || PopupEntry.Text == _confirmCode;

        public string ConfirmCode
        {
            get => _confirmCode;
            // Setting the code reruns the enable check at once, so with a non-empty code Submit
            // stays off until the text matches. The handler reads neither of its arguments, so
            // passing nulls is fine.
            set { _confirmCode = value; PopupEntry_TextChanged(null, null); }
        }

        public string Header { get => HeaderLabel.Text; set => HeaderLabel.Text = value; }

        public string Message
        {
            get => MessageLabel.Text;
            // A null or empty message also hides its label.
            set { MessageLabel.Text = value; MessageLabel.IsVisible = !string.IsNullOrEmpty(value); }
        }

        public string Text { get => PopupEntry.Text; set => PopupEntry.Text = value; }
        public string Placeholder { get => PopupEntry.Placeholder; set => PopupEntry.Placeholder = value; }
        public string SubmitButtonText { get => SubmitButton.Text; set => SubmitButton.Text = value; }
        public Style SubmitButtonStyle { get => SubmitButton.Style; set => SubmitButton.Style = value; }
        public bool IsPassword { get => PopupEntry.IsPassword; set => PopupEntry.IsPassword = value; }
        public Keyboard KeyboardType { get => PopupEntry.Keyboard; set => PopupEntry.Keyboard = value; }

        /// <summary>
        /// Masks the entry as the phone entries are; the text already set is masked again.
        /// </summary>
        public bool IsPhoneNumber
        {
            // This is true once any behaviour is on the entry, not only the mask.
            get => PopupEntry.Behaviors.Count > 0;
            set
            {
                // Setting false never removes a mask that was already added.
                if (!value) return;
                PopupEntry.Behaviors.Add(new PhoneMaskEntryBehavior());
                string text = PopupEntry.Text;
                // Clearing first makes the reassignment a real change, so TextChanged fires and
                // the new mask rewrites the preset text. For example, with the format "(555)
                // 555-5555", the text "5551234567" becomes "(555) 123-4567".
                PopupEntry.Text = string.Empty;
                PopupEntry.Text = text;
            }
        }
    }
}
