// Stand-in for Android (Mono.Android): activities, their attribute, the application context and the activity start.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        /// <summary>
        /// The body is empty here; Android's Activity.onCreate does real work, and overrides that
        /// skip calling it throw.
        /// </summary>
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Instrumentation
    {
        public virtual void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);
    }
}
