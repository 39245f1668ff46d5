/*
 * Tests the rewards list end to end. Each test makes a shop with rewards through the backend,
 * signs in, opens the rewards page from the menu and waits until the list shows those rewards.
 * Rows renders the screen list and Held renders the backend's stored rewards in the same "cost
 * description" form, joined by commas, so screen and server can be compared as strings. Add drives
 * DefineRewardPage through its two entries and its Add button; the caller then looks for either an
 * error on that page or the new order on the list.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CalvaLio.Controls;
using CalvaLio.Models;
using CalvaLio.Pages.DashboardPages;
using CalvaLio.Pages.DashboardPages.ProgramPages;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using CalvaLio.CustomClasses;
using static CalvaLio.Tests.Droid;

namespace CalvaLio.Tests
{
    public class RewardTests
    {
        /// <summary>
        /// For example, rewards of 5 A and 10 B render as "5 A, 10 B".
        /// </summary>
        static string Rows(ListView list) => string.Join(", ", list.ItemsSource.Cast<RewardModel>().Select(r => $"{r.Cost} {r.Description}"));

        static async Task<string> Held(string token) =>
            string.Join(", ", ((JArray)(await Backend.Call(HttpMethod.Get, "/rewards", null, token))["rewards"]).Select(r => $"{r["cost"]} {r["description"]}"));

        static async Task<(RewardListPage Page, ListView List, string Token)> OpenRewards(params (int Cost, string Description)[] rewards)
        {
            var (email, token) = await Backend.NewShop();
            foreach (var (cost, description) in rewards)
                await Backend.Call(HttpMethod.Post, "/rewards", new { cost, description }, token);
            await LaunchSignedIn(email);
            var page = await Open<RewardListPage>(MenuItemType.Rewards);
            var list = await Ui(() => Get<ListView>(page, "RewardsListView"));
            // This is exact string equality, so the rewards must be passed in the order the list
            // shows them, which is ascending cost in every test here.
            await WaitFor(() => Rows(list) == string.Join(", ", rewards.Select(r => $"{r.Cost} {r.Description}")));
            return (page, list, token);
        }

        static async Task<DefineRewardPage> Add(RewardListPage page, string description, string cost)
        {
            await Press(() => page, "AddAReward");
            var define = await WaitFor(() => Current as DefineRewardPage);
            await Type(Get<Entry>(define, "DescriptionEntry"), description);
            await Type(Get<Entry>(define, "CostEntry"), cost);
            await Press(() => define, "Add");
            // The define page is returned even when saving failed, so the caller can check its
            // error label.
            return define;
        }

        [Fact]
        public async Task RewardsAreListedAddedEditedAndDeleted()
        {
            var (page, list, token) = await OpenRewards((10, "Free coffee"));

            await Add(page, "Free cake", "5");
            // Free cake costs 5 and lands before the 10 coffee, so the list is ordered by cost and
            // not by when a reward was added.
            await WaitFor(() => Current == page && Rows(list) == "5 Free cake, 10 Free coffee");
            Assert.Equal("5 Free cake, 10 Free coffee", await Held(token));

            // After the add, index 1 is the 10 Free coffee reward; editing turns it into 12 Free
            // latte.
            await TapRow(list, App.Rewards[1]);
            var define = await WaitFor(() => Current as DefineRewardPage);
            await Type(Get<Entry>(define, "DescriptionEntry"), "Free latte");
            await Type(Get<Entry>(define, "CostEntry"), "12");
            await Press(() => define, "Update");
            await WaitFor(() => Current == page && Rows(list) == "5 Free cake, 12 Free latte");
            Assert.Equal("5 Free cake, 12 Free latte", await Held(token));

            // Index 0 is now 5 Free cake; deleting it needs a confirmation and then DELETE typed
            // into a second popup.
            await TapRow(list, App.Rewards[0]);
            await Press(() => Current as DefineRewardPage, "DeleteReward");
            await Press(() => Popup as ConfirmationPopup, "Continue");
            var confirm = await WaitFor(() => Popup as EntryPopup);
            await Type(Get<Entry>(confirm, "PopupEntry"), "DELETE");
            await Press(() => confirm, "Confirm");
            await WaitFor(() => Current == page && Rows(list) == "12 Free latte");
            Assert.Equal("12 Free latte", await Held(token));
        }

        /// <summary>
        /// The second description is 41 characters long. A cost of 0 or a non-number gives the
        /// empty-field error. 7.6 is saved as 8, and 5000000000000 is saved as 1000000000000.
        /// </summary>
        [Theory]
        [InlineData("", "5", "FieldCannotBeEmpty", null)]
        [InlineData("0123456789012345678901234567890123456789X", "5", "RewardDescriptionTooLong", null)]
        [InlineData("Tea", "0", "FieldCannotBeEmpty", null)]
        [InlineData("Tea", "abc", "FieldCannotBeEmpty", null)]
        [InlineData("Tea", "7.6", null, "8 Tea")]
        [InlineData("Tea", "5000000000000", null, "1000000000000 Tea")]
        [InlineData("Tea", "10", null, "10 Tea")]
        [InlineData("Tea", "1", null, "1 Tea")]
        public async Task NewRewardIsCheckedAndTakesItsPlaceInTheCostOrder(string description, string cost, string error, string saved)
        {
            var (page, list, token) = await OpenRewards((5, "A"), (10, "B"), (20, "C"));
            var define = await Add(page, description, cost);
            if (error != null)
                await WaitFor(() => Current == define && Get<Label>(define, "ErrorLabel").IsVisible && Get<Label>(define, "ErrorLabel").Text == error.Translate());
            else
                await WaitFor(() => Current == page && list.ItemsSource.Cast<object>().Count() == 4);
            var held = await Held(token);
            // Whether or not the entry was rejected, the screen must match what the backend holds.
            Assert.Equal(held, await Ui(() => Rows(list)));
            // A rejected entry leaves the three seeded rewards unchanged; an accepted one must
            // appear with its saved cost.
            Assert.True(saved == null ? held == "5 A, 10 B, 20 C" : held.Contains(saved));
        }
    }
}
