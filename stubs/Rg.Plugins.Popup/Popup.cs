// Stand-in for Rg.Plugins.Popup: popup pages kept on a stack over the running application, without rendering.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }

    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);
        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public ScaleAnimation Animation { get; set; }

        protected virtual void OnAppearingAnimationBegin() { }
        protected virtual void OnAppearingAnimationEnd() { }
        protected virtual void OnDisappearingAnimationBegin() { }
        protected virtual void OnDisappearingAnimationEnd() { }
        protected virtual Task OnAppearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationEndAsync() => Task.CompletedTask;
        // A popup is not the application's main page: the back button closes it rather than popping a modal.
        protected override bool OnBackButtonPressed() => false;
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        internal async Task Appear()
        {
            SendAppearing();
            OnAppearingAnimationBegin();
            await OnAppearingAnimationBeginAsync();
            OnAppearingAnimationEnd();
            await OnAppearingAnimationEndAsync();
        }

        internal async Task Disappear()
        {
            OnDisappearingAnimationBegin();
            await OnDisappearingAnimationBeginAsync();
            OnDisappearingAnimationEnd();
            await OnDisappearingAnimationEndAsync();
            SendDisappearing();
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
    }

    class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();
        public IReadOnlyList<PopupPage> PopupStack => _stack;

        /// <summary>
        /// The animate flag is ignored and no animation runs; pushing a page that is already on the
        /// stack adds it a second time, where the plugin throws InvalidOperationException.
        /// </summary>
        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            _stack.Add(page);
            page.Parent = Application.Current;
            var main = Application.Current.MainPage;
            var modals = main.Navigation.ModalStack;
            page.NavigationProxy.Inner = CurrentPage(modals.Count > 0 ? modals[modals.Count - 1] : main).NavigationProxy;
            await page.Appear();
        }

        /// <summary>
        /// Removing a page that is not on the stack still runs its disappearing steps here; the
        /// plugin throws InvalidOperationException.
        /// </summary>
        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            await page.Disappear();
            _stack.Remove(page);
        }

        // The page the user sees under the popups: flyout detail, navigation or tab page.
        static Page CurrentPage(Page page)
        {
            if (page is FlyoutPage flyout)
                return CurrentPage(flyout.Detail);
            if (page is IPageContainer<Page> container && container.CurrentPage != null)
                return CurrentPage(container.CurrentPage);
            return page;
        }
    }
}
