/*
 * A popup that shows a header, plus an optional message, icon and Lottie animation. Its close
 * button removes it from the popup stack after a 75 ms pause.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePopup : PopupPage
    {
        string _animationName;

        public MessagePopup()
        {
            InitializeComponent();
        }

        async void Close_Clicked(object sender, EventArgs e)
        {
            await Task.Delay(75);
            // A second tap finds the popup gone and does nothing.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this);
        }

        public string Header
        {
            get => HeaderLabel.Text;
            set => HeaderLabel.Text = value;
        }

        public string Message
        {
            get => MessageLabel.Text;
            set { MessageLabel.Text = value; MessageLabel.IsVisible = !string.IsNullOrEmpty(value); }
        }

        public string FontAwesomeIconText
        {
            get => IconLabel.Text;
            // A null icon hides the label, but an empty string keeps it visible, unlike Message,
            // which hides on both.
            set { IconLabel.Text = value; IconLabel.IsVisible = value != null; }
        }

        public Style CloseButtonStyle
        {
            get => CloseButton.Style;
            set => CloseButton.Style = value;
        }

        /// <summary>
        /// Star, Bell, Mail or Reward, as in ConfirmationPopup; any other name shows no animation.
        /// </summary>
        public string AnimationName
        {
            get => _animationName;
            set
            {
                _animationName = value;
                // Each known name picks a file under Lottie/, a square size and a margin. For
                // example, "Bell" gives a 90 by 90 view from Lottie/bell.json with negative top
                // and bottom margins.
                var (file, size, margin) = value switch
                {
                    "Star" => ("star_single", 52, new Thickness(0, 6)),
                    "Bell" => ("bell", 90, new Thickness(0, -14, 0, -16)),
                    "Mail" => ("mail", 60, new Thickness(0, 4, 0, 6)),
                    "Reward" => ("reward", 60, new Thickness(0, 4, 0, 6)),
                    _ => (null, 0, default(Thickness))
                };
                // An unknown or null name is still stored, but the animation view is left as it
                // was, so setting it after a known name does not hide the earlier animation.
                if (file == null) return;
                PopupAnimationView.Animation = $"Lottie/{file}.json";
                PopupAnimationView.WidthRequest = PopupAnimationView.HeightRequest = size;
                PopupAnimationView.Margin = margin;
                PopupAnimationView.IsVisible = true;
            }
        }
    }
}
