// Stand-in for the Unity in-app purchasing store. It answers unpaid: every purchase ends in
// OnPurchaseFailed(UserCancelled) and restore finds nothing. StandardPurchasingModule.TestPaid turns
// purchases into paid ones with a test receipt: only code in tests/ may set this.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, UserCancelled, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }

        public string id { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(decimal price, string currency)
        {
            localizedPrice = price;
            isoCurrencyCode = currency;
            // The text always starts with a dollar sign, whatever the currency code; e.g. 2.5
            // gives "$2.50". In Unity the store supplies this text.
            localizedPriceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture);
        }

        public decimal localizedPrice { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public string localizedPriceString { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> products;

        internal ProductCollection(List<Product> products) { this.products = products; }

        public Product WithID(string id) { return products.Find(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }

        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public class StandardPurchasingModule
    {
        // Test switch: only code in tests/ may set this. It is never reset by the engine.
        public static bool TestPaid;
        // Ids of the products whose pending purchase was confirmed, in order.
        public static readonly List<string> Confirmed = new List<string>();

        static StandardPurchasingModule()
        {
            EngineLoop.Resetting += () => Confirmed.Clear();
        }

        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        /// <summary>
        /// The module argument is ignored, and every call gives a new, empty builder.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            definitions.RemoveAll(d => d.id == id);
            definitions.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.definitions.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            Store store = new Store(listener, builder.definitions);
            // Both callbacks run before Initialize returns, whereas Unity reports the result
            // later.
            listener.OnInitialized(store, store);
        }
    }

    internal class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener listener;
        private readonly List<Product> pending = new List<Product>();
        private int transactions;

        public Store(IStoreListener listener, List<ProductDefinition> definitions)
        {
            this.listener = listener;
            // Catalogue: the n-th product added costs 0.99 + n dollars.
            List<Product> list = new List<Product>();
            for (int i = 0; i < definitions.Count; i++)
                list.Add(new Product(definitions[i], new ProductMetadata(0.99m + i, "USD")));
            products = new ProductCollection(list);
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            if (product == null || products.WithID(product.definition.id) != product)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!StandardPurchasingModule.TestPaid)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
                return;
            }
            string id = product.definition.id;
            product.transactionID = "test-" + id + "-" + (++transactions);
            product.receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"" + product.transactionID +
                "\",\"Payload\":\"test-purchase:" + id + "\"}";
            // Pending from the moment it is delivered, so the listener may confirm it inside ProcessPurchase.
            pending.Add(product);
            // ProcessPurchase runs inside InitiatePurchase, before it returns; in Unity the store
            // delivers it later.
            if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                pending.Remove(product);
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (pending.Remove(product))
                StandardPurchasingModule.Confirmed.Add(product.definition.id);
        }

        public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

        /// <summary>
        /// The callback runs at once with false, and no ProcessPurchase call follows.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback) { callback(false); }

        /// <summary>
        /// The callback is dropped, so no deferred purchase is ever reported.
        /// </summary>
        public void RegisterPurchaseDeferredListener(Action<Product> callback) { }
    }
}
