// Stand-in for Unity IAP (UnityEngine.Purchasing): the catalogue the game builds (ConfigurationBuilder, IDs, ProductType, the store names).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule instance;

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            if (instance == null)
            {
                instance = new StandardPurchasingModule();
            }
            return instance;
        }
    }

    public class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    /// <summary>
    /// A product's id in particular stores: <c>new IDs { { "storeId", AppleAppStore.Name }, ... }</c>.
    /// </summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        // store name -> the product's id in that store
        private readonly Dictionary<string, string> ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                ids[store] = id;
            }
        }

        /// <summary>The id in the given store, or null when none was given for it.</summary>
        internal string SpecificIDForStore(string store)
        {
            string id;
            return ids.TryGetValue(store, out id) ? id : null;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }

        public string storeSpecificId { get; private set; }

        public ProductType type { get; private set; }
    }

    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> productList = new List<ProductDefinition>();

        private ConfigurationBuilder(IPurchasingModule module)
        {
            this.module = module;
        }

        public IPurchasingModule module { get; private set; }

        /// <summary>The products added so far, in the order they were added.</summary>
        public IEnumerable<ProductDefinition> products
        {
            get { return productList; }
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder(first);
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            return AddProduct(id, type, null);
        }

        /// <summary>
        /// Adds a product; its store-specific id is the one storeIDs gives for the store this
        /// device buys from (StoreStandIn.StoreName), else the product id. Adding an id again
        /// replaces the earlier product.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string specific = storeIDs == null ? null : storeIDs.SpecificIDForStore(StoreStandIn.StoreName);
            productList.RemoveAll(p => p.id == id);
            productList.Add(new ProductDefinition(id, specific ?? id, type));
            return this;
        }
    }
}
