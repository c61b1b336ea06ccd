/*
 * A settable data class with no logic of its own: the empty constructor sets nothing, so each
 * count starts at zero, each string at null, and each DateTime at DateTime.MinValue until a caller
 * assigns it.
 */
using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Battle, login and donation counters kept for the player's profile and the rating prompt.
    /// </summary>
    public class PlayerStats
    {
        public PlayerStats()
        {
        }

        public int Wins { get; set; }
        public int Losses { get; set; }
        public int WeeklyWins { get; set; }
        public int AlltimeBattles { get; set; }
        public int TotalGames { get; set; }
        public int CurrentWinStreak { get; set; }
        public int BestTier { get; set; }
        public int HighestVictoryPoints { get; set; }
        public string LastClientVersion { get; set; }
        public DateTime LastLogin { get; set; }
        public DateTime FirstLogin { get; set; }
        public DateTime LastRatedGame { get; set; }
        public string LastRatedVersion { get; set; }
        /// <summary>
        /// Unset, this holds DateTime.MinValue, which is earlier than any real time, so a check of
        /// the current time against it finds a new record already due.
        /// </summary>
        public DateTime NextWeeklyStatReset { get; set; }
        public int TotalDonated { get; set; }
        public int WeeklyDonated { get; set; }
        public int TotalRuneContribution { get; set; }
        public int DonationGoldEarnedToday { get; set; }
    }
}
