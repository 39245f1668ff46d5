/*
 * A popup that asks for a new password and passes it to the caller's callback. Submit checks the
 * rules of the CreatePasswordField and shows a translated error if they fail; otherwise it awaits
 * the callback and then closes the popup. Cancel only closes it.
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
    public partial class CreatePasswordPopup : PopupPage
    {
        readonly Func<string, Task> _onSubmit;

        public CreatePasswordPopup(Func<string, Task> onSubmit)
        {
            InitializeComponent();
            _onSubmit = onSubmit;
        }

        public string Header { get => HeaderLabel.Text; set => HeaderLabel.Text = value; }

        async void Submit_Clicked(object sender, EventArgs e)
        {
            // The callback runs only with a password that meets the rules shown under the entry.
            if (!CreatePasswordEntry.IsValidPassword())
            {
                // Blank or whitespace-only input gets the empty-field message, and any other input
                // that fails the rules gets the requirements message.
                ErrorLabel.Text = Utility.Translate(string.IsNullOrWhiteSpace(CreatePasswordEntry.GetPassword()) ? "FieldCannotBeEmpty" : "PasswordDoesNotMeetRequirements");
                ErrorLabel.IsVisible = true;
                return;
            }
            (sender as Button).ShowBusy();
            await _onSubmit(CreatePasswordEntry.GetPassword());
            await CloseModal();
            (sender as Button).HideBusy();
        }

        async void Cancel_Clicked(object sender, EventArgs e) => await CloseModal();

        async Task CloseModal()
        {
            // The popup closes after a 75 ms pause, and only if it is still on the popup stack, so
            // a second close does nothing.
            await Task.Delay(75);
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
