/*
 * Shows a paged list of team members fetched from SubuserServices, loading on construction, on
 * pull-to-refresh and on each "SubusersUpdated" message. Load resets to page 1 and replaces the
 * contents of the collection bound to the list view, while ItemAppearing appends the next page
 * when the last row appears. Both paths share _page and _isLoading, and ItemAppearing skips
 * fetching while either path is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CalvaLio.Controls;
using CalvaLio.Extensions;
using CalvaLio.Models;
using CalvaLio.Resx;
using CalvaLio.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace CalvaLio.Pages.DashboardPages.TeamMembersPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamMemberListPage : ContentPage
    {
        /// <summary>
        /// Next page to request: Load resets it to 1 and each successful append leaves it one
        /// higher, so after two appended pages it is 3.
        /// </summary>
        private int _page = 1;
        private bool _isLoading;
        private ObservableCollection<SubuserModel> _subusers = new ObservableCollection<SubuserModel>();

        public TeamMemberListPage()
        {
            InitializeComponent();

            // The collection is bound once, so later Clear and Add calls update the list view in
            // place.
            SubusersListView.ItemsSource = _subusers;

            LoadWithBusyScreen();

            // Reloads from page 1, with the busy screen, whenever "SubusersUpdated" is sent with a
            // string sender.
            MessagingCenter.Subscribe<string>("app", "SubusersUpdated", s => LoadWithBusyScreen());
        }

        #region -- Private helpers --

        private void LoadWithBusyScreen()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The busy screen stays up until Load finishes.
                BusyScreen.Show();
                await Load();
                BusyScreen.Hide();
            });
        }

        private async Task Load()
        {
            _page = 1;
            _isLoading = true;

            ServiceResponse response = await SubuserServices.GetSubusers(_page);
            // Any nonzero code leaves the current rows and the empty label as they were.
            if (response.Code == 0)
            {
                _subusers.Clear();

                List<SubuserModel> receivedSubusers = response.Content;
                if (receivedSubusers.Count > 0)
                {
                    EmptyLabel.IsVisible = false;
                    foreach (SubuserModel s in receivedSubusers)
                        _subusers.Add(s);
                }
                else
                {
                    EmptyLabel.IsVisible = true;
                }
            }

            _isLoading = false;

            if (Device.RuntimePlatform == Device.Android)
                await Task.Delay(150);

            // Runs even when the request fails, so the pull-to-refresh indicator always stops.
            SubusersListView.EndRefresh();
        }

        #endregion

        #region -- Event handlers --

        private async void Create_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy(false);

            await Navigation.PushModalAsync(new NavigationSheetPage(new NewTeamMemberPage()));

            (sender as Button).HideBusy(false);
        }

        private async void SubusersListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            SubuserModel subuser = (SubuserModel) e.Item;

            if (subuser != null)
                await Navigation.PushAsync(new TeamMemberPage(subuser.Id, subuser.Username, subuser.Name));
        }

        private async void SubusersListView_Refreshing(object sender, EventArgs e)
        {
            await Load();
        }

        private async void SubusersListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Returning on an empty collection also keeps Last() below from throwing.
            if(_isLoading || _subusers.Count == 0)
                return;
            
            //Hit the bottom of the list
            if ((e.Item as SubuserModel).Id == _subusers.Last().Id)
            {
                // The page number is advanced before the request, and it is rolled back if the
                // request fails.
                _page++;
                _isLoading = true;

                ServiceResponse response = await SubuserServices.GetSubusers(_page);
                if (response.Code == 0)
                {
                    List<SubuserModel> receivedSubusers = response.Content;
                    foreach (SubuserModel s in receivedSubusers)
                        _subusers.Add(s);
                }
                else
                    _page--;

                // Cleared whether or not the page arrived, so scrolling to the last row can retry
                // a failed page.
                _isLoading = false;
            }
        }

        private void Menu_Clicked(object sender, EventArgs e)
        {
            (Application.Current.MainPage as MainPage).IsPresented = true;
        }

        #endregion
    }
}
