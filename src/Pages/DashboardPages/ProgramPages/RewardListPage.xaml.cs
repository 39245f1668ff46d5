/*
 * Shows the reward list, loading it through RewardServices.GetRewards with a busy overlay on
 * construction and again on pull-to-refresh. Both paths share Load, which shows an error popup on
 * a failed response and then always stops the list's refresh indicator. Create opens
 * DefineRewardPage modally with true, while tapping a row pushes it with false and the row's id,
 * description and cost. The menu button opens the main page's side menu.
 */
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;
using CalvaLio.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.DashboardPages.ProgramPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RewardListPage : ContentPage
    {
        public RewardListPage()
        {
            InitializeComponent();

            LoadWithBusyScreen();
        }

        private async void Create_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy(circleButton: false);
            // The button stays busy only until the modal push finishes, not until the sheet is
            // closed.
            await Navigation.PushModalAsync(new NavigationSheetPage(new DefineRewardPage(true)));
            (sender as Button).HideBusy(hideCircleButton: false);
        }

        private async void RewardsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var reward = (RewardModel)e.Item;

            // A tap with no item, or a non-reward, is ignored.
            if (!(reward is null))
            {
                await Navigation.PushAsync(new DefineRewardPage(false, rewardId: reward.Id, description: reward.Description, cost: reward.Cost));
            }
        }

        private void LoadWithBusyScreen()
        {
            // Runs on the main thread so the overlay can be shown and hidden around the awaited
            // load.
            Device.BeginInvokeOnMainThread(async () =>
           {
               BusyScreen.Show();
               await Load();
               BusyScreen.Hide();
           });
        }

        private async Task Load()
        {
            ServiceResponse getRewards = await RewardServices.GetRewards();
            // Any nonzero code counts as a failure.
            if (getRewards.Code != 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(
                       new MessagePopup
                       {
                           Header = Utility.Translate("AnErrorOccured"),
                           Message = getRewards.GetMessage()
                       }, true);
            }

            if (Device.RuntimePlatform == Device.Android)
                await Task.Delay(150);

            // Reached on success and failure alike, so pull-to-refresh never stays spinning.
            RewardsListView.EndRefresh();
        }

        private async void RewardsListView_Refreshing(object sender, EventArgs e)
        {
            await Load();
        }

        private void Menu_Clicked(object sender, EventArgs e)
        {
             (App.Current.MainPage as MainPage).IsPresented = true;
        }
    }
}
