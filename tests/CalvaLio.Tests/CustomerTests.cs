/*
 * CustomerKit gathers the steps the customer tests share: unique phone numbers and their masked
 * form, and seeding customers and point changes over the backend's HTTP API. It also polls a
 * customer until a condition holds and opens the home, profile and add pages by driving the app on
 * the main loop. CustomerTests uses these to check finding, searching with paging, adding, profile
 * changes, the transaction history and the customer export end to end. Each test makes its own
 * shop, so tests share only the phone counter. Lists come in pages of 20 rows, and the next page
 * is requested when the last cell appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CalvaLio.Controls;
using CalvaLio.Models;
using CalvaLio.Pages.DashboardPages;
using CalvaLio.Pages.DashboardPages.CustomerPages;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using static CalvaLio.Tests.CustomerKit;
using static CalvaLio.Tests.Droid;

namespace CalvaLio.Tests;

static class CustomerKit
{
    /// <summary>
    /// A random seven-digit start; behind the "555" prefix each number has ten digits, e.g. 1234567
    /// gives "5551234568" on first use.
    /// </summary>
    static int s_phone = new Random().Next(1000000, 9000000);

    /// <summary>
    /// Interlocked keeps numbers distinct when customers are added concurrently.
    /// </summary>
    public static string NewPhone() => "555" + Interlocked.Increment(ref s_phone);

    /// <summary>
    /// Needs at least six characters: "5551234567" becomes "(555)123-4567".
    /// </summary>
    public static string Masked(string p) => $"({p[..3]}){p[3..6]}-{p[6..]}";

    /// <summary>
    /// The anonymous object is sent as JSON with fields phone, name and points; points defaults to
    /// 0.
    /// </summary>
    public static Task<JObject> Add(string token, string phone, string name, ulong points = 0) =>
        Backend.Call(HttpMethod.Post, "/customer", new { phone, name, points }, token);

    /// <summary>
    /// Posts a point change of the given type, "earned" or "redeemed" in these tests, which then
    /// shows in the customer's history.
    /// </summary>
    public static Task<JObject> Change(string token, string type, ulong points, string phone, string name) =>
        Backend.Call(HttpMethod.Post, "/analytic?type=" + type, new { points, phone, name }, token);

    /// <summary>
    /// Without until, the first answer is returned. Otherwise it asks again every 25 ms until until
    /// returns true, and after 201 requests it returns the last answer unchecked, so the caller's
    /// assert, not Fetch, reports a timeout.
    /// </summary>
    public static async Task<JObject> Fetch(string token, string phone, Func<JObject, bool> until = null)
    {
        for (var i = 0; ; i++)
        {
            var c = await Backend.Call(HttpMethod.Get, "/customer?phone=" + phone, null, token);
            if (until?.Invoke(c) != false || i == 200)
                return c;
            await Task.Delay(25);
        }
    }

    public static async Task<CustomerPage> Home(string user, bool isSubuser = false)
    {
        await LaunchSignedIn(user, isSubuser: isSubuser);
        return await Loaded<CustomerPage>();
    }

    public static async Task<CustomerProfilePage> Profile(CustomerPage home, string phone)
    {
        await TypeIn(home, "PhoneEntry", phone);
        await Press(() => home, "Find");
        return await Loaded<CustomerProfilePage>();
    }

    public static async Task<NewCustomerPage> AddPage(CustomerPage home, string phone = "", string name = "")
    {
        await Press(() => home, "\uf067");
        var page = await WaitFor(() => Current as NewCustomerPage);
        await TypeIn(page, "PhoneEntry", phone);
        await TypeIn(page, "NameEntry", name);
        return page;
    }

    /// <summary>
    /// InputView covers both Entry and Editor fields, such as NotesEditor.
    /// </summary>
    public static Task TypeIn(Element page, string entry, string text) => Type(Get<InputView>(page, entry), text);

    public static Task<string> Text(Element page, string label) => Ui(() => Get<Label>(page, label).Text);

    public static List<T> Rows<T>(ListView list) => list.ItemsSource.Cast<T>().ToList();

    /// <summary>
    /// Maps an item to its templated cell by its index in ItemsSource; the item must be in the
    /// list.
    /// </summary>
    static Cell CellOf(ListView list, object item) => ((ITemplatedItemsView<Cell>)list).TemplatedItems[Rows<object>(list).IndexOf(item)];

    /// <summary>
    /// Does what scrolling to the bottom does for a ListView: it raises appearing for the last
    /// row's cell, and the paged pages answer that by requesting their next page.
    /// </summary>
    public static Task ScrollToEnd(ListView list) => Ui(() => list.SendCellAppearing(CellOf(list, Rows<object>(list).Last())));

    // Scrolls to the end while every request fails, as with no network, and waits for the page's
    // request to end.
    public static Task ScrollToEndOffline(Page page, ListView list) => Offline(async () =>
    {
        await ScrollToEnd(list);
        // _isLoading is a private field read by reflection; waiting for it to drop makes the
        // failed request end before the proxy is restored, so it cannot succeed late.
        await WaitFor(() => !(bool)Get<object>(page, "_isLoading"));
    });

    /// <summary>
    /// The tappable phone label is the first label in the row's view that has any gesture
    /// recognizer.
    /// </summary>
    public static async Task TapPhone(ListView list, object row) =>
        await Tap(await Ui(() => Tree(((ViewCell)CellOf(list, row)).View).OfType<Label>().First(l => l.GestureRecognizers.Count > 0)));

    public static async Task Answer(string text, string button)
    {
        var entry = await WaitFor(() => Popup as EntryPopup);
        await Ui(() => entry.Text = text);
        await Press(() => entry, button);
    }

    // The message of the popup that shows header.
    public static Task<string> Said(string header) => WaitFor(() => Popup is { } p && Shows(p, header) ? (string)((dynamic)p).Message ?? "" : null);
}

public class CustomerTests
{
    [Fact]
    public async Task FindOpensProfileOrOffersToAddMaskedUnknownNumber()
    {
        var (email, token) = await Backend.NewShop();
        var phone = NewPhone();
        await Add(token, phone, "Ann", 40);
        var home = await Home(email);

        var profile = await Profile(home, phone);
        Assert.Equal("Ann", await Text(profile, "NameLabel"));
        await Press(Get<Button>(profile, "CloseButton"));
        // Closing the profile returns home with the phone entry cleared.
        await WaitFor(() => Current == home && Get<Entry>(home, "PhoneEntry").Text == "");

        var unknown = NewPhone();
        await TypeIn(home, "PhoneEntry", unknown);
        await Press(() => home, "Find");
        // Find with an unknown number shows that number masked and offers to add it.
        Assert.Equal($"There is no customer with phone number {Masked(unknown)}.", await Said("Add Customer?"));
        await Press(() => Popup, "Yes");
        var add = await WaitFor(() => Current as NewCustomerPage);
        // Yes carries the number to the add page, already masked.
        Assert.Equal(Masked(unknown), await Ui(() => Get<Entry>(add, "PhoneEntry").Text));
    }

    [Fact]
    public async Task SearchFindsByNameOrPartOfPhoneWithPaging()
    {
        var (email, token) = await Backend.NewShop();
        // 21 "Ann" names fill one page of 20 and one more row; Bob and "Tom & Jo" must not match
        // "ann".
        for (var i = 0; i < 21; i++)
            await Add(token, NewPhone(), "Ann " + i);
        var bob = NewPhone();
        await Add(token, bob, "Bob");
        await Add(token, NewPhone(), "Tom & Jo");
        var home = await Home(email);

        await Press(() => home, "AdvancedSearch");
        var search = await WaitFor(() => Current as CustomerSearchPage);
        await Press(() => search, "Search");
        Assert.Equal("Please enter a name or a phone number.", await Text(search, "ErrorLabel"));

        var list = Get<ListView>(search, "CustomersListView");
        await TypeIn(search, "NameEntry", "ann");
        await Press(() => search, "Search");
        await WaitFor(() => Rows<object>(list).Count == 20);
        // The next page fails offline, so the list stays at 20.
        await ScrollToEndOffline(search, list);
        // The name typed now is not searched: the retry below still loads the 21st Ann, so paging
        // keeps the query of the last Search.
        await TypeIn(search, "NameEntry", "bob");
        await ScrollToEnd(list);
        await WaitFor(() => Rows<CustomerModel>(list) is var rows && rows.Count == 21 && rows[20].Name.StartsWith("Ann"));

        // An ampersand in the name still finds Tom & Jo as the only match.
        await TypeIn(search, "NameEntry", "& Jo");
        await Press(() => search, "Search");
        await WaitFor(() => Rows<CustomerModel>(list) is var found && found.Count == 1 && found[0].Name == "Tom & Jo");

        await TypeIn(search, "NameEntry", "");
        // Dropping the first two digits searches by part of the number, e.g. "5551234568" becomes
        // "51234568", and the test expects Bob alone.
        await TypeIn(search, "PhoneEntry", bob[2..]);
        await Press(() => search, "Search");
        var row = await WaitFor(() => Rows<CustomerModel>(list) is var rows && rows.Count == 1 && rows[0].Name == "Bob" ? rows[0] : null);
        await TapRow(list, row);
        var profile = await WaitFor(() => Current as CustomerProfilePage);
        Assert.Equal("Bob", await Text(profile, "NameLabel"));
    }

    [Fact]
    public async Task NewCustomerGetsOpeningPointsAndWelcomeText()
    {
        var (email, token) = await Backend.NewShop();
        var home = await Home(email);
        var phone = NewPhone();
        var add = await AddPage(home, phone, "Cara");
        await TypeIn(add, "PointsEntry", "49");
        await Press(() => add, "\uF067");
        await Ui(() => Get<CheckBox>(add, "IsSendWelcomeTextCheckBox").IsChecked = true);
        await Press(() => add, "AddCustomer");

        Assert.Equal($"{Masked(phone)} \"Cara\" was added with 50 ★ and was sent the welcome text.", await Said("Customer Added"));
        await WaitFor(() => Current == home && Get<Entry>(home, "PhoneEntry").Text == Masked(phone));
        // The text goes to +1 and the number, 1 being the country code NewShop sets; the group
        // captures the message line.
        Assert.Equal("Welcome to Corner Cafe!", Backend.WaitForOutbox($"=== SMS to \\+1{phone}\\n(.*)"));
        // The earned total is polled until it reaches 50, then name and points are checked from
        // that same answer.
        var customer = await Fetch(token, phone, c => (ulong)c["earned"] == 50);
        Assert.Equal(("Cara", 50UL, 50UL), ((string)customer["name"], (ulong)customer["points"], (ulong)customer["earned"]));
    }

    [Fact]
    public async Task ProfileAddsPointsRedeemsAffordableRewardSavesNotes()
    {
        var (email, token) = await Backend.NewShop();
        var phone = NewPhone();
        await Add(token, phone, "Ann", 40);
        // The earned change gives the history its one +40 row.
        await Change(token, "earned", 40, phone, "Ann");
        await Backend.Call(HttpMethod.Post, "/rewards", new { cost = 30, description = "Coffee" }, token);
        await Backend.Call(HttpMethod.Post, "/rewards", new { cost = 50, description = "Cake" }, token);
        var profile = await Profile(await Home(email), phone);
        var history = Get<ListView>(profile, "HistoryListView");
        // Gathers the three labels, the history changes newest first, and whether a visible Cake
        // button exists; Cake costs 50, so it is absent at 40 and 35 and shown at 65.
        Task<string[]> Shown() => Ui(() => new[] { "PointsLabel", "EarnedLabel", "RedeemedLabel" }.Select(l => Get<Label>(profile, l).Text)
            .Append(string.Join(" ", Rows<CustomerTransactionModel>(history).Select(t => t.Change))).Append($"{ButtonOf(profile, "Cake  50 ★") != null}").ToArray());

        Assert.Equal(new[] { "40", "Earned: 40", "Redeemed: 0", "+40", "False" }, await Shown());

        await TypeIn(profile, "PointsEntry", "25");
        await Press(() => profile, "Add");
        Assert.Equal("+25 ★", await Said("Success"));
        Assert.Equal(new[] { "65", "Earned: 65", "Redeemed: 0", "+25 +40", "True" }, await Shown());
        await Press(() => Popup, "Close");

        await Press(() => profile, "Coffee  30 ★");
        await Press(() => Popup, "Confirm");
        // Waits for the redemption's row before reading the totals.
        await WaitFor(() => Rows<object>(history).Count == 3);
        Assert.Equal(new[] { "35", "Earned: 65", "Redeemed: 30", "-30 +25 +40", "False" }, await Shown());

        await TypeIn(profile, "NotesEditor", "Likes oat milk");
        await Press(() => profile, "Save");
        await Said("Saved");
        var customer = await Fetch(token, phone);
        Assert.Equal((35UL, 65UL, 30UL, "Likes oat milk"), ((ulong)customer["points"], (ulong)customer["earned"], (ulong)customer["redeemed"], (string)customer["notes"]));
    }

    [Fact]
    public async Task ProfileRenamesChangesPhoneDeletesAfterTypingDelete()
    {
        var (email, token) = await Backend.NewShop();
        var phone = NewPhone();
        await Add(token, phone, "Ann", 12);
        var home = await Home(email);
        var profile = await Profile(home, phone);

        await Press(() => profile, "\uf304");
        await Press(() => Popup, "ChangeName");
        await Answer("Annie", "Submit");
        await WaitFor(() => Get<Label>(profile, "NameLabel").Text == "Annie" && Popup == null);

        var newPhone = NewPhone();
        await Press(() => profile, "\uf304");
        await Press(() => Popup, "ChangePhoneNumber");
        await Answer(newPhone, "Submit");
        // A phone change asks for confirmation, showing the new number masked.
        Assert.Equal($"Change the phone number of Annie to {Masked(newPhone)}?", await Said("Change the phone number"));
        await Press(() => Popup, "Confirm");
        await WaitFor(() => Get<Label>(profile, "PhoneLabel").Text == Masked(newPhone) && Popup == null);
        Assert.Equal("Annie", (string)(await Fetch(token, newPhone))["name"]);

        await Press(() => profile, "\uf304");
        await Press(() => Popup, "DeleteCustomer");
        await Press(() => Popup, "Continue");
        // Before DELETE is typed, the popup's submit button is disabled.
        await WaitFor(() => Popup is EntryPopup p && !Get<Button>(p, "SubmitButton").IsEnabled);
        await Answer("DELETE", "Confirm");
        await WaitFor(() => Current == home && Popup == null);
        // The deleted customer is gone: the fetch answers with code 303 instead of a customer.
        Assert.Equal(303, (int)(await Fetch(token, newPhone))["code"]);
    }

    [Fact]
    public async Task TransactionsPageThroughChangesPhoneOpensProfileOrSaysGone()
    {
        var (email, token) = await Backend.NewShop();
        var (ann, bob) = (NewPhone(), NewPhone());
        // Ann is created and deleted at once; the 20 earned changes posted after it still name her
        // number.
        await Backend.Call(HttpMethod.Delete, "/customer/" + (await Add(token, ann, "Ann"))["id"], null, token);
        await Add(token, bob, "Bob");
        for (var i = 1ul; i <= 20; i++)
            await Change(token, "earned", i, ann, "Ann");
        // Bob's redemption is the newest change, so it heads the first page.
        await Change(token, "redeemed", 5, bob, "Bob");
        var home = await Home(email);

        await Press(() => home, "ViewHistory");
        var transactions = await WaitFor(() => Current as TransactionsPage);
        var list = Get<ListView>(transactions, "TransactionsListView");
        var first = await WaitFor(() => Rows<TransactionModel>(list) is var rows && rows.Count == 20 ? rows[0] : null);
        Assert.Equal(("Bob", "-5", email), (first.Name, first.Change, first.AdjustedBy));
        await ScrollToEndOffline(transactions, list);
        await ScrollToEnd(list);
        // 20 changes for Ann plus 1 for Bob make 21 rows.
        await WaitFor(() => Rows<object>(list).Count == 21);

        // Row 1 is Ann's latest change; her customer is gone, so tapping the phone reports that.
        await TapPhone(list, await Ui(() => Rows<object>(list)[1]));
        Assert.Equal($"There is no customer with phone number {Masked(ann)} any more.", await Said("Customer Not Found"));
        await TapPhone(list, first);
        var profile = await WaitFor(() => Current as CustomerProfilePage);
        Assert.Equal(("Bob", Masked(bob)), (await Text(profile, "NameLabel"), await Text(profile, "PhoneLabel")));
    }

    [Fact]
    public async Task AllCustomersListsWithPagingAndRefreshAndMailsCsv()
    {
        var (email, token) = await Backend.NewShop();
        await Home(email);
        var menu = Get<ListView>(((MainPage)Application.Current.MainPage).Master, "ListViewMenu");
        // Opens All Customers from the menu the way a user's tap does.
        await TapRow(menu, await Ui(() => Rows<HomeMenuItem>(menu).First(m => m.Id == MenuItemType.AllCustomers)));
        var page = await Loaded<CustomerExportPage>();
        await Press(() => page, "ExportToEmail");
        await Said("Nothing to Export");

        var phones = Enumerable.Range(0, 21).Select(i => NewPhone()).ToList();
        foreach (var p in phones)
            await Add(token, p, "Guest");
        var list = Get<ListView>(page, "CustomersListView");
        // Pull-to-refresh, so the customers added after the page loaded appear, newest first.
        await Ui(() => ((IListViewController)list).SendRefreshing());
        await WaitFor(() => Rows<CustomerModel>(list) is var rows && rows.Count == 20 && rows[0].Phone == phones[20]);
        await ScrollToEndOffline(page, list);
        await ScrollToEnd(list);
        await WaitFor(() => Rows<object>(list).Count == 21);

        await Press(() => page, "ExportToEmail");
        await Press(() => Popup, "Send");
        await WaitFor(() => Get<Label>(page, "StatusLabel").IsVisible && !Get<Button>(page, "ExportCustomersButton").IsVisible);
        // The group takes every line between the mail header and "=== END"; dropping empty entries
        // removes the empty piece after the last newline.
        var csv = Backend.WaitForOutbox($"MAIL to {Regex.Escape(email)}: Customers of Corner Cafe \\(customers.csv\\)\\n((?:.*\\n)*?)=== END").Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal("phone,name,points,earned,redeemed,joinDate,notes", csv[0]);
        // Unlike the list, the CSV holds customers oldest first, in the order they were added.
        Assert.Equal(phones, csv.Skip(1).Select(l => l.Split(',')[0]));
    }
}
