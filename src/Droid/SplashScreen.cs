/*
 * Activity labelled "SplashScreen" whose creation only runs the base Activity setup; it sets no
 * view.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;

using Xamarin.Forms;

namespace CalvaLio.Droid
{
    [Activity(Label = "SplashScreen")]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

    }
}
