/*
 * Welcome screen offering sign-up and log-in; each button pushes its page and stays marked busy
 * until the push completes. When AnimatingView reports its intro finished, the background and logo
 * fade and scale in while that view fades out and is hidden.
 */
using System;
using CalvaLio.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.WelcomePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : ContentPage
    {
        public WelcomePage()
        {
            InitializeComponent();

            LogoImage.Source = "resource://CalvaLio.Droid.Resources.Images.SnapLogo.svg";
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces the intro's end state, so returning to this page shows background and logo
            // directly, without the animating view.
            BackgroundImage.Opacity = 1;
            LogoImage.Opacity = 1;
            LogoImage.Scale = 1;
            AnimatingView.IsVisible = false;
        }

        private async void SignUp_clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            button.ShowBusy();

            await Navigation.PushAsync(new SignUpPage());

            button.HideBusy();
        }

        private async void LogIn_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            button.ShowBusy();

            await Navigation.PushAsync(new LogInPage());

            button.HideBusy();
        }

        private async void AnimatingView_OnFinishedAnimation(object sender, EventArgs e)
        {
            // These three animations are not awaited, so they run alongside the awaited fade-out
            // of AnimatingView below.
            BackgroundImage.FadeTo(1, 250);
            LogoImage.FadeTo(1, 250);
            LogoImage.ScaleTo(1, 300, Easing.SpringOut);
            await AnimatingView.FadeTo(0, 250);
            AnimatingView.IsVisible = false;
        }
    }
}
