// Stand-in for Android: Xamarin.Forms.Platform.Android (Forms.Init, the activity that loads the app, EntryRenderer).
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        // Sets up Xamarin.Forms without a device: platform services over the main looper, phone idiom, renderers and dependencies.
        public static void Init(Context activity, Bundle bundle)
        {
            // The idiom is fixed to Phone here; Xamarin.Forms sets Tablet instead when the
            // device's screen is tablet-sized.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            application.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) application.MainPage?.SendDisappearing(); };
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Show(application.MainPage); };
            application.ModalPushed += (s, e) => { Below(application, 1).SendDisappearing(); Show(e.Modal); };
            application.ModalPopped += (s, e) => { e.Modal.SendDisappearing(); Below(application, 0).SendAppearing(); };
            Show(application.MainPage);
        }

        static Page Below(Application application, int skip) =>
            application.MainPage.Navigation.ModalStack.Reverse().Skip(skip).FirstOrDefault() ?? application.MainPage;

        // As the platform does for a page it shows: it appears, and so do the pages later shown in it.
        static void Show(Page page)
        {
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (s, e) => { navigation.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault()?.SendDisappearing(); e.Page.SendAppearing(); };
                navigation.Popped += (s, e) => { e.Page.SendDisappearing(); navigation.CurrentPage.SendAppearing(); };
            }
            else if (page is FlyoutPage master)
            {
                master.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(FlyoutPage.Detail)) master.Detail?.SendDisappearing(); };
                master.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(FlyoutPage.Detail)) Show(master.Detail); };
                Show(master.Flyout);
                Show(master.Detail);
            }
            page?.SendAppearing();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    // Nothing is rendered here, so no renderer is created and Control stays null.
    public class EntryRenderer
    {
        public EntryRenderer(Context context) { }

        public EditText Control { get; }

        /// <summary>
        /// Nothing calls this here; in Xamarin.Forms the renderer calls it each time its Element is
        /// set or replaced.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<Entry> e) { }

        /// <summary>
        /// Nothing calls this here either; in Xamarin.Forms it runs when the Entry asks for focus.
        /// </summary>
        protected virtual void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e) { }
    }
}
