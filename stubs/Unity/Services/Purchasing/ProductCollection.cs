// Stand-in for Unity IAP (UnityEngine.Purchasing): the store offers the products asked for and answers every purchase as failed (unpaid).
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ProductCollection
    {
        readonly Product[] products;
        readonly Dictionary<string, Product> byStoreSpecificId = new Dictionary<string, Product>();

        internal ProductCollection(Product[] products)
        {
            this.products = products;
            foreach (Product p in products)
                byStoreSpecificId[p.definition.storeSpecificId] = p;
        }

        public Product[] all
        {
            get { return products; }
        }

        internal Product Find(string id)
        {
            Product p;
            if (id != null && byStoreSpecificId.TryGetValue(id, out p))
                return p;
            return null;
        }
    }
}
