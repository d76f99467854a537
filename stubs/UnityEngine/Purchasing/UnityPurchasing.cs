// Stand-in for Unity IAP's UnityPurchasing, ConfigurationBuilder and StandardPurchasingModule: a billing stand-in that answers unpaid unless a test's own call makes it answer paid.
// The store prices a product only with what a test's own call gives for its id; a product without one comes back with no price.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        // Test hook: only a test sets this; then a purchase succeeds and ProcessPurchase gets a receipt.
        public static bool TestAnswersPaid { get; set; }

        // Test hook: only a test fills this: the store's metadata (price text, currency) by product id.
        public static readonly Dictionary<string, ProductMetadata> TestPrices = new Dictionary<string, ProductMetadata>();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public IEnumerable<ProductDefinition> products
        {
            get { return definitions; }
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (definitions.All(d => d.id != id))
            {
                definitions.Add(new ProductDefinition(id, id, type));
            }
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.products
                .Select(d => new Product(d, StandardPurchasingModule.TestPrices.TryGetValue(d.id, out var priced) ? priced : new ProductMetadata("", d.id, d.id, "", 0m), true))
                .ToArray();
            if (products.Length == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new ExtensionProvider());
        }

        private class ExtensionProvider : IExtensionProvider
        {
        }

        private class StoreController : IStoreController
        {
            private readonly IStoreListener listener;
            private int transactions;

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId);
                if (product == null)
                {
                    var unknown = new Product(new ProductDefinition(productId, productId, ProductType.Consumable), new ProductMetadata("", "", "", "", 0m), false);
                    listener.OnPurchaseFailed(unknown, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (!StandardPurchasingModule.TestAnswersPaid)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                    return;
                }
                product.transactionID = "test-transaction-" + (++transactions);
                product.receipt = TestReceipt(product);
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            // A receipt in Unity IAP's unified shape, whose payload carries no signature.
            private static string TestReceipt(Product product)
            {
                var payload = JsonUtility.ToJson(new Payload
                {
                    json = "{\"orderId\":\"" + product.transactionID + "\",\"productId\":\"" + product.definition.storeSpecificId + "\"}",
                    signature = string.Empty
                });
                return JsonUtility.ToJson(new Receipt { Store = "TestStore", TransactionID = product.transactionID, Payload = payload });
            }
        }

        private class Receipt
        {
            public string Store;
            public string TransactionID;
            public string Payload;
        }

        private class Payload
        {
            public string json;
            public string signature;
        }
    }
}
