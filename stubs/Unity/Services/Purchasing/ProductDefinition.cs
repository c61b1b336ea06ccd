// Stand-in for Unity IAP (UnityEngine.Purchasing): the store offers the products asked for and answers every purchase as failed (unpaid).
namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        internal ProductDefinition(string storeSpecificId)
        {
            this.storeSpecificId = storeSpecificId;
        }

        public string storeSpecificId { get; private set; }
    }
}
