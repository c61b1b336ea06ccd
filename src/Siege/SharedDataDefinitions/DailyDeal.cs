/*
 * Plain settable data for one daily deal slot. The class has no logic other than ToString.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// One slot of the daily deals, rolled from a DailyDealRule.
    /// </summary>
    public class DailyDeal
    {
        public DailyDeal()
        {
        }

        public DailyDealType DealType { get; set; }
        public int CardId { get; set; }
        public int ChestId { get; set; }
        public int ChestPrestigeTier { get; set; }
        public int Quantity { get; set; }
        public PurchaseType PurchaseType { get; set; }
        public int Price { get; set; }
        public bool Purchased { get; set; }
        public bool Locked { get; set; }
        public int DisplayUnlockLevel { get; set; }

        /// <summary>
        /// Returns every public property as a single JSON object, which is useful when printing a
        /// deal.
        /// </summary>
        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
