// Stand-in for Unity IAP (UnityEngine.Purchasing): UnityPurchasing, the store controller, products, the listener and the Apple extension; purchases answer unpaid unless a test calls StoreStandIn.PayForTest(true).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product i, PurchaseFailureReason p);

        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class ProductMetadata
    {
        public ProductMetadata(decimal localizedPrice, string isoCurrencyCode)
        {
            this.localizedPrice = localizedPrice;
            this.isoCurrencyCode = isoCurrencyCode;
        }

        public decimal localizedPrice { get; private set; }

        public string isoCurrencyCode { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            // Every product starts purchasable here, whereas Unity sets availableToPurchase from
            // what the store reports for that product.
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        public bool availableToPurchase { get; internal set; }

        /// <summary>The id of the last paid transaction, null before any.</summary>
        public string transactionID { get; internal set; }

        /// <summary>The receipt of the last paid transaction (JSON: Store, TransactionID, Payload), null before any.</summary>
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> products;

        internal ProductCollection(List<Product> products)
        {
            this.products = products;
        }

        /// <summary>The product with this id (or, failing that, this store-specific id); null if none.</summary>
        public Product WithID(string id)
        {
            return products.FirstOrDefault(p => p.definition.id == id)
                ?? products.FirstOrDefault(p => p.definition.storeSpecificId == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Sets up the store with the products the builder holds and answers the listener at once:
        /// OnInitialized, or OnInitializeFailed(NoProductsAvailable) when the builder holds none.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = builder.products
                .Select(d => new Product(d, new ProductMetadata(StoreStandIn.Price(d.id), StoreStandIn.Currency)))
                .ToList();
            if (products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var controller = new StoreController(listener, products);
            listener.OnInitialized(controller, controller);
        }
    }

    /// <summary>
    /// The controller, the extension provider and the Apple extension in one, over the products
    /// of one Initialize.
    /// </summary>
    internal sealed class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener listener;
        private readonly List<Product> productList;

        public StoreController(IStoreListener listener, List<Product> productList)
        {
            this.listener = listener;
            this.productList = productList;
            products = new ProductCollection(productList);
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            if (product == null || !productList.Contains(product) || !product.availableToPurchase)
            {
                Record(product, false, null, PurchaseFailureReason.ProductUnavailable, null);
                listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!StoreStandIn.Paying)
            {
                Record(product, false, null, PurchaseFailureReason.PaymentDeclined, null);
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            // ProcessPurchase runs before InitiatePurchase returns, with no payment dialog,
            // whereas Unity calls it later, once the store reports the payment.
            Deliver(product, Guid.NewGuid().ToString("N"), false);
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            if (this is T extension)
            {
                return extension;
            }
            throw new ArgumentException("No extension of type " + typeof(T).Name);
        }

        /// <summary>
        /// Delivers again, through ProcessPurchase, each non-consumable and subscription paid for
        /// since the start (StoreStandIn.Purchases), then calls back with true.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            var owned = StoreStandIn.Purchases
                .Where(p => p.Paid && p.Type != ProductType.Consumable)
                .GroupBy(p => p.ProductId)
                .Select(g => g.Last())
                .ToList();
            foreach (StoreStandIn.PurchaseRecord paid in owned)
            {
                Product product = products.WithID(paid.ProductId);
                if (product != null)
                {
                    Deliver(product, paid.TransactionId, true);
                }
            }
            if (callback != null)
            {
                callback(true);
            }
        }

        private void Deliver(Product product, string transactionId, bool restored)
        {
            product.transactionID = transactionId;
            product.receipt = StoreStandIn.Receipt(product, transactionId);
            // A Pending answer is only recorded here, whereas Unity keeps such a transaction open
            // and delivers it again at the next initialization until ConfirmPendingPurchase is
            // called.
            PurchaseProcessingResult result = listener.ProcessPurchase(new PurchaseEventArgs(product));
            Record(product, true, transactionId, null, result, restored);
        }

        private static void Record(Product product, bool paid, string transactionId, PurchaseFailureReason? failure, PurchaseProcessingResult? result, bool restored = false)
        {
            StoreStandIn.Purchases.Add(new StoreStandIn.PurchaseRecord(
                product == null ? null : product.definition.id,
                product == null ? ProductType.Consumable : product.definition.type,
                paid,
                transactionId,
                paid ? product.receipt : null,
                product == null ? 0m : product.metadata.localizedPrice,
                failure,
                result,
                restored));
        }
    }
}
