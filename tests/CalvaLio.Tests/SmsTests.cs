/*
 * Drives the app's SMS pages through the Droid harness against the test backend. It checks that a
 * text to all customers goes out only after a confirmation and a password, that the text is
 * checked locally before any popup, and that backend refusals or a missing subscription are shown.
 * OpenSendSms signs in a new shop, subscribed first if asked, and taps through from the SMS top
 * page to the send page. Send then fills the editor and walks the confirmation and password popups
 * in that order. SignedInShop and MarkPaid are reused by the subscription and team tests.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Models;
using CalvaLio.Pages.DashboardPages;
using CalvaLio.Pages.DashboardPages.SmsPages;
using Xamarin.Forms;
using Xunit;
using static CalvaLio.Tests.Droid;

namespace CalvaLio.Tests
{
    public class SmsTests
    {
        // A shop (Backend.NewShop), signed in on a fresh start; gives the token.
        internal static async Task<string> SignedInShop(bool subscribed = false)
        {
            var (email, token) = await Backend.NewShop();
            if (subscribed)
                await Subscribe(token);
            await LaunchSignedIn(email);
            return token;
        }

        // The backend's test route: the store has been paid for this purchase token.
        internal static async Task MarkPaid(string purchase)
        {
            using var client = new HttpClient();
            await client.PostAsync(Backend.Root[..^3] + "/test/store/paid?purchaseToken=" + purchase, null);
        }

        // Makes the company active as a paid store purchase does.
        static async Task Subscribe(string token)
        {
            var purchase = Guid.NewGuid().ToString("N");
            await MarkPaid(purchase);
            // The token must be marked paid before this call, and no trial is requested.
            await Backend.Call(HttpMethod.Post, "/subscription", new { purchaseToken = purchase, deviceType = "Android", applyTrial = false }, token);
        }

        static async Task<(string token, SendSmsPage page)> OpenSendSms(bool subscribed)
        {
            var token = await SignedInShop(subscribed);
            var top = await Open<SmsTopPage>(MenuItemType.Sms);
            // The send option is the Grid in the list header that has a tap gesture and shows the
            // translated label; First throws if none matches.
            var row = await Ui(() => Tree(Get<ListView>(top, "PageListView").HeaderElement).OfType<Grid>().First(g => g.GestureRecognizers.Count > 0 && Shows(g, Utility.Translate("SendSmsTextToAllCustomers"))));
            await Tap(row);
            return (token, await WaitFor(() => Current as SendSmsPage));
        }

        // Presses Send, confirms, and gives the password.
        static async Task Send(SendSmsPage page, string text, string password)
        {
            await Type(Get<Editor>(page, "SendSmsEntry"), text);
            await Press(Get<Button>(page, "SendButton"));
            await Press(() => Popup as ConfirmationPopup, "Continue");
            var entry = await WaitFor(() => Popup as EntryPopup);
            await Type(Get<Entry>(entry, "PopupEntry"), password);
            await Press(() => entry, "Send");
        }

        [Fact]
        public async Task TextIsSentToEveryCustomerAfterConfirmAndPassword()
        {
            var (token, page) = await OpenSendSms(subscribed: true);
            // Random.Next excludes its upper bound, so the suffix always has eight digits, e.g.
            // 5512345678. The customer is added through the backend while the send page is already
            // open.
            var phone = "55" + new Random().Next(10000000, 99999999);
            await Backend.Call(HttpMethod.Post, "/customer", new { phone, name = "Ann", points = 0, isSendWelcomeText = false, notes = "" }, token);

            await Send(page, "Coffee half price today!", "Secret123");

            var done = await WaitFor(() => Popup as MessagePopup);
            await WaitFor(() => Shows(done, "send the next one in 7 days") && Current is SmsTopPage);
            // The pattern allows a plus and any leading digits before the number. Its group
            // captures the line after the header, which must be the typed text.
            Assert.Equal("Coffee half price today!", Backend.WaitForOutbox($"=== SMS to \\+?\\d*{phone}\\n(.*)"));
        }

        /// <summary>
        /// Three spaces count as empty, and 136 letters are one too many while 135 pass. An emoji
        /// is outside the GSM alphabet, while ü, €, braces, brackets and tilde pass. Typographic
        /// quotes are shown as straight ones.
        /// </summary>
        [Theory]
        [InlineData(" ", 3, "FieldCannotBeEmpty", null)]
        [InlineData("a", 136, "TextMessageTooLong", null)]
        [InlineData("Hi 😀", 1, "NonGsmCharacterFound", null)]
        [InlineData("Hi ü € {x} [y] ~", 1, null, null)]
        [InlineData("a", 135, null, null)]
        [InlineData("“Sale” ‘now’", 1, null, "\"Sale\" 'now'")]
        public async Task TextIsCheckedForLengthAndGsmAlphabetBeforeConfirming(string unit, int times, string errorKey, string shownAs)
        {
            var (_, page) = await OpenSendSms(subscribed: false);
            var text = string.Concat(Enumerable.Repeat(unit, times));

            await Type(Get<Editor>(page, "SendSmsEntry"), text);
            await Press(Get<Button>(page, "SendButton"));

            if (errorKey != null)
            {
                await WaitFor(() => Shows(page, Utility.Translate(errorKey)));
                Assert.Null(await Ui(() => Popup));
                return;
            }
            var confirm = await WaitFor(() => Popup as ConfirmationPopup);
            Assert.Contains(shownAs ?? text, await Ui(() => confirm.Message));
            // The counter is the shown text's string length over 135: "Hi ü € {x} [y] ~" gives
            // 16/135 and the quoted sale text gives 12/135.
            Assert.Equal($"{(shownAs ?? text).Length}/135", await Ui(() => Get<Label>(page, "CharacterCountLabel").Text));
        }

        [Theory]
        [InlineData("Sale today", "Wrong1234", false, "Code104")]
        [InlineData("Menu at www.cornercafe.com", "Secret123", false, "Code606")]
        [InlineData("Sale today", "Secret123", true, "Code605")]
        public async Task BackendRefusalIsShownOnThePage(string text, string password, bool sentBefore, string codeKey)
        {
            var (token, page) = await OpenSendSms(subscribed: true);
            if (sentBefore)
                await Backend.Call(HttpMethod.Post, "/sms", new { Message = "First", Password = "Secret123" }, token);

            await Send(page, text, password);

            // The message carries a <SmsBlackoutPeriod> placeholder, filled with the same 7 days
            // that the success popup names.
            var message = Utility.Translate(codeKey).Replace("<SmsBlackoutPeriod>", "7");
            await WaitFor(() => Shows(page, message) || Popup is MessagePopup p && Shows(p, message));
            Assert.Same(page, await Ui(() => Current));
        }

        [Fact]
        public async Task TextWithoutSubscriptionOffersTheSubscriptionPage()
        {
            var (_, page) = await OpenSendSms(subscribed: false);

            await Send(page, "Sale today", "Secret123");

            var offer = await WaitFor(() => Popup as ConfirmationPopup);
            // Without a subscription the refusal comes as a ConfirmationPopup, and its Proceed
            // button opens the subscription page.
            Assert.Equal(Utility.Translate("Code601"), await Ui(() => offer.Message));
            await Press(() => offer, "Proceed");
            await WaitFor(() => Current is SubscriptionPage);
        }
    }
}
