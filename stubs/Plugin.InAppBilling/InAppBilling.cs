// Stand-in for Plugin.InAppBilling (app store billing). There is no store here: it offers each product asked
// for, plainly (its id as name, no price), and no purchase completes. Only a test may stock it, through InAppBillingStore.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseError { BillingUnavailable, UserCancelled, AppStoreUnavailable, PaymentNotAllowed, PaymentInvalid, RestoreFailed }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base("Unable to process purchase.") => PurchaseError = error;
        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingProductAndroidExtras
    {
        public string LocalizedIntroductoryPrice { get; set; }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string LocalizedPrice { get; set; }
        public string CurrencyCode { get; set; }
        public InAppBillingProductAndroidExtras AndroidExtras { get; set; } = new InAppBillingProductAndroidExtras();
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null);
        Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier);
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new InAppBillingImplementation();
    }

    // Test seam: what the store offers and the token of a purchase that completes. The app never sets these.
    public static class InAppBillingStore
    {
        public static List<InAppBillingProduct> Products { get; } = new List<InAppBillingProduct>();
        // Empty: each product asked for is offered plainly. Null: a purchase does not complete (the store answers as when the buyer does not pay).
        public static string PurchaseToken { get; set; }
    }

    class InAppBillingImplementation : IInAppBilling
    {
        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
            Task.FromResult<IEnumerable<InAppBillingProduct>>(InAppBillingStore.Products.Count == 0
                ? productIds.Select(id => new InAppBillingProduct { ProductId = id, Name = id }).ToList()
                : InAppBillingStore.Products.Where(p => productIds.Contains(p.ProductId)).ToList());

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null)
        {
            if (InAppBillingStore.PurchaseToken == null)
                throw new InAppBillingPurchaseException(PurchaseError.UserCancelled);
            return Task.FromResult(new InAppBillingPurchase { ProductId = productId, PurchaseToken = InAppBillingStore.PurchaseToken });
        }

        public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier) =>
            Task.FromResult(transactionIdentifier.Select(id => (id, true)));
    }
}
