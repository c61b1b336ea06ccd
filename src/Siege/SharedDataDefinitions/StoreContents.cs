using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// The shop as the server last rolled it for this player: the daily deals of the current
    /// rotation, discounts (percent, keyed by gold item id or chest name) and the tier bundle on
    /// offer.
    /// </summary>
    public class StoreContents
    {
        public StoreContents()
        {
            ChestDiscounts = new Dictionary<string, int>();
            GoldDiscounts = new Dictionary<string, int>();
            DailyDeals = new List<DailyDeal>();
        }

        public Dictionary<string, int> ChestDiscounts { get; set; }
        public Dictionary<string, int> GoldDiscounts { get; set; }
        public List<DailyDeal> DailyDeals { get; set; }
        public int RotationCount { get; set; }
        public DateTime NextStoreRotation { get; set; }
        public int YellowSun { get; set; } // nonzero: real-money purchases are hidden
        public bool isNewOffer { get; set; }
        public string tierBundleOffer { get; set; } // bundleID of a TierBundleRuleV2, or empty
    }
}
