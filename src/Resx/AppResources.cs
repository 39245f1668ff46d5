using System.Reflection;
using System.Resources;

namespace CalvaLio.Resx
{
    /// <summary>
    /// The app's texts, embedded from AppResources.resx.
    /// </summary>
    internal class AppResources
    {
        internal static readonly ResourceManager ResourceManager = new ResourceManager("CalvaLio.Resx.AppResources", typeof(AppResources).GetTypeInfo().Assembly);
    }
}
