/*
 * Shows a confirmation popup on the Rg.Plugins.Popup stack with a header, a message, an icon, an
 * optional Lottie animation, and submit and cancel buttons. Submit keeps the button busy while it
 * awaits the caller's async callback, then closes the popup. Cancel only closes it. Bindable
 * properties supply the texts and the submit style, and the page is its own BindingContext, so its
 * XAML binds straight to them. The lifecycle and animation overrides only pass through to the
 * popup base class.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmationPopup : PopupPage
    {
        /// <summary>
        /// The work to run on submit; it is awaited before the popup closes.
        /// </summary>
        Func<Task> _onFinish;
        public ConfirmationPopup(Func<Task> onFinish)
        {
            InitializeComponent();
            // Makes the page's own bindable properties the binding source for its XAML.
            BindingContext = this;

            // No null check here, so a null callback fails only when Submit is clicked.
            _onFinish = onFinish;
        }

        /// <summary>
        /// If the callback throws, CloseModal and HideBusy are skipped, so the popup stays open and
        /// the button stays busy.
        /// </summary>
        private async void Submit_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy();
            await _onFinish.Invoke();
            // Closing runs only after the callback has finished, so the user sees the busy state
            // for the whole operation.
            await CloseModal();
            (sender as Button).HideBusy();
        }
        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await CloseModal();
        }

        /// <summary>
        /// Used by both buttons to close the popup.
        /// </summary>
        async Task CloseModal()
        {
            // Waits 75 ms before removing the page.
            await Task.Delay(75);
            // Skips removal if the page is no longer on the popup stack, for example after an
            // earlier click has already closed it.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this);
        }

      
        /// <summary>
        /// The default is null, while Header and Message default to an empty string.
        /// </summary>
        public static readonly BindableProperty FontAwesomeIconTextProperty = BindableProperty.Create(nameof(FontAwesomeIconText), typeof(string), typeof(ConfirmationPopup), null);
        public string FontAwesomeIconText
        {
            get => (string)GetValue(FontAwesomeIconTextProperty);
            set => SetValue(FontAwesomeIconTextProperty, value);
        }

        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(string), typeof(ConfirmationPopup), string.Empty);
        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(ConfirmationPopup), string.Empty);
        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        /// <summary>
        /// The default is translated once, when the type is first initialized, so later language
        /// changes do not alter it.
        /// </summary>
        public static readonly BindableProperty SubmitButtonTextProperty = BindableProperty.Create(nameof(SubmitButtonText), typeof(string), typeof(ConfirmationPopup), Utility.Translate( "Submit"));
        public string SubmitButtonText
        {
            get => (string)GetValue(SubmitButtonTextProperty);
            set => SetValue(SubmitButtonTextProperty, value);
        }

        public static readonly BindableProperty CancelButtonTextProperty = BindableProperty.Create(nameof(CancelButtonText), typeof(string), typeof(ConfirmationPopup), Utility.Translate("Cancel"));
        public string CancelButtonText
        {
            get => (string)GetValue(CancelButtonTextProperty);
            set => SetValue(CancelButtonTextProperty, value);
        }

        /// <summary>
        /// The style is looked up when the type is initialized, so the resource
        /// "PrimaryButtonSmall" must already be in the application resources before this class is
        /// first used.
        /// </summary>
        public static readonly BindableProperty SubmitButtonStyleProperty = BindableProperty.Create(nameof(SubmitButtonStyle), typeof(Style), typeof(ConfirmationPopup), (Style)Application.Current.Resources["PrimaryButtonSmall"]);
        public Style SubmitButtonStyle
        {
            get => (Style)GetValue(SubmitButtonStyleProperty);
            set => SetValue(SubmitButtonStyleProperty, value);
        }

        /// <summary>
        /// Only the CLR setter below updates the animation view; a value applied through a binding
        /// goes through SetValue and does not change the view.
        /// </summary>
        public static readonly BindableProperty AnimationNameProperty = BindableProperty.Create(nameof(AnimationName), typeof(string), typeof(ConfirmationPopup), null);
        public string AnimationName
        {
            get => (string)GetValue(AnimationNameProperty);
            set
            {
                SetValue(AnimationNameProperty, value);

                // Each known name sets the Lottie file, the size, the margins and the visibility.
                // Any other name, null included, leaves the view as it was.
                if (AnimationName == "Star")
                {
                    PopupAnimationView.Animation = "Lottie/star_single.json";
                    PopupAnimationView.WidthRequest = PopupAnimationView.HeightRequest = 52;
                    PopupAnimationView.Margin = new Thickness(0, 6d, 0, 6);
                    PopupAnimationView.IsVisible = true;
                }

                else if (AnimationName == "Bell")
                {
                    PopupAnimationView.Animation = "Lottie/bell.json";
                    PopupAnimationView.WidthRequest = PopupAnimationView.HeightRequest = 90;
                    // The negative margins offset the larger size. Bell takes 90 − 14 − 16 = 60
                    // units of height, Mail and Reward take 60 + 4 + 6 = 70, and Star takes 52 + 6
                    // + 6 = 64.
                    PopupAnimationView.Margin = new Thickness(0, -14, 0, -16);
                    PopupAnimationView.IsVisible = true;
                }

                else if (AnimationName == "Mail")
                {
                    PopupAnimationView.Animation = "Lottie/mail.json";
                    PopupAnimationView.WidthRequest = PopupAnimationView.HeightRequest = 60;
                    PopupAnimationView.Margin = new Thickness(0, 4, 0, 6);
                    PopupAnimationView.IsVisible = true;
                }

                else if (AnimationName == "Reward")
                {
                    PopupAnimationView.Animation = "Lottie/reward.json";
                    PopupAnimationView.WidthRequest = PopupAnimationView.HeightRequest = 60;
                    PopupAnimationView.Margin = new Thickness(0, 4, 0, 6);
                    PopupAnimationView.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// This override and the ones after it only call the base implementation and add no
        /// behavior.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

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
        /// Returns the base class's result, so this page adds no back-button handling of its own.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Returns the base class's result, so a background tap does not go through Cancel_Clicked
        /// or its delay.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }
    }
}
