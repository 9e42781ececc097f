// Stand-in for Unity IAP (UnityEngine.Purchasing): no app store is here. Initialize answers at once with the configured
// products; a purchase is declined (unpaid) unless a test sets UnityPurchasing.StandInPaid; restore finds nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
    }

    public interface IStoreExtension { }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return s_instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            m_products.Add(new ProductDefinition { id = id, storeSpecificId = id, type = type });
            return this;
        }
    }

    public class ProductDefinition { public string id, storeSpecificId; public ProductType type; }
    public class ProductMetadata { public string localizedPriceString; public decimal localizedPrice; }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        public Product[] all { get; internal set; }
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; private set; }
    }

    public static class UnityPurchasing
    {
        // Stand-in only: when true, purchases are paid and reach ProcessPurchase. Only tests may set it.
        public static bool StandInPaid;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.m_products.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
            var store = new StandInStore(listener, builder.m_products.Select(d => new Product { definition = d, metadata = PriceFor(d.id), availableToPurchase = true }).ToArray());
            // The listener hears OnInitialized before Initialize returns in this stub, whereas
            // Unity IAP reports initialization later, after the store answers.
            listener.OnInitialized(store, store);
        }

        // The price tier is derived from the number the product id ends with (its amount): about 125 per dollar, at .99
        // ("consumable250" -> $1.99); an id without a number costs $0.99.
        static ProductMetadata PriceFor(string id)
        {
            var match = Regex.Match(id, @"(\d+)$");
            int amount = match.Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
            // Math.Round goes to the nearest whole dollar and Math.Max keeps at least one: an
            // amount of 60 gives 0.48, so 0 is raised to 1, giving $0.99; 1000 gives 8, giving
            // $7.99.
            decimal price = Math.Max(1, (int)Math.Round(amount / 125.0)) - 0.01m;
            return new ProductMetadata { localizedPrice = price, localizedPriceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture) };
        }

        class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener m_listener;
            public StandInStore(IStoreListener listener, Product[] products) { m_listener = listener; this.products = new ProductCollection { all = products }; }
            public ProductCollection products { get; private set; }

            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId);
                if (product == null) Debug.LogWarning("Unable to purchase unknown product with id: " + productId);
                else InitiatePurchase(product);
            }

            public void InitiatePurchase(Product product)
            {
                if (!StandInPaid) { m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
                product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\",\"Payload\":\"" + product.definition.id + "\"}";
                // The Complete or Pending result is ignored in this stub; Unity IAP keeps a
                // Pending purchase open until it is confirmed.
                m_listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            public T GetExtension<T>() where T : IStoreExtension { return this is T ? (T)(object)this : default(T); }
            public void RestoreTransactions(Action<bool> callback) { callback(true); }
        }
    }
}
