// Stand-in for the Plugin.InAppBilling package: a store account on this machine that has bought nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; set; } = new InAppBillingImplementation();
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
        Task<bool> FinalizePurchaseAsync(string transactionIdentifier);
    }

    /// <summary>
    /// The account's catalogue and purchases start empty and no payment can be made here, so every
    /// answer is "unpaid"; only tests add purchases to the lists.
    /// </summary>
    public class InAppBillingImplementation : IInAppBilling
    {
        public List<InAppBillingProduct> Products { get; } = new List<InAppBillingProduct>();
        public List<InAppBillingPurchase> Purchases { get; } = new List<InAppBillingPurchase>();
        public bool IsConnected { get; private set; }

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true)
        {
            IsConnected = true;
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            IsConnected = false;
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            EnsureConnected();
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(Products.Where(p => productIds.Contains(p.ProductId)).ToList());
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            EnsureConnected();
            // itemType is ignored here and every stored purchase comes back; the real plugin asks
            // the store for purchases of that type.
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(Purchases.ToList());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            EnsureConnected();
            // Once connected, this always fails with PaymentNotAllowed for any product, and no
            // store dialog is shown.
            throw new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed);
        }

        public Task<bool> FinalizePurchaseAsync(string transactionIdentifier)
        {
            EnsureConnected();
            // This only reports whether a purchase with that identifier is in the list; its State
            // is left unchanged and no store is told.
            return Task.FromResult(Purchases.Any(p => p.TransactionIdentifier == transactionIdentifier));
        }

        void EnsureConnected()
        {
            if (!IsConnected)
                throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable);
        }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string TransactionIdentifier { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public enum PurchaseError
    {
        AppStoreUnavailable,
        BillingUnavailable,
        PaymentInvalid,
        PaymentNotAllowed,
        UserCancelled
    }

    public enum PurchaseState
    {
        Purchased,
        Restored,
        PendingDeferred
    }

    /// <summary>
    /// Only Subscription exists here; the real enum also has InAppPurchase.
    /// </summary>
    public enum ItemType
    {
        Subscription
    }
}
