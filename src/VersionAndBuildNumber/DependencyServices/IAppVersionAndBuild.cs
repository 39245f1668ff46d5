/*
 * Contract for reading the app's version and build number as strings.
 */
namespace VersionAndBuildNumber.DependencyServices
{
    public interface IAppVersionAndBuild
    {
        string GetVersionNumber();
        string GetBuildNumber();
    }
}
