/*
 * An offer on an offer track; IAP is its only declared purchase type.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class CurrentOffer
    {
        public enum OfferPurchaseType
        {
            IAP
        }

        public CurrentOffer()
        {
        }

        public OfferPurchaseType Type { get; set; }
    }
}
