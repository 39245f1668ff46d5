/*
 * Chooses the app's first page from a stored login flag after applying an Android keyboard setting
 * and loading the XAML; exposes three static fields for other code to share.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using CalvaLio.Pages.WelcomePages;
using CalvaLio.Pages.DashboardPages;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace CalvaLio
{
    public partial class App : Xamarin.Forms.Application
    {
        public static string CountryIsoCode;
        public static string WelcomeText;
        public static int SmsBlackoutPeriod;
        public App()
        {
            // Resize shrinks the Android window when the soft keyboard opens, so focused inputs
            // stay visible.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()
                 .UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);

            InitializeComponent();

            if (IsLoggedIn())
            {
                    MainPage = new MainPage();
            }
            else
            {
                    // Wrapping the welcome page in a NavigationPage lets it push further pages.
                    MainPage = new NavigationPage(new WelcomePage());
            }

        }

        private bool IsLoggedIn()
        {
                // A missing key counts as logged out; the stored value must be a bool.
                return Xamarin.Forms.Application.Current.Properties.ContainsKey("IsLoggedIn") && (bool)Xamarin.Forms.Application.Current.Properties["IsLoggedIn"];
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
