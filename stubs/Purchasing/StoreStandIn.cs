// Stand-in for Unity IAP (UnityEngine.Purchasing): the stand-in's own switch and records (not Unity's API): prices, whether purchases are paid (only PayForTest turns it on) and every purchase attempt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public static class StoreStandIn
    {
        /// <summary>The currency every product is priced in.</summary>
        public const string Currency = "USD";

        /// <summary>The price of a product whose id the table below does not know.</summary>
        public const decimal DefaultPrice = 0.99m;

        // Base prices by product id. "<id>_priceNN" costs NN percent less; "<id>_goldNN" (more
        // gold for the money) costs the same.
        private static readonly Dictionary<string, decimal> basePrices = new Dictionary<string, decimal>
        {
            { "gold1600", 49.99m },
            { "gold760", 19.99m },
            { "gold240", 9.99m },
            { "gold120", 4.99m },
            { "gold50", 1.99m },
            { "addelete", 0.99m },
            { "ultimatum", 59.99m },
            { "reliable_option", 24.99m },
            { "sensible_approach", 12.99m },
            { "standard_set", 6.99m },
            { "newbie_set", 3.99m },
        };

        /// <summary>Every purchase attempt and every restored purchase, in order.</summary>
        public static readonly List<PurchaseRecord> Purchases = new List<PurchaseRecord>();

        /// <summary>
        /// Whether purchases are paid. Off from the start: every purchase then fails with
        /// PaymentDeclined. Only a test's own call of PayForTest turns it on.
        /// </summary>
        public static bool Paying { get; private set; }

        /// <summary>
        /// For tests only: with true, InitiatePurchase delivers ProcessPurchase with a fresh
        /// transaction id and a receipt; with false, purchases are declined again.
        /// </summary>
        public static void PayForTest(bool pay)
        {
            Paying = pay;
        }

        /// <summary>Declines purchases again and forgets the recorded ones.</summary>
        public static void Reset()
        {
            Paying = false;
            Purchases.Clear();
        }

        /// <summary>
        /// The store this device buys from: the App Store on iPhone and Mac players, Google Play
        /// elsewhere.
        /// </summary>
        public static string StoreName
        {
            get
            {
                RuntimePlatform platform = Application.platform;
                if (platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.OSXPlayer)
                {
                    return AppleAppStore.Name;
                }
                return GooglePlay.Name;
            }
        }

        /// <summary>The price of a product, in Currency.</summary>
        public static decimal Price(string productId)
        {
            decimal price;
            if (productId == null)
            {
                return DefaultPrice;
            }
            if (basePrices.TryGetValue(productId, out price))
            {
                return price;
            }
            int cut = productId.LastIndexOf('_');
            if (cut > 0 && basePrices.TryGetValue(productId.Substring(0, cut), out price))
            {
                string variant = productId.Substring(cut + 1);
                int percent;
                if (variant.StartsWith("price", StringComparison.Ordinal)
                    && int.TryParse(variant.Substring(5), NumberStyles.None, CultureInfo.InvariantCulture, out percent)
                    && percent < 100)
                {
                    return Math.Round(price * (100 - percent) / 100m, 2, MidpointRounding.AwayFromZero);
                }
                return price;
            }
            return DefaultPrice;
        }

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>The receipt a paid transaction carries: JSON with Store, TransactionID and Payload.</summary>
        internal static string Receipt(Product product, string transactionId)
        {
            string payload = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                { "orderId", transactionId },
                { "productId", product.definition.storeSpecificId },
                { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                { "purchaseState", 0 },
                { "price", product.metadata.localizedPrice.ToString(CultureInfo.InvariantCulture) },
                { "currency", product.metadata.isoCurrencyCode }
            }, JsonOptions);
            return JsonSerializer.Serialize(new Dictionary<string, object>
            {
                { "Store", StoreName },
                { "TransactionID", transactionId },
                { "Payload", payload }
            }, JsonOptions);
        }

        public sealed class PurchaseRecord
        {
            internal PurchaseRecord(string productId, ProductType type, bool paid, string transactionId, string receipt, decimal price, PurchaseFailureReason? failure, PurchaseProcessingResult? result, bool restored)
            {
                ProductId = productId;
                Type = type;
                Paid = paid;
                TransactionId = transactionId;
                Receipt = receipt;
                Price = price;
                Failure = failure;
                Result = result;
                Restored = restored;
            }

            /// <summary>The product's id; null when InitiatePurchase got no product.</summary>
            public string ProductId { get; }
            public ProductType Type { get; }
            /// <summary>True when the purchase went to ProcessPurchase.</summary>
            public bool Paid { get; }
            public string TransactionId { get; }
            public string Receipt { get; }
            public decimal Price { get; }
            /// <summary>Why OnPurchaseFailed was called; null for a paid purchase.</summary>
            public PurchaseFailureReason? Failure { get; }
            /// <summary>What ProcessPurchase answered; null for a failed purchase.</summary>
            public PurchaseProcessingResult? Result { get; }
            /// <summary>True when RestoreTransactions delivered it again.</summary>
            public bool Restored { get; }
        }
    }
}
