using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class PlayerStoreHistory
    {
        public PlayerStoreHistory()
        {
            LastRotationPurchasedDeal = new Dictionary<int, int>();
        }

        public Dictionary<int, int> LastRotationPurchasedDeal { get; set; } // DailyDealID -> store rotation it was last bought in
    }
}
