// Stand-in for Unity IAP (UnityEngine.Purchasing): the store offers the products asked for and answers every purchase as failed (unpaid).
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

        public string transactionID { get; }

        /// <summary>
        /// The unified receipt: {"Store", "TransactionID", "Payload"}; null, as nothing is bought.
        /// </summary>
        public string receipt { get; }
    }
}
