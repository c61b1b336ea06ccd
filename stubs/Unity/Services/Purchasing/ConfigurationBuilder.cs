// Stand-in for Unity IAP (UnityEngine.Purchasing): the store offers the products asked for and answers every purchase as failed (unpaid).
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public class ConfigurationBuilder
    {
        readonly List<ProductDefinition> products = new List<ProductDefinition>();

        ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        internal List<ProductDefinition> Products
        {
            get { return products; }
        }

        /// <summary>
        /// The stand-in store sells every product alike, whatever its type.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.storeSpecificId == id);
            products.Add(new ProductDefinition(id));
            return this;
        }
    }
}
