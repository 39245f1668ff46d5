/*
 * Tests the subscription page against a fake in-app billing store and the test backend. It covers
 * what an unsubscribed owner is offered, the errors when the plan is missing or the purchase is
 * unpaid, and the subscribed view with its cancel link. It also covers a purchase token that is
 * kept across a restart until the backend finds it paid. Stock fills the static store and Dispose
 * empties it after each test. OpenAsOwner signs in a new shop through SmsTests before opening the
 * page from the menu.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Models;
using CalvaLio.Pages.DashboardPages;
using CalvaLio.Pages.WelcomePages;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xunit;
using static CalvaLio.Tests.Droid;

namespace CalvaLio.Tests
{
    public class SubscriptionTests : IDisposable
    {
        /// <summary>
        /// xUnit disposes the class instance after every test, so the shared static store never
        /// carries products or a purchase token into the next one.
        /// </summary>
        public void Dispose()
        {
            InAppBillingStore.Products.Clear();
            InAppBillingStore.PurchaseToken = null;
        }

        /// <summary>
        /// The default product ID is the one the page asks for. An introductory price goes in the
        /// Android extras and stays null unless given.
        /// </summary>
        static void Stock(string introductoryPrice = null, string productId = "completeplan_01") => InAppBillingStore.Products.Add(new InAppBillingProduct
        {
            ProductId = productId, Name = "Complete plan", LocalizedPrice = "€9.99", CurrencyCode = "EUR",
            AndroidExtras = { LocalizedIntroductoryPrice = introductoryPrice },
        });

        static bool Visible(Page page, string name) => IsShown(Get<VisualElement>(page, name));

        static async Task<bool> IsActive(string token) => (bool)(await Backend.Call(HttpMethod.Get, "/subscription", null, token))["isActive"];

        static async Task<(string token, SubscriptionPage page)> OpenAsOwner(bool subscribed = false)
        {
            var token = await SmsTests.SignedInShop(subscribed);
            return (token, await Open<SubscriptionPage>(MenuItemType.Subscription));
        }

        [Theory]
        [InlineData(null, "€9.99 / month")]
        [InlineData("€4.99", "€4.99 / month")]
        public async Task UnsubscribedOwnerSeesStorePlanAndTerms(string introductoryPrice, string price)
        {
            Stock(introductoryPrice);
            var (_, page) = await OpenAsOwner();

            await WaitFor(() => Visible(page, "UpgradeButton"));
            Assert.Equal("Complete plan:", await Ui(() => Get<Label>(page, "SubscriptionNameLabel").Text));
            // When present, the introductory price replaces the regular €9.99 in the label, e.g.
            // "€4.99 / month".
            Assert.Equal(price, await Ui(() => Get<Label>(page, "PriceLabel").Text));
            // Both the strike-through label and the promotional-period label show only with an
            // introductory price; without one, at least one of them is hidden.
            Assert.Equal(introductoryPrice != null, await Ui(() => Visible(page, "StrikeThroughPriceLabel") && Visible(page, "PromotionalPeriodLabel")));

            await Press(() => page, "ViewTermsOfServiceAndPrivacyPolicy");
            await WaitFor(() => Current is TermsPage);
        }

        [Fact]
        public async Task StoreWithoutThePlanShowsAnError()
        {
            Stock(productId: "otherplan_01");
            var (_, page) = await OpenAsOwner();

            // Only otherplan_01 is stocked, so the lookup for completeplan_01 fails and the
            // upgrade button stays hidden.
            await WaitFor(() => Shows(page, "Could not get information of product ID 'completeplan_01'"));
            Assert.False(await Ui(() => Visible(page, "UpgradeButton")));
        }

        [Fact]
        public async Task SubscribedOwnerSeesNextBillingDateAndCancelOpensStorePage()
        {
            Stock();
            var (_, page) = await OpenAsOwner(subscribed: true);

            await WaitFor(() => Visible(page, "AlreadySubscribedLayout"));
            // The expected date is one month after the current UTC time, shown as a local short
            // date.
            Assert.Equal("Next billing date: " + DateTime.UtcNow.AddMonths(1).ToLocalTime().ToShortDateString(), await Ui(() => Get<Label>(page, "NextBillingDateLabel").Text));

            var output = new StringWriter();
            var console = Console.Out;
            // Console output is captured because the opened store link is looked for there; the
            // finally block restores the original writer for later tests.
            Console.SetOut(output);
            try
            {
                await Press(() => page, "CancelSubscription");
                await Press(() => Popup as ConfirmationPopup, "Proceed");
                await WaitFor(() => output.ToString().Contains("Browser.OpenAsync: https://play.google.com/store/account/subscriptions?package=com.calvalio.app&sku=completeplan_01"));
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public async Task SubscribeWhenTheStoreIsNotPaidShowsErrorAndStaysInactive()
        {
            var (token, page) = await OpenAsOwner();

            await Press(() => page, "SubscribeNow");

            await WaitFor(() => Shows(page, "Unable to process purchase.") && Get<Button>(page, "UpgradeButton").IsEnabled);
            Assert.False(await IsActive(token));
            Assert.False(await Ui(() => Application.Current.Properties.ContainsKey("PurchaseToken")));
        }

        [Fact]
        public async Task UnverifiedPurchaseTokenIsKeptAndResentAfterRestart()
        {
            Stock();
            var purchase = "token-" + Guid.NewGuid().ToString("N");
            // The store hands out this token, but the backend has not been told it is paid.
            // Verification therefore fails with Code502, while the token is saved in the app
            // properties.
            InAppBillingStore.PurchaseToken = purchase;
            var (token, page) = await OpenAsOwner();

            await Press(() => page, "SubscribeNow");
            await WaitFor(() => Shows(page, Utility.Translate("Code502")));
            Assert.Equal(purchase, await Ui(() => Application.Current.Properties["PurchaseToken"]));
            Assert.False(await IsActive(token));

            // The store sells nothing more; the backend now finds the kept token paid.
            InAppBillingStore.PurchaseToken = null;
            await SmsTests.MarkPaid(purchase);
            // Relaunching with DataDir keeps the saved properties, so the token survives the
            // restart. With the store now empty, SubscribeNow can only succeed through the kept
            // token.
            await Launch(DataDir);
            await WaitFor(() => Application.Current.MainPage is MainPage);
            page = await Open<SubscriptionPage>(MenuItemType.Subscription);
            await Press(() => page, "SubscribeNow");

            await WaitFor(() => Visible(page, "AlreadySubscribedLayout"));
            // Once the kept token has been verified, the stored value is cleared.
            Assert.Null(await Ui(() => Application.Current.Properties["PurchaseToken"]));
            Assert.True(await IsActive(token));
        }
    }
}
