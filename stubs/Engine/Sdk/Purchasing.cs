// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in with no store behind it. It initialises with
// the asked products (no localized price or currency unless a test puts them in StandInBilling.Prices) and answers
// every purchase unpaid, unless a test calls StandInBilling.PayNextPurchase(), which makes exactly the next purchase succeed.
// The receipt of a paid purchase carries the stand-in's own mark (an HMAC of "product|transaction" with a key the server
// stand-in holds too), so the server stand-in credits no receipt the billing stand-in did not issue.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { PaymentDeclined }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public class ProductDefinition { public string id; }
    public class ProductMetadata { public string localizedPriceString = ""; public string isoCurrencyCode = ""; }

    public class Product
    {
        public ProductDefinition definition = new ProductDefinition();
        public ProductMetadata metadata = new ProductMetadata();
        public bool availableToPurchase = true;
        public string receipt;
        public string transactionID;
    }

    public class ProductCollection
    {
        public Product[] all = new Product[0];
        public Product WithID(string id) => Array.Find(all, p => p.definition.id == id);
    }

    public class PurchaseEventArgs { public Product purchasedProduct; }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> products = new List<Product>();
        public static ConfigurationBuilder Instance() => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new Product { definition = { id = id }, metadata = { localizedPriceString = StandInBilling.Prices.TryGetValue(id, out string price) ? price : "" } });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInBilling { listener = listener, products = new ProductCollection { all = builder.products.ToArray() } };
            EngineLoop.Post(() => listener.OnInitialized(store));
        }
    }

    public class StandInBilling : IStoreController
    {
        static bool payNext;
        // Test-only: the localized price the store gives for a product id.
        public static readonly Dictionary<string, string> Prices = new Dictionary<string, string>();
        internal IStoreListener listener;
        public ProductCollection products { get; internal set; }

        // Test-only: the next purchase is paid (once).
        public static void PayNextPurchase() { payNext = true; }

        public void InitiatePurchase(Product product)
        {
            bool paid = payNext;
            payNext = false;
            EngineLoop.Post(() =>
            {
                if (!paid)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = "standin-" + Guid.NewGuid().ToString("N");
                product.receipt = "receipt-" + Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes("program-standin-billing"),
                    Encoding.UTF8.GetBytes(product.definition.id + "|" + product.transactionID)));
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            });
        }
    }
}
