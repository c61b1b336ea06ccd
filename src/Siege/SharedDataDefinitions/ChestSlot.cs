using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// One chest slot. Rarity is used as the chest id for rule lookups.
    /// </summary>
    public class ChestSlot
    {
        public int Rarity { get; set; }
        public int Tier { get; set; }
        public bool IsUnlocking { get; set; }
        public DateTime OpenTargetTime { get; set; }

        public ChestSlot()
        {

        }

        /// <summary>
        /// Locked slots report the full open time. Unlocking slots report the time left, never
        /// negative.
        /// </summary>
        public TimeSpan TimeToOpen(MetaRuleset rules, Player player, DateTime currentTime)
        {
            int openTimeInSeconds = rules.GetChestById(Rarity).SecondsToOpen + 1; // The extra +1 accounts for JS rounding the "seconds to open text" up to the nearest second,
                                                                                  // i.e. it takes at least 1 second to open any and all chests. There is no separate 
                                                                                  // special case needed for chests with a nonzero SecondsToOpen, so adding an extra 
                                                                                  // second to these chests will produce a negligible effect
            if (!IsUnlocking)
            {
                return TimeSpan.FromSeconds(openTimeInSeconds);
            }
            else if (Rarity == 10)
            {
                // Chest id 10 always returns SecondsToOpen, which is zero when its
                // SecondsToOpen is 0.
                return TimeSpan.FromSeconds(openTimeInSeconds - 1); // should only be 0, a chest's opentime setting can't be negative.  this is a speedup for typical eg chests
            }
            if (currentTime > OpenTargetTime)
            {
                return TimeSpan.Zero;
            }
            return OpenTargetTime - currentTime;
        }
        
        public bool IsUnlocked(MetaRuleset rules, Player player, DateTime currentTime)
        {
            return TimeToOpen(rules, player, currentTime) == TimeSpan.Zero;
        }

        /// <summary>
        /// Gem cost is rounded half away from zero and is at least 1. With 60 seconds per gem, 90
        /// seconds left costs 2 gems.
        /// </summary>
        public int GemsToOpen(MetaRuleset rules, Player player, DateTime currentTime)
        {
            if (Rarity == 10)
            {
                int seconds = rules.GetChestById(Rarity).SecondsToOpen;
                return Math.Max(1, (int)Math.Round((double)(seconds) / (double)rules.ChestRewardRuleset.ChestOpenSecondsPerGem, 0, MidpointRounding.AwayFromZero));
            }
            else
            {
                // Removes the extra second added in TimeToOpen, so 61 reported seconds are priced
                // as 60.
                double timeInSeconds = Math.Max(0, (TimeToOpen(rules, player, currentTime)).TotalSeconds - 1.0); // Accounts for the added second
                return Math.Max(1, (int)Math.Round(timeInSeconds / rules.ChestRewardRuleset.ChestOpenSecondsPerGem, 0, MidpointRounding.AwayFromZero));
            }
           
        }

        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
