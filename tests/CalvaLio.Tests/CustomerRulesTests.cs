/*
 * Exercises the app's customer rules, each test against a new shop made through Backend: phone
 * length and uniqueness on Find and Add, phone formatting by the shop's country, clamping of the
 * points entry, the per-transaction limit, the 100-customer cap without a subscription, and a shop
 * with no country. Each test seeds data over HTTP and launches the app signed in through
 * CustomerKit and Droid. It then drives controls on the main loop and reads popup text with Said
 * and server state with Fetch.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CalvaLio.Controls;
using CalvaLio.Models;
using CalvaLio.Pages.DashboardPages;
using CalvaLio.Pages.DashboardPages.CustomerPages;
using CalvaLio.Pages.DashboardPages.SmsPages;
using Xamarin.Forms;
using Xunit;
using static CalvaLio.Tests.CustomerKit;
using static CalvaLio.Tests.Droid;

namespace CalvaLio.Tests;

public class CustomerRulesTests
{
    /// <summary>
    /// Rows cover both paths: find=true types into the home page and presses Find, while find=false
    /// fills the add page. Lengths 5 and 21 are refused and 6 passes, so valid numbers run from 6
    /// to 20 digits. A valid unknown number on Find yields the "Add Customer?" popup instead of an
    /// error. The last row reuses the number seeded below, so only the duplicate check can fail it.
    /// </summary>
    [Theory]
    [InlineData(true, "", "Please fill in all fields.")]
    [InlineData(true, "12345", "Please enter a valid phone number.")]
    [InlineData(true, "123456789012345678901", "Please enter a valid phone number.")]
    [InlineData(true, "123456", null)]
    [InlineData(false, "", "Please fill in all fields.")]
    [InlineData(false, "12345", "Please enter a valid phone number.")]
    [InlineData(false, "5550002222", "A customer with this phone number already exists.")]
    public async Task FindAndAddTakeSixToTwentyDigitsOfAFreeNumber(bool find, string phone, string error)
    {
        var (email, token) = await Backend.NewShop();
        // Seeded before the app launches, so the duplicate row has a customer to collide with.
        await Add(token, "5550002222", "Taken");
        var home = await Home(email);
        Page page = find ? home : await AddPage(home, phone, "Cara");
        if (find)
            await TypeIn(home, "PhoneEntry", phone);
        await Press(() => page, find ? "Find" : "AddCustomer");
        if (error == null)
            await Said("Add Customer?");
        else
            await WaitFor(() => Get<Label>(page, "ErrorLabel") is var l && l.IsVisible && l.Text == error);
    }

    /// <summary>
    /// With the us format the first ten digits are masked as (555)123-4567 and the remaining eight
    /// follow after another dash; with at the text is left exactly as typed, dash included.
    /// </summary>
    [Theory]
    [InlineData("us", "555123456789012345", "(555)123-4567-89012345")]
    [InlineData("at", "555-1234567", "555-1234567")]
    public async Task PhoneEntryFollowsSavedFormatOrStaysAsTypedWithNone(string country, string typed, string shown)
    {
        var home = await Home((await Backend.NewShop(country)).Email);
        await TypeIn(home, "PhoneEntry", typed);
        // Read in a later Ui call, which runs on the main loop after the one that set the text, so
        // formatting done on the change is already visible.
        Assert.Equal(shown, await Ui(() => Get<Entry>(home, "PhoneEntry").Text));
    }

    [Fact]
    public async Task ProfilePointsEntryTakesWholeNumbersAndKeepsBalanceWithinMaxPoints()
    {
        var (email, token) = await Backend.NewShop();
        var phone = NewPhone();
        await Add(token, phone, "Ann", Constants.MaxPoints - 5);
        var profile = await Profile(await Home(email), phone);
        var entry = Get<Entry>(profile, "PointsEntry");
        Task<(string, bool)> Shown(string typed) => Ui(() => { entry.Text = typed; return (entry.Text, Get<Button>(profile, "DecrementButton").InputTransparent); });
        // The balance starts at MaxPoints - 5: "2.6" rounds to 3, "abc" gives 0 and the decrement
        // button stops taking input, and "100" is cut to the 5 points of room.
        Assert.Equal(("3", false), await Shown("2.6"));
        Assert.Equal(("0", true), await Shown("abc"));
        Assert.Equal(("5", false), await Shown("100"));
        await Press(() => profile, "Add");
        await Said("Success");
        Assert.Equal(Constants.MaxPoints, (ulong)(await Fetch(token, phone))["points"]);
        await Press(() => profile, "\uF067");
        Assert.Equal("0", await Ui(() => entry.Text));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task MoreThan100000PointsInOneTransactionAreRefused(bool newCustomer)
    {
        var (email, token) = await Backend.NewShop();
        var phone = NewPhone();
        if (!newCustomer)
            await Add(token, phone, "Ann", 40);
        var home = await Home(email);
        Page page = newCustomer ? await AddPage(home, phone, "Ann") : await Profile(home, phone);
        await TypeIn(page, "PointsEntry", "100001");
        await Press(() => page, newCustomer ? "AddCustomer" : "Add");
        Assert.Equal("The maximum amount that can be earned in one transaction is 100,000 ★", await Said("Limit Exceeded"));
        var customer = await Fetch(token, phone);
        // A refused new customer was never created, so the fetch has no points and the code field
        // is read; the existing customer keeps 40.
        Assert.Equal(newCustomer ? "303" : "40", (string)(customer["points"] ?? customer["code"]));
    }

    [Fact]
    public async Task CustomerPast100WithoutSubscriptionLeadsToSubscription()
    {
        var (email, token) = await Backend.NewShop();
        // Exactly 100 customers, added concurrently, fill the cap, so the 101st, added in the app,
        // is refused.
        await Task.WhenAll(Enumerable.Range(0, 100).Select(i => Add(token, NewPhone(), "Guest")));
        var phone = NewPhone();
        var add = await AddPage(await Home(email), phone, "Extra");
        await Press(() => add, "AddCustomer");
        Assert.Equal("Without a subscription you can have up to 100 customers. Please subscribe to add more.", await Said("Subscription Required"));
        await Press(() => Popup, "Proceed");
        await WaitFor(() => Current is SubscriptionPage && Application.Current.MainPage.Navigation.ModalStack.Count == 0);
        Assert.Equal(303, (int)(await Fetch(token, phone))["code"]);
    }

    [Fact]
    public async Task WithoutCountryOwnerIsAskedForItAndTeamMemberCannotSendWelcomeText()
    {
        // Passing null skips setting the texting country, so the owner's launch stops at
        // SetCountryCodePage.
        var (email, token) = await Backend.NewShop(null);
        var username = "till" + NewPhone();
        await Backend.Call(HttpMethod.Post, "/subusers", new { Username = username, Name = "Till", Password = "Secret123" }, token);
        await LaunchSignedIn(email);
        await WaitFor(() => Current is SetCountryCodePage);

        // Home relaunches on a new data folder signed in as the team member.
        var add = await AddPage(await Home(username, true));
        Assert.False(await Ui(() => Get<CheckBox>(add, "IsSendWelcomeTextCheckBox").IsEnabled));
        await Tap(Get<Grid>(add, "RepairSmsGrid"));
        Assert.Equal("Text messages are not set up yet. Please ask your admin to select a country.", await Said("Contact Your Admin"));
    }
}
