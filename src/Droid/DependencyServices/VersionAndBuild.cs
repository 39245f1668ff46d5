/*
 * Android implementation of IAppVersionAndBuild, registered with the Xamarin.Forms
 * DependencyService. It reads this app's package info once in the constructor and returns the
 * version name and the version code as strings.
 */
using VersionAndBuildNumber.DependencyServices;
using CalvaLio.Droid.DependencyServices;

using Xamarin.Forms;
using Android.Content.PM;

[assembly: Dependency(typeof(VersionAndBuild))]
namespace CalvaLio.Droid.DependencyServices
{
    public class VersionAndBuild : IAppVersionAndBuild
    {
        PackageInfo _appInfo;

        public VersionAndBuild()
        {
            var context = Android.App.Application.Context;
            _appInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }

        public string GetVersionNumber()
        {
            return _appInfo.VersionName;
        }

        public string GetBuildNumber()
        {
            return _appInfo.VersionCode.ToString();
        }
    }
}
