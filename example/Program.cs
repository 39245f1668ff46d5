// Plays the Android launcher: on this thread's main loop it starts the MainLauncher activity, says which page shows,
// then runs the loop until Ctrl+C. The backend is $CALVALIO_SERVER_ROOT; stored properties live in $CALVALIO_DATA_DIR.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;
using Xamarin.Forms;

Looper.PrepareMainLooper();
Console.CancelKeyPress += (sender, e) => { e.Cancel = true; Looper.MainLooper.Quit(); };

new Handler(Looper.MainLooper).Post(() =>
{
    var launcher = typeof(CalvaLio.Droid.MainActivity).Assembly.GetTypes()
        .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
    new Instrumentation().CallActivityOnCreate((Activity)Activator.CreateInstance(launcher), null);
    Console.WriteLine("Showing: " + Describe(Xamarin.Forms.Application.Current.MainPage));
});
Looper.Loop();

static string Describe(Page page) => page switch
{
    NavigationPage navigation => $"NavigationPage > {Describe(navigation.CurrentPage)}",
    FlyoutPage flyout => $"{flyout.GetType().Name} (menu {flyout.Flyout.GetType().Name}: \"{flyout.Flyout.FindByName<Label>("VersionLabel")?.Text}\") > {Describe(flyout.Detail)}",
    _ => page?.GetType().Name ?? "nothing",
};
