using System.Threading.Tasks;
using CalvaLio.Models;
using CalvaLio.Pages.DashboardPages.CustomerPages;
using CalvaLio.Pages.DashboardPages.ProfilePages;
using CalvaLio.Pages.DashboardPages.ProgramPages;
using CalvaLio.Pages.DashboardPages.SmsPages;
using CalvaLio.Pages.DashboardPages.TeamMembersPages;
using Xamarin.Forms;

namespace CalvaLio.Pages.DashboardPages
{
    /// <summary>
    /// The signed-in root: the menu as Master and the chosen page, Home first, as Detail.
    /// </summary>
    public class MainPage : MasterDetailPage
    {
        MenuItemType _shown = MenuItemType.Home;

        public MainPage()
        {
            MasterBehavior = MasterBehavior.Popover;
            Master = new MenuPage();
            Detail = new NavigationPage(new CustomerPage());
        }

        /// <summary>
        /// Shows the page of the chosen item, unless it already shows, and closes the menu.
        /// </summary>
        public Task NavigateFromMenu(MenuItemType id)
        {
            if (id != _shown)
            {
                _shown = id;
                Detail = new NavigationPage(id switch
                {
                    MenuItemType.Profile => new ProfilePage(),
                    MenuItemType.Rewards => new RewardListPage(),
                    MenuItemType.Sms => new SmsTopPage(),
                    MenuItemType.TeamMembers => new TeamMemberListPage(),
                    MenuItemType.AllCustomers => new CustomerExportPage(),
                    MenuItemType.Subscription => new SubscriptionPage(),
                    _ => (Page)new CustomerPage()
                });
            }
            IsPresented = false;
            return Task.CompletedTask;
        }
    }
}
