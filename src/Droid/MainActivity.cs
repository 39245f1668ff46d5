/*
 * The launcher activity: on create it starts Xamarin.Forms with this activity and loads a new App
 * as the shown application.
 */
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace CalvaLio.Droid
{
    [Activity(Label = "CalvaLio", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
