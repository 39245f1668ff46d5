using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using CalvaLio.Droid;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalvaLio.Tests
{
    /// <summary>
    /// The backend replacement (stubs/Server), started once for the test run on a free loopback
    /// port; its standard output is the outbox of mails and texts.
    /// </summary>
    public static class Backend
    {
        static readonly List<string> s_outbox = new List<string>();
        static readonly Lazy<string> s_root = new Lazy<string>(Start);

        public static string Root => s_root.Value;

        static string Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "CalvaLio.slnx")))
                dir = dir.Parent;
            var server = Directory.GetFiles(Path.Combine(dir.FullName, "stubs", "Server", "bin"), "CalvaLio.Server.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();

            var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" --urls http://127.0.0.1:{port}")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            });
            process.OutputDataReceived += (s, e) => { lock (s_outbox) s_outbox.Add(e.Data); };
            process.BeginOutputReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => process.Kill();
            WaitForOutbox("Now listening on: (.*)");
            return $"http://127.0.0.1:{port}/v1";
        }

        /// <summary>
        /// Waits for the outbox to hold a match of pattern and gives its first group.
        /// </summary>
        public static string WaitForOutbox(string pattern, int timeoutMs = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                string text;
                lock (s_outbox) text = string.Join("\n", s_outbox);
                var match = Regex.Match(text, pattern);
                if (match.Success)
                    return match.Groups[1].Value;
                if (watch.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException("No outbox block matches " + pattern);
                Thread.Sleep(20);
            }
        }

        public static async Task<JObject> Call(HttpMethod method, string path, object body = null, string token = null)
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(method, Root + path);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            if (token != null)
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            var response = await client.SendAsync(request);
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// A verified owner account with a fresh email; gives its token.
        /// </summary>
        public static async Task<string> NewOwner(string email, string password = "Secret123", string name = "Corner Cafe")
        {
            await Call(HttpMethod.Post, "/signup", new { Email = email, Name = name, Password = password });
            var link = WaitForOutbox($"MAIL to {Regex.Escape(email)}[^\\n]*\\n(?:.*\\n)*?.*?(http\\S*/verify\\?code=\\w+)");
            using (var client = new HttpClient())
                await client.GetStringAsync(link);
            return (string)(await Call(HttpMethod.Post, "/login", new { EmailOrUsername = email, Password = password }))["token"];
        }

        /// <summary>
        /// A verified owner with a fresh email whose texting country is set (none when iso is
        /// null), so Home asks for none; gives its email and token.
        /// </summary>
        public static async Task<(string Email, string Token)> NewShop(string iso = "us")
        {
            var email = NewEmail();
            var token = await NewOwner(email);
            if (iso != null)
                await Call(HttpMethod.Patch, "/company", new { countryCode = "1", countryIsoCode = iso }, token);
            return (email, token);
        }

        static int s_emails;

        public static string NewEmail() => $"owner{Interlocked.Increment(ref s_emails)}.{Guid.NewGuid():N}@shop.test";
    }

    /// <summary>
    /// The app as Android runs it: a main-loop thread, the MainLauncher activity created and started
    /// on it, and its stored properties in a folder of the test's own.
    /// </summary>
    public static class Droid
    {
        static readonly List<Exception> s_crashes = new List<Exception>();
        static readonly Lazy<Looper> s_looper = new Lazy<Looper>(() =>
        {
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                Looper.PrepareMainLooper();
                ready.Set();
                while (true)
                {
                    try
                    {
                        Looper.Loop();
                        return;
                    }
                    catch (Exception e)
                    {
                        lock (s_crashes) s_crashes.Add(e);
                    }
                }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
            ready.Wait();
            return Looper.MainLooper;
        });

        public static string DataDir { get; private set; }

        /// <summary>
        /// Starts the app as the launcher does, on a new data folder unless one is given.
        /// </summary>
        public static async Task Launch(string dataDir = null)
        {
            Environment.SetEnvironmentVariable("CALVALIO_SERVER_ROOT", Backend.Root);
            DataDir = dataDir ?? Directory.CreateTempSubdirectory("calvalio").FullName;
            Environment.SetEnvironmentVariable("CALVALIO_DATA_DIR", DataDir);
            await Ui(async () =>
            {
                foreach (var popup in PopupNavigation.Instance.PopupStack.ToList())
                    await PopupNavigation.Instance.RemovePageAsync(popup);
                new Instrumentation().CallActivityOnCreate(new MainActivity(), null);
            });
        }

        /// <summary>
        /// Starts the app signed out, logs in as the user through the app's own service, and
        /// starts it again, as a user who logged in earlier opens the app.
        /// </summary>
        public static async Task LaunchSignedIn(string emailOrUsername, string password = "Secret123", bool isSubuser = false)
        {
            await Launch();
            var response = await Ui(() => Services.AccountServices.LogIn(emailOrUsername, password, isSubuser));
            Assert.Equal(0, response.Code);
            await Ui(() => { Xamarin.Forms.Application.Current.Properties["Email"] = emailOrUsername; return Xamarin.Forms.Application.Current.SavePropertiesAsync(); });
            await Launch(DataDir);
            await WaitFor(() => Xamarin.Forms.Application.Current.MainPage is MasterDetailPage main
                && ((NavigationPage)main.Detail).CurrentPage is Pages.DashboardPages.CustomerPages.CustomerPage home && Loaded(home));
        }

        /// <summary>
        /// Whether the page is done loading: its busy screen, if it has one, is hidden again.
        /// </summary>
        public static bool Loaded(Page page) => Get<Controls.BusyScreen>(page, "BusyScreen")?.IsVisible != true;

        /// <summary>
        /// Taps the menu row of the item, as the user does, and gives its page once loaded.
        /// </summary>
        public static async Task<T> Open<T>(Models.MenuItemType item) where T : Page
        {
            var list = await Ui(() => Get<ListView>(((MasterDetailPage)Xamarin.Forms.Application.Current.MainPage).Master, "ListViewMenu"));
            await TapRow(list, await Ui(() => list.ItemsSource.Cast<Models.HomeMenuItem>().First(m => m.Id == item)));
            return await Loaded<T>();
        }

        /// <summary>
        /// Waits for a page of type T to show and finish loading, and gives it.
        /// </summary>
        public static async Task<T> Loaded<T>() where T : Page
        {
            var page = await WaitFor(() => Current as T);
            await WaitFor(() => Loaded(page));
            return page;
        }

        public static Task<T> Ui<T>(Func<Task<T>> work)
        {
            var done = new TaskCompletionSource<T>();
            new Handler(s_looper.Value).Post(async () =>
            {
                try { done.SetResult(await work()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        public static Task<T> Ui<T>(Func<T> work) => Ui(() => Task.FromResult(work()));

        public static Task Ui(Func<Task> work) => Ui(async () => { await work(); return true; });

        public static Task Ui(Action work) => Ui(() => { work(); return true; });

        /// <summary>
        /// Waits, evaluating on the main thread, until condition holds; fails on a crash of the
        /// main loop or after the timeout.
        /// </summary>
        public static async Task WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                lock (s_crashes)
                    if (s_crashes.Count > 0)
                        throw new Exception("The app crashed", s_crashes[0]);
                if (await Ui(() => { try { return condition(); } catch { return false; } }))
                    return;
                if (watch.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException($"Still waiting; showing {Current?.GetType().Name}, popup {Popup?.GetType().Name}");
                await Task.Delay(20);
            }
        }

        public static async Task<T> WaitFor<T>(Func<T> value) where T : class
        {
            T found = null;
            await WaitFor(() => (found = value()) != null);
            return found;
        }

        /// <summary>
        /// The page the user sees: the top modal page, else the main page, through navigation
        /// stacks and the menu's detail.
        /// </summary>
        public static Page Current
        {
            get
            {
                var main = Xamarin.Forms.Application.Current.MainPage;
                var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
                while (true)
                {
                    if (page is NavigationPage navigation)
                        page = navigation.CurrentPage;
                    else if (page is MasterDetailPage master)
                        page = master.IsPresented ? master.Master : master.Detail;
                    else
                        return page;
                }
            }
        }

        public static PopupPage Popup => PopupNavigation.Instance.PopupStack.LastOrDefault();

        /// <summary>
        /// The named view of a page or popup: its x:Name, or a field of the page built in code.
        /// </summary>
        public static T Get<T>(Element root, string name) where T : class
        {
            var found = root.FindByName<T>(name);
            if (found != null)
                return found;
            for (var type = root.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(root);
            }
            return null;
        }

        public static IEnumerable<Element> Tree(Element root)
        {
            yield return root;
            var children = ((IElementController)root).LogicalChildren.AsEnumerable();
            if (root is ListView list)
                children = children.Append(list.HeaderElement).Append(list.FooterElement).Where(e => e != null);
            foreach (var child in children)
                foreach (var element in Tree(child))
                    yield return element;
        }

        /// <summary>
        /// The visible button whose text is the translation of key (or the text itself).
        /// </summary>
        public static Button ButtonOf(Element root, string key)
        {
            var text = CustomClasses.Utility.Translate(key) ?? key;
            return Tree(root).OfType<Button>().FirstOrDefault(b => b.Text == text && IsShown(b));
        }

        public static bool IsShown(VisualElement view)
        {
            for (Element e = view; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsVisible)
                    return false;
            return true;
        }

        public static bool Shows(Element root, string text) =>
            Tree(root).OfType<Label>().Any(l => l.Text != null && l.Text.Contains(text) && IsShown(l));

        public static Task Press(Button button) => Ui(() => ((IButtonController)button).SendClicked());

        public static async Task Press(Func<Element> root, string key)
        {
            var button = await WaitFor(() => ButtonOf(root(), key) is Button b && b.IsEnabled ? b : null);
            await Press(button);
        }

        public static Task Type(InputView input, string text) => Ui(() => input.Text = text);

        public static Task Tap(View view) => Ui(() =>
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                tap.SendTapped(view);
        });

        /// <summary>
        /// Runs work while every request goes through a proxy where nothing listens, as with no
        /// network.
        /// </summary>
        public static async Task Offline(Func<Task> work)
        {
            var proxy = HttpClient.DefaultProxy;
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:1");
            try
            {
                await work();
            }
            finally
            {
                HttpClient.DefaultProxy = proxy;
            }
        }

        public static Task TapRow(ListView list, object item) => Ui(() => list.NotifyRowTapped(list.ItemsSource.Cast<object>().ToList().IndexOf(item), null));

    }
}
