// Stand-in for Android: what Xamarin.Forms.Platform.Android gives Xamarin.Forms (platform services, ticker, properties store, system resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

[assembly: Xamarin.Forms.Dependency(typeof(Xamarin.Forms.Platform.Android.Deserializer))]
[assembly: Xamarin.Forms.Dependency(typeof(Xamarin.Forms.Platform.Android.ResourcesProvider))]

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static Handler MainHandler => new Handler(Looper.MainLooper);

        public bool IsInvokeRequired => Looper.MyLooper() != Looper.MainLooper;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here; Xamarin.Forms follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainHandler.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Medium => 18,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => 14,
        };

        /// <summary>
        /// Every name gives Color.Default here; Xamarin.Forms looks up Android's system colors by
        /// name.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new StorageFolder();

        /// <summary>
        /// Only written to the console here; Xamarin.Forms opens the URI in another app through an
        /// intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("OpenUri: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            MainHandler.PostDelayed(() => { if (callback()) StartTimer(interval, callback); }, (long)interval.TotalMilliseconds);

        public void QuitApplication() => Looper.MainLooper.Quit();

        /// <summary>
        /// An empty request here, as nothing is measured; Xamarin.Forms measures the view's native
        /// control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }

    // Signals animations every 16 ms on the main looper while any run.
    sealed class LooperTicker : Ticker
    {
        int _run;

        protected override void EnableTimer() => Tick(++_run);

        protected override void DisableTimer() => _run++;

        void Tick(int run) => new Handler(Looper.MainLooper).PostDelayed(() =>
        {
            if (run != _run)
                return;
            SendSignals();
            Tick(run);
        }, 16);
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes here; Xamarin.Forms reads them from the device's display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class ResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary here; Xamarin.Forms fills it with the platform's text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // The app's private storage: $CALVALIO_DATA_DIR, by default CalvaLio in the user's local app data.
    sealed class StorageFolder : IIsolatedStorageFile
    {
        public static string PathOf(string path) => Path.Combine(Environment.GetEnvironmentVariable("CALVALIO_DATA_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalvaLio"), path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(PathOf(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult<DateTimeOffset>(File.GetLastWriteTimeUtc(PathOf(path)));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(PathOf(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(PathOf(path), mode, access, share));
    }

    // Application.Properties, kept in PropertyStore.forms in the app's storage folder.
    sealed class Deserializer : IDeserializer
    {
        static readonly DataContractSerializer s_serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        static string FilePath => StorageFolder.PathOf("PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.Run(() =>
        {
            if (!File.Exists(FilePath))
                return null;
            using var stream = File.OpenRead(FilePath);
            return (IDictionary<string, object>)s_serializer.ReadObject(stream);
        });

        public Task SerializePropertiesAsync(IDictionary<string, object> properties) => Task.Run(() =>
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using var stream = File.Create(FilePath);
            s_serializer.WriteObject(stream, new Dictionary<string, object>(properties));
        });
    }
}
