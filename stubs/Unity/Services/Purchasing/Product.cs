// Stand-in for Unity IAP (UnityEngine.Purchasing): the store offers the products asked for and answers every purchase as failed (unpaid), unless a test has called StandInStore.CompleteNextPurchase.
namespace UnityEngine.Purchasing
{
    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        public string transactionID { get; internal set; }

        /// <summary>
        /// The unified receipt: {"Store", "TransactionID", "Payload"}; null until the product is bought.
        /// </summary>
        public string receipt { get; internal set; }
    }
}
