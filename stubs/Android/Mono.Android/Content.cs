// Stand-in for Android (Mono.Android): Context, PackageManager read from AndroidManifest.xml, colours.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;

namespace Android.Content
{
    public abstract class Context
    {
        public virtual string PackageName => Manifest.Attribute("package");
        public virtual PackageManager PackageManager { get; } = new PackageManager();
    }

    // The head copies its AndroidManifest.xml and Resources/ next to the assemblies.
    static class Manifest
    {
        static readonly XElement s_root = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;

        public static string Attribute(string name) => (string)s_root.Attribute(name);
        public static string AndroidAttribute(string name) => (string)s_root.Attribute(XNamespace.Get("http://schemas.android.com/apk/res/android") + name);
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags { }

    public class PackageInfo
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager
    {
        /// <summary>
        /// Ignores packageName and flags and returns the copied manifest's version, whereas Android
        /// looks the package up and throws when it is not installed.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo
        {
            VersionName = Manifest.AndroidAttribute("versionName"),
            VersionCode = int.Parse(Manifest.AndroidAttribute("versionCode")),
        };
    }
}

namespace Android.Content.Res
{
    public class ColorStateList
    {
        /// <summary>
        /// Discards its states and colors.
        /// </summary>
        public ColorStateList(int[][] states, int[] colors) { }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;

        public Color(int argb) { _argb = argb; }

        public int ToArgb() => _argb;

        // #RRGGBB or #AARRGGBB
        public static Color ParseColor(string colorString)
        {
            var value = Convert.ToUInt32(colorString.Substring(1), 16);
            return new Color((int)(colorString.Length == 7 ? value | 0xFF000000 : value));
        }
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat
    {
        // Finds the id's name in the app's Resource.Color and reads that colour from Resources/values/colors.xml.
        public static int GetColor(Context context, int id)
        {
            // Ignores context and reads the colour from files instead of compiled resources.
            var name = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(a.GetName().Name + ".Resource+Color")).First(t => t != null)
                .GetFields().First(f => (int)f.GetValue(null) == id).Name;
            var value = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", "colors.xml"))
                .Root.Elements("color").First(e => (string)e.Attribute("name") == name).Value;
            return Color.ParseColor(value.Trim()).ToArgb();
        }
    }
}

namespace Android
{
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int StateFocused = 16842908;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Views
{
    public class View
    {
        public View(Context context) { }

        /// <summary>
        /// Padding is dropped here.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
    }
}

namespace Android.Widget
{
    public class EditText : Views.View
    {
        public EditText(Context context) : base(context) { }

        public string Text { get; set; } = "";

        public void SetSelection(int index) { }
    }
}
