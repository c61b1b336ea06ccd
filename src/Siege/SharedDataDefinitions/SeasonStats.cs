/*
 * The constructor fills Runes and RankCompleteAwardCollected with empty lists, so a new instance
 * can be added to at once, while the number fields start at zero; the setters can still replace
 * either list with another list or null.
 */
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// The player's rune progress and clan contributions in one season.
    /// </summary>
    public class SeasonStats
    {
        public SeasonStats()
        {
            Runes = new List<RuneStat>();
            RankCompleteAwardCollected = new List<RuneRank>();
        }

        public int SeasonId { get; set; }
        public List<RuneStat> Runes { get; set; }
        public int RunePoints { get; set; }
        public int RunePointsSpent { get; set; }
        public int CardsDonated { get; set; }
        public int CardsUpgraded { get; set; }
        public List<RuneRank> RankCompleteAwardCollected { get; set; }
    }
}
