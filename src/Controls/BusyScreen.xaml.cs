/*
 * Shows or hides a busy overlay and, while it is visible, keeps a platform-specific animation
 * running: on iOS an animation view is played over a frame range and restarted each time it
 * finishes, and on Android a view is toggled through its IsRunning flag.
 */
using System;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusyScreen : ContentView
    {
        public BusyScreen()
        {
            InitializeComponent();
        }

        public void Show()
        {
            IsVisible = true;
            // On platforms other than iOS and Android, only the visibility changes.
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Errors from starting the iOS animation are swallowed, so the overlay still
                // appears.
                try
                { iOSAnimatingView.PlayMinAndMaxFrame(18, 60); }
                catch { }
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                AndroidAnimatingView.IsRunning = true;
            }
        }

        public void Hide()
        {
            // Visibility is cleared before stopping, so a finish event raised afterwards sees
            // IsVisible false and does not restart the loop.
            IsVisible = false;
            if (Device.RuntimePlatform == Device.iOS)
            {
                try
                { iOSAnimatingView.StopAnimation(); }
                catch { }
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                AndroidAnimatingView.IsRunning = false;
            }
        }

        private void iOSAnimatingView_OnFinishedAnimation(object sender, EventArgs e)
        {
            // Restarts from frame 0 while the overlay is visible; the first play started at frame
            // 18.
            if (IsVisible)
            {
                try
                {
                    iOSAnimatingView.PlayMinAndMaxFrame(0, 60);
                }
                catch { }
            }

        }
    }
}
