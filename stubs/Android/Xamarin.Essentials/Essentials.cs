// Stand-in for Android: the device part of Xamarin.Essentials (the browser and the app's package name).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("Browser.OpenAsync: " + uri);
            return Task.CompletedTask;
        }
    }

    public static class AppInfo
    {
        public static string PackageName => Android.App.Application.Context.PackageName;
    }
}
