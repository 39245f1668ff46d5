/*
 * Drives the side menu end to end, checking which items each kind of account sees, that each item
 * opens its page, and how logging out behaves. Choose presents the master pane, finds the menu row
 * whose Id matches and taps it. OpensEach first checks the whole item list, with LogOut as the
 * last row, and then picks the items in reverse. SignedInOwner sets up a new shop that is already
 * signed in. LogInAfterRestart relaunches from the same data directory so a test can see what
 * survived.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Models;
using CalvaLio.Pages.DashboardPages;
using CalvaLio.Pages.DashboardPages.CustomerPages;
using CalvaLio.Pages.DashboardPages.ProfilePages;
using CalvaLio.Pages.DashboardPages.ProgramPages;
using CalvaLio.Pages.DashboardPages.SmsPages;
using CalvaLio.Pages.DashboardPages.TeamMembersPages;
using CalvaLio.Pages.WelcomePages;
using Xamarin.Forms;
using Xunit;
using static CalvaLio.Tests.Droid;

namespace CalvaLio.Tests
{
    public class MenuTests
    {
        // A signed-in owner whose country is set, so Home asks nothing first.
        static async Task<(string email, string token)> SignedInOwner()
        {
            // NewShop yields the new shop's email and token; only the email is needed to launch,
            // and the tuple is returned for tests that want either.
            var shop = await Backend.NewShop();
            await LaunchSignedIn(shop.Email);
            return shop;
        }

        /// <summary>
        /// The cast throws InvalidCastException unless the main page is a MainPage, so this only
        /// works once signed in.
        /// </summary>
        static ListView Menu => Get<ListView>(((MainPage)Application.Current.MainPage).Master, "ListViewMenu");

        static async Task Choose(MenuItemType id)
        {
            await Ui(() => ((MainPage)Application.Current.MainPage).IsPresented = true);
            var list = await Ui(() => Menu);
            // First throws if no row has the id, so choosing an item missing from this account's
            // menu fails the test at once.
            await TapRow(list, await Ui(() => list.ItemsSource.Cast<HomeMenuItem>().First(m => m.Id == id)));
        }

        static async Task OpensEach(params (MenuItemType id, Type page)[] items)
        {
            // The ids must match the given items in order, with LogOut as the one extra row at the
            // end; for a team member that is Home, Profile, Rewards, Subscription, LogOut.
            Assert.Equal(items.Select(i => i.id).Append(MenuItemType.LogOut), await Ui(() => Menu.ItemsSource.Cast<HomeMenuItem>().Select(m => m.Id).ToList()));
            // Home last: it is chosen already, so choosing it first would change nothing.
            foreach (var (id, page) in items.Reverse())
            {
                await Choose(id);
                // IsInstanceOfType also accepts a subclass of the expected page.
                await WaitFor(() => page.IsInstanceOfType(Current));
            }
        }

        static async Task<LogInPage> LogInAfterRestart()
        {
            // Relaunching from DataDir keeps the saved application properties, so the log-in page
            // can show what logging out left behind.
            await Launch(DataDir);
            await Press(() => Current, "LogIn");
            return await WaitFor(() => Current as LogInPage);
        }

        [Fact]
        public async Task OwnerMenuOpensEachPageAndShowsVersion()
        {
            await SignedInOwner();
            Assert.Equal("App version 1", await Ui(() => Get<Label>(((MainPage)Application.Current.MainPage).Master, "VersionLabel").Text));
            await OpensEach((MenuItemType.Home, typeof(CustomerPage)), (MenuItemType.Profile, typeof(ProfilePage)),
                (MenuItemType.Rewards, typeof(RewardListPage)), (MenuItemType.Sms, typeof(SmsTopPage)),
                (MenuItemType.TeamMembers, typeof(TeamMemberListPage)), (MenuItemType.AllCustomers, typeof(CustomerExportPage)),
                (MenuItemType.Subscription, typeof(SubscriptionPage)));
        }

        [Fact]
        public async Task TeamMemberGetsTheShortMenu()
        {
            var token = await Backend.NewOwner(Backend.NewEmail());
            var username = "team." + Guid.NewGuid().ToString("N").Substring(0, 8);
            await Backend.Call(HttpMethod.Post, "/subusers", new { Username = username, Name = "Sam", Password = "Team1234" }, token);
            // The third argument is the team-member flag, passed by name as isSubuser in
            // SettingsTests.
            await LaunchSignedIn(username, "Team1234", true);
            await OpensEach((MenuItemType.Home, typeof(CustomerPage)), (MenuItemType.Profile, typeof(ProfilePage)),
                (MenuItemType.Rewards, typeof(RewardListPage)), (MenuItemType.Subscription, typeof(SubscriptionPage)));
        }

        [Fact]
        public async Task LogOutAsksThenReturnsToWelcomeKeepingEmailAndPhoneFormat()
        {
            var (email, _) = await SignedInOwner();
            // A custom phone format is saved first so the test can show that logging out keeps it.
            await Ui(() => { Application.Current.Properties["PhoneFormatExample"] = "(123)456-7890"; return Application.Current.SavePropertiesAsync(); });

            var home = await Ui(() => Current);
            var phone = Get<Entry>(home, "PhoneEntry");
            await Type(phone, "555");
            // The text is read back instead of assuming "555", since the phone entry may mask what
            // is typed.
            var typed = await Ui(() => phone.Text);
            await Choose(MenuItemType.LogOut);
            var popup = await WaitFor(() => Popup as ConfirmationPopup);
            Assert.Equal(Utility.Translate("LogOutConfirmation"), await Ui(() => popup.Message));
            await Press(() => popup, "Cancel");
            // Cancel must close the popup and leave this same home page instance on top of the
            // detail stack, with the typed text intact.
            await WaitFor(() => Popup == null && ((NavigationPage)((MainPage)Application.Current.MainPage).Detail).CurrentPage == home);
            Assert.Equal(typed, await Ui(() => phone.Text));

            await Choose(MenuItemType.LogOut);
            popup = await WaitFor(() => Popup as ConfirmationPopup);
            await Press(() => popup, "Continue");
            await WaitFor(() => Current is WelcomePage);
            // Waiting again makes sure no popup is still open over the welcome page.
            await WaitFor(() => Popup == null && Current is WelcomePage);

            var logIn = await LogInAfterRestart();
            // After the restart the log-in page is prefilled with the email, so logging out did
            // not forget it.
            Assert.Equal(email, await Ui(() => Get<Entry>(logIn, "EmailOrUsernameEntry").Text));
            Assert.Equal("(123)456-7890", await Ui(() => Application.Current.Properties["PhoneFormatExample"]));
        }
    }
}
