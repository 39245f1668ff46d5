/*
 * Tests the profile and texting settings end to end: account details and stats, renaming the
 * company, deleting the account, the phone format kept on the device, password changes for owners
 * and team members, the texting country and the welcome text. Each test creates a fresh shop or
 * team member through Backend, signs in and opens a page from the menu. It then acts on that page
 * and checks both the screen and what the backend or Application.Current.Properties holds. Several
 * tests relaunch from DataDir to show that a setting survives a restart. The small helpers read
 * labels, properties and backend fields as plain values so asserts can compare them directly.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Models;
using CalvaLio.Pages.DashboardPages.CustomerPages;
using CalvaLio.Pages.DashboardPages.ProfilePages;
using CalvaLio.Pages.DashboardPages.SmsPages;
using CalvaLio.Pages.WelcomePages;
using Microcharts.Forms;
using Xamarin.Forms;
using Xunit;
using static CalvaLio.Tests.Droid;

namespace CalvaLio.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Returns null for a missing key instead of throwing, so a removed setting can be asserted
        /// as null.
        /// </summary>
        static object Props(string key) => Application.Current.Properties.TryGetValue(key, out var v) ? v : null;

        static string Label(Page page, string name) => Get<Label>(page, name).Text;

        /// <summary>
        /// Both must hold: the error label is visible and its text is the translation of the key.
        /// </summary>
        static bool HasError(Page page, string key) => Get<Label>(page, "ErrorLabel").IsVisible && Label(page, "ErrorLabel") == key.Translate();

        static async Task<string> SmsSetting(string token, string key) => (string)(await Backend.Call(HttpMethod.Get, "/company/smsSettings", null, token))[key];

        /// <summary>
        /// No token is sent; the "code" field of the reply is what the tests compare, 0 after a
        /// good log-in and 101 after the account was deleted.
        /// </summary>
        static async Task<int> LogIn(string path, object body) => (int)(await Backend.Call(HttpMethod.Post, path, body))["code"];

        static async Task<ProfilePage> OpenProfile(string user, bool isSubuser = false)
        {
            await LaunchSignedIn(user, isSubuser: isSubuser);
            var page = await Open<ProfilePage>(MenuItemType.Profile);
            // The account type label is empty until the page has loaded, so waiting on it means
            // the profile data is in.
            await WaitFor(() => Label(page, "AccountTypeLabel") != null);
            return page;
        }

        static async Task<T> PressInProfile<T>(ProfilePage page, string key, Func<T> shown) where T : class
        {
            await Press(() => page, key);
            return await WaitFor(shown);
        }

        static async Task<(ProfilePage, string, string)> OwnerWithPoints(int earned, int redeemed)
        {
            var (email, token) = await Backend.NewShop();
            // The customer starts at 0 points; one earned record and one redeemed record then set
            // the totals the profile shows.
            await Backend.Call(HttpMethod.Post, "/customer", new { phone = "5551234567", name = "Ann", points = 0 }, token);
            foreach (var (type, points) in new[] { ("earned", earned), ("redeemed", redeemed) })
                await Backend.Call(HttpMethod.Post, "/analytic?type=" + type, new { points, phone = "5551234567", name = "Ann" }, token);
            return (await OpenProfile(email), email, token);
        }

        /// <summary>
        /// Single throws unless the chart container holds exactly one child, which must be a
        /// ChartView; its entry values are joined by commas.
        /// </summary>
        static string Chart(Page page) => string.Join(",", ((ChartView)Get<Grid>(page, "AllTimeChartContainer").Children.Single()).Chart.Entries.Select(e => e.Value));

        [Fact]
        public async Task ProfileShowsCompanyAccountAndStatsAndRenamesTheCompany()
        {
            var (page, email, token) = await OwnerWithPoints(50, 20);
            // With 50 earned and 20 redeemed the chart reads "20,30": the redeemed 20 and the
            // remaining 50 − 20 = 30. The join date is today in MMMM d, yyyy form.
            Assert.Equal($"Corner Cafe|{email}|Administrator account|Joined {DateTime.Today:MMMM d, yyyy}|New customers: 1|Earned: 50|Redeemed: 20|20,30",
                await Ui(() => string.Join("|", new[] { "CompanyNameLabel", "EmailOrUsernameLabel", "AccountTypeLabel", "JoinDateLabel", "AllTimeCustomersLabel", "AllTimeEarnedLabel", "AllTimeRedeemedLabel" }.Select(n => Label(page, n)).Append(Chart(page)))));
            // Joined today: the last 30 and 7 days hold too little data yet.
            Assert.True(await Ui(() => new[] { "Last30Days", "Last7Days" }.All(p => Get<Label>(page, p + "EmptyLabel").IsVisible && !Get<Grid>(page, p + "DataContainer").IsVisible)));

            await Press(Get<Button>(page, "EditNameButton"));
            var popup = await WaitFor(() => Popup as EntryPopup);
            Assert.Equal("Corner Cafe", await Ui(() => popup.Text));
            await Type(Get<Entry>(popup, "PopupEntry"), "Harbour Bakery");
            await Press(() => popup, "Submit");
            await WaitFor(() => Label(page, "CompanyNameLabel") == "Harbour Bakery" && Popup == null);
            // The backend's companyName from /analytic must carry the new name too.
            Assert.Equal("Harbour Bakery", (string)(await Backend.Call(HttpMethod.Get, "/analytic", null, token))["companyName"]);
        }

        /// <summary>
        /// With no points at all the chart is a single entry of 1. With 10 earned and 15 redeemed
        /// it is "15,0": the rest would be 10 − 15 = −5 but is shown as 0.
        /// </summary>
        [Theory]
        [InlineData(0, 0, "1")]
        [InlineData(10, 15, "15,0")]
        public async Task AllTimeChartIsAFullRingWithoutPointsAndItsRestNeverNegative(int earned, int redeemed, string entries)
        {
            var (page, _, _) = await OwnerWithPoints(earned, redeemed);
            Assert.Equal(entries, await Ui(() => Chart(page)));
        }

        [Fact]
        public async Task DeletingTheAccountNeedsDeleteTypedAndForgetsEmailAndPhoneFormat()
        {
            var (email, _) = await Backend.NewShop();
            var profile = await OpenProfile(email);
            await Ui(() => { Application.Current.Properties["PhoneFormatExample"] = "(123)456-7890"; return Application.Current.SavePropertiesAsync(); });
            await PressInProfile(profile, "DeleteAccount", () => Popup as ConfirmationPopup);
            await Press(() => Popup, "Continue");
            var confirm = await WaitFor(() => Popup as EntryPopup);
            await Type(Get<Entry>(confirm, "PopupEntry"), "delete");
            // Lower-case "delete" keeps Confirm disabled, so the check is case-sensitive.
            Assert.False(await Ui(() => ButtonOf(confirm, "Confirm").IsEnabled));
            await Type(Get<Entry>(confirm, "PopupEntry"), "DELETE");
            await Press(() => confirm, "Confirm");

            await WaitFor(() => Current is WelcomePage);
            // Unlike logging out, deleting removes both the saved email and the phone format.
            Assert.Null(await Ui(() => Props("Email")));
            Assert.Null(await Ui(() => Props("PhoneFormatExample")));
            // The old credentials now give code 101 instead of 0.
            Assert.Equal(101, await LogIn("/login", new { EmailOrUsername = email, Password = "Secret123" }));
        }

        /// <summary>
        /// The first format is accepted as typed and masks digits in its spaced layout. A letter or
        /// an over-long format is rejected, which keeps the default, and ten digits then mask as
        /// "(555)123-4567" with no trailing group. Only spaces saves an empty format, which leaves
        /// the digits unmasked.
        /// </summary>
        [Theory]
        [InlineData("123 456 7890", null, "123 456 7890", "555 123 4567")]
        [InlineData("555-12a-4567", "PreferredPhoneFormatError", "(123)456-7890-0000", "(555)123-4567")]
        [InlineData("(123) 456.7890-1234 5678 901", "PreferredPhoneFormatTooLong", "(123)456-7890-0000", "(555)123-4567")]
        [InlineData("   ", null, "", "5551234567")]
        public async Task PhoneFormatIsCheckedSavedOnTheDeviceAndMasksEntriesAnew(string typed, string error, string saved, string masked)
        {
            var (email, _) = await Backend.NewShop();
            var page = await OpenProfile(email);
            var format = await PressInProfile(page, "ChangePhoneFormat", () => Current as ChangePhoneFormatPage);
            // The default format is shown before anything is changed.
            Assert.Equal("(123)456-7890-0000", await Ui(() => Get<Entry>(format, "PhoneFormatEntry").Text));
            await Type(Get<Entry>(format, "PhoneFormatEntry"), typed);
            await Press(() => format, "Save");
            // A rejected format shows its error at once on the same page; an accepted one closes
            // the page behind a Saved popup.
            if (error != null)
                Assert.True(await Ui(() => HasError(format, error)));
            else
                await WaitFor(() => Popup is MessagePopup m && m.Header == "Saved".Translate() && Current == page);

            // The relaunch shows what was saved on the device, not just what the page held.
            await Launch(DataDir);
            var home = await WaitFor(() => Current as CustomerPage);
            Assert.Equal(saved, await Ui(() => Props("PhoneFormatExample")));
            await Type(Get<Entry>(home, "PhoneEntry"), "5551234567");
            Assert.Equal(masked, await Ui(() => Get<Entry>(home, "PhoneEntry").Text));
        }

        [Fact]
        public async Task OwnerChangesPasswordWithTheMailedCode()
        {
            var (email, _) = await Backend.NewShop();
            var page = await OpenProfile(email);
            var change = await PressInProfile(page, "ChangePassword", () => Current as ChangePasswordPage);
            await Press(() => change, "SendEmail");
            // Regex.Escape keeps the dots in the address literal, and {{6}} yields {6} in the
            // interpolated string; the first six-digit number after the subject line is taken as
            // the code.
            var code = Backend.WaitForOutbox($"MAIL to {Regex.Escape(email)}: Your password reset code\\n.*?(\\d{{6}})");
            await Type(Get<Entry>(change, "CodeEntry"), code);
            // The new password goes into the PasswordEntry inside the CreatePasswordField control.
            await Type(Get<Entry>(Get<CreatePasswordField>(change, "CreatePasswordEntry"), "PasswordEntry"), "NewSecret99");
            await Press(() => change, "Update");

            await WaitFor(() => Popup is MessagePopup m && m.Header == "Updated".Translate() && Current == page);
            // Code 0 means the new password now logs in.
            Assert.Equal(0, await LogIn("/login", new { EmailOrUsername = email, Password = "NewSecret99" }));
        }

        [Fact]
        public async Task TeamMemberSeesOwnAccountAndChangesOwnPasswordInAPopup()
        {
            // [..8] takes the same first eight characters as Substring(0, 8), giving a username
            // that differs on each run.
            var username = "barista" + Guid.NewGuid().ToString("N")[..8];
            await Backend.Call(HttpMethod.Post, "/subusers", new { Username = username, Name = "Bo", Password = "Secret123" }, (await Backend.NewShop()).Token);
            var page = await OpenProfile(username, isSubuser: true);
            Assert.Equal($"{username}|Team member account", await Ui(() => Label(page, "EmailOrUsernameLabel") + "|" + Label(page, "AccountTypeLabel")));
            // None of the owner-only controls may be visible to a team member.
            Assert.False(await Ui(() => Get<Button>(page, "EditNameButton").IsVisible || Get<Label>(page, "JoinDateLabel").IsVisible || Get<Button>(page, "DeleteButton").IsVisible));

            // A team member changes the password in a popup, with no mailed code.
            var popup = await PressInProfile(page, "ChangePassword", () => Popup as CreatePasswordPopup);
            await Type(Get<Entry>(Get<CreatePasswordField>(popup, "CreatePasswordEntry"), "PasswordEntry"), "Fresh2024pw");
            await Press(() => popup, "Submit");
            await WaitFor(() => Popup == null);
            // Team members log in through the isSubuser query with Username rather than
            // EmailOrUsername.
            Assert.Equal(0, await LogIn("/login?isSubuser=true", new { Username = username, Password = "Fresh2024pw" }));
        }

        [Fact]
        public async Task TextingCountryIsChosenOrTurnedOffWhenNotFound()
        {
            var (email, token) = await Backend.NewShop();
            await LaunchSignedIn(email);
            var sms = await Open<SmsTopPage>(MenuItemType.Sms);
            // A new shop starts with United States as its texting country.
            await WaitFor(() => Label(sms, "CountryNameLabel") == "United States");
            async Task<SetCountryCodePage> Pick()
            {
                await Press(() => sms, "\uf304");
                return await WaitFor(() => Current as SetCountryCodePage);
            }

            var pick = await Pick();
            await TapRow(Get<ListView>(pick, "CountryListView"), Constants.Countries.First(c => c.IsoCode == "gb"));
            await Press(Get<Button>(pick, "SaveButton"));
            await WaitFor(() => Current == sms && Label(sms, "CountryNameLabel") == "United Kingdom" && Label(sms, "CountryCodeLabel") == "44");
            Assert.Equal("gb", await SmsSetting(token, "countryIsoCode"));
            // Picking a country also rewrites the phone format on the device to that country's
            // example.
            Assert.Equal("12345 678 900 0000", await Ui(() => Props("PhoneFormatExample")));

            pick = await Pick();
            await Press(() => pick, "CantFindCountry");
            await Press(() => Popup as ConfirmationPopup, "Confirm");
            // Turning texting off shows the translated NotEnabled text and hides the country code
            // details, and the backend stores an empty iso code.
            await WaitFor(() => Current == sms && Label(sms, "CountryNameLabel") == "NotEnabled".Translate() && !Get<StackLayout>(sms, "CountryMetaContainer").IsVisible);
            Assert.Equal("", await SmsSetting(token, "countryIsoCode"));
            // Home asks for the country only while none was ever chosen.
            await Launch(DataDir);
            // Loaded must be true for the home page, so no country question is blocking it.
            await WaitFor(() => Current is CustomerPage home && Loaded(home));
        }

        /// <summary>
        /// A wrong password gives Code104, a web address gives RestrictedContent, and only spaces
        /// or a 136-character text are rejected before any password is asked for.
        /// </summary>
        [Theory]
        [InlineData("Welcome to Corner Cafe! Show this text for 10% off.", "Secret123", null)]
        [InlineData("Hi there", "Wrong123", "Code104")]
        [InlineData("See www.cornercafe.com", "Secret123", "RestrictedContent")]
        [InlineData("   ", null, "FieldCannotContainOnlySpaces")]
        [InlineData("Show this text at the till to get your first coffee free. Valid for one visit within thirty days of joining. Thank you for choosing us!!", null, "TextMessageTooLong")]
        public async Task WelcomeTextIsCheckedAndSavedWithThePassword(string text, string password, string error)
        {
            var (email, token) = await Backend.NewShop();
            // The stored text starts as "Hello" so the failing cases can show it stays unchanged.
            await Backend.Call(HttpMethod.Patch, "/company/welcomeText", new { welcomeText = "Hello", password = "Secret123" }, token);
            await LaunchSignedIn(email);
            var sms = await Open<SmsTopPage>(MenuItemType.Sms);
            // The welcome-text row is the first Grid in the list header that has a gesture
            // recognizer.
            await Tap(await Ui(() => Tree(Get<ListView>(sms, "PageListView").HeaderElement).OfType<Grid>().First(g => g.GestureRecognizers.Count > 0)));
            var page = await WaitFor(() => Current as WelcomeSmsPage);
            // Typing only starts once the editor shows the stored "Hello", so it cannot be
            // overwritten by late loading.
            var editor = await WaitFor(() => Get<Editor>(page, "WelcomeSmsEntry") is { Text: "Hello" } e ? e : null);
            await Type(editor, text);
            // The counter shows the typed length over the 135-character limit, for example 8/135
            // for "Hi there".
            Assert.Equal($"{text.Length}/135", await Ui(() => Label(page, "CharacterCountLabel")));
            await Press(() => page, "Save");
            if (password != null)
            {
                await Press(() => Popup as ConfirmationPopup, "Continue");
                var entry = await WaitFor(() => Popup as EntryPopup);
                await Type(Get<Entry>(entry, "PopupEntry"), password);
                await Press(() => entry, "Save");
            }
            if (error == null)
                await WaitFor(() => Current == sms && App.WelcomeText == text);
            else
                await WaitFor(() => Current == page && (HasError(page, error)
                    || Popup is ConfirmationPopup c && c.Header == error.Translate() && c.Message == "Code606".Translate()));
            // Any error leaves the backend holding "Hello".
            Assert.Equal(error == null ? text : "Hello", await SmsSetting(token, "welcomeText"));
        }
    }
}
