// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers unpaid. No product is
// owned, nothing can be bought, and every purchase fails with PurchasingUnavailable.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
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

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }

        public ProductDefinition(string id)
        {
            this.id = id;
            storeSpecificId = id;
        }
    }

    /// <summary>
    /// A product as the store lists it. The stand-in's products are never owned.
    /// </summary>
    public class Product
    {
        public ProductDefinition definition { get; }
        public bool availableToPurchase { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            // This is always true here, whereas Unity IAP sets it from what the store reports for
            // the product.
            availableToPurchase = true;
        }
    }

    /// <summary>
    /// The store's listing of a product; there is no store here, so no localized price.
    /// </summary>
    public class ProductMetadata
    {
        public string localizedPriceString { get; }
    }

    public class ProductCollection
    {
        private readonly Dictionary<string, Product> _products = new Dictionary<string, Product>();

        internal ProductCollection(IEnumerable<ProductDefinition> definitions)
        {
            foreach (var definition in definitions)
            {
                _products[definition.id] = new Product(definition);
            }
        }

        public Product WithID(string id)
        {
            Product product;
            return id != null && _products.TryGetValue(id, out product) ? product : null;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        /// <summary>
        /// The product type is dropped, whereas Unity IAP keeps it in the ProductDefinition.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition(id));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Lists the builder's products and reports the store ready. Purchases through it fail.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // OnInitialized is called synchronously, before Initialize returns, whereas Unity IAP
            // reports initialization later, once the store has answered.
            listener.OnInitialized(new UnpaidStoreController(listener, builder.Products), new NoExtensions());
        }

        private sealed class NoExtensions : IExtensionProvider
        {
        }

        private sealed class UnpaidStoreController : IStoreController
        {
            private readonly IStoreListener _listener;

            public ProductCollection products { get; }

            public UnpaidStoreController(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
            {
                _listener = listener;
                products = new ProductCollection(definitions);
            }

            public void InitiatePurchase(Product product)
            {
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
            }
        }
    }
}
