/*
 * Lets the user enter a sample phone number whose layout serves as their preferred phone format,
 * stored on the device under the "PhoneFormatExample" application property. The constructor
 * prefills the entry from that property, and OnAppearing focuses it. Save_Clicked runs Validate,
 * which reports problems through the ToggleError overloads. When validation passes, it persists
 * the value, broadcasts "PhoneMaskUpdated", shows a confirmation popup and removes the page from
 * navigation.
 */
using Rg.Plugins.Popup.Services;

using CalvaLio.Controls;
using CalvaLio.CustomClasses;

using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.DashboardPages.ProfilePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePhoneFormatPage : ContentPage
    {
        public ChangePhoneFormatPage()
        {
            InitializeComponent();

            // The stored value is cast to string, so it must have been saved as a string, as
            // Save_Clicked does.
            if (Application.Current.Properties.ContainsKey("PhoneFormatExample") && Application.Current.Properties["PhoneFormatExample"] != null)
            {
                PhoneFormatEntry.Text = (string)Application.Current.Properties["PhoneFormatExample"];
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.Android)
            {
                // delay enabled so focus won't bug out on Android, somehow
                await Task.Delay(150);
            }

            PhoneFormatEntry.Focus();
        }

        private bool Validate()
        {
            // Hides any earlier error first, so a stale message never outlives a corrected entry.
            ToggleError();

            if (!string.IsNullOrWhiteSpace(PhoneFormatEntry.Text))
            {
                // make sure input contains only digits, '(', ')', '-', '.' or ' '
                if (!ContainsOnlyAllowedChars(PhoneFormatEntry.Text))
                {
                    ToggleError(Utility.Translate("PreferredPhoneFormatError"));
                    return false;
                }

                // ensure sample phone number isn't too long
                if (CountOnlyDigits(PhoneFormatEntry.Text) > 20)
                {
                    ToggleError(Utility.Translate("PreferredPhoneFormatTooLong"));
                    return false;
                }
            }
            else
            {
                // Blank or whitespace-only input is normalized to an empty string and accepted, so
                // saving clears the preferred format.
                PhoneFormatEntry.Text = string.Empty;
            }

            return true;
        }

        private bool ContainsOnlyAllowedChars(string input)
        {
            // char.IsDigit also accepts non-ASCII Unicode decimal digits, not just 0 to 9.
            return input.All(c => char.IsDigit(c) || c == '(' || c == ')' || c == '-' || c == '.' || c == ' ');
        }

        private int CountOnlyDigits(string input)
        {
            return input.Count(c => char.IsDigit(c));
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (Validate())
            {
                Application.Current.Properties["PhoneFormatExample"] = PhoneFormatEntry.Text;
                // Properties changes stay in memory until this call writes them to device storage.
                await Application.Current.SavePropertiesAsync();

                // telling subscribers that phone mask has been changed without getting back from API
                MessagingCenter.Send("app", "PhoneMaskUpdated");

                await PopupNavigation.Instance.PushAsync(new MessagePopup()
                {
                    Header = Utility.Translate("Saved"),
                    Message = Utility.Translate("PhoneFormatSavedToDevice")
                });

                if (Navigation.NavigationStack.Contains(this))
                {
                    // remove this page from the navigation stack
                    Navigation.RemovePage(this);
                }
            }
        }

        #region ERROR LABEL

        public void ToggleError()
        {
            ErrorLabel.IsVisible = false;
        }

        public void ToggleError(string errorMessage)
        {
            ErrorLabel.IsVisible = true;
            ErrorLabel.Text = errorMessage;
        }

        #endregion ERROR LABEL
    }
}
