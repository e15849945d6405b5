// Stand-in for the billing service (Unity IAP, UnityEngine.Purchasing): every purchase answers unpaid, unless a test's own call pays the next one.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider { }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        /// <summary>null for ids not added to the builder.</summary>
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class Product
    {
        internal Product(ProductDefinition d) { definition = d; }
        public ProductDefinition definition { get; private set; }
        /// <summary>
        /// Always true here, while the real store reports per product whether it can be bought.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id) { this.id = id; }
        public string id { get; private set; }
    }

    public enum ProductType { Consumable }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
        public Product purchasedProduct { get; private set; }
    }

    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }

    public class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule m) { return new ConfigurationBuilder(); }
        /// <summary>
        /// The product type is ignored and only the id is kept, so a second add with the same id
        /// changes nothing.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!products.Any(p => p.id == id)) products.Add(new ProductDefinition(id));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        static bool payNext;

        /// <summary>Answers OnInitialized at once.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var c = new Controller(listener);
            foreach (var d in builder.products) c.products.all.Add(new Product(d));
            listener.OnInitialized(c, new Extensions());
        }

        /// <summary>Billing stand-in: ONLY a test's own call; makes the next purchase paid (ProcessPurchase).</summary>
        public static void PayNextPurchase() { payNext = true; }

        internal static void Reset() { payNext = false; }

        class Extensions : IExtensionProvider { }

        class Controller : IStoreController
        {
            readonly IStoreListener listener;
            readonly ProductCollection all = new ProductCollection();
            public Controller(IStoreListener l) { listener = l; }
            public ProductCollection products { get { return all; } }

            /// <summary>Answers at once: OnPurchaseFailed(PaymentDeclined), or ProcessPurchase after PayNextPurchase.</summary>
            public void InitiatePurchase(Product product)
            {
                if (product == null) { listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable); return; }
                if (payNext) { payNext = false; listener.ProcessPurchase(new PurchaseEventArgs(product)); }
                else listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }
}
