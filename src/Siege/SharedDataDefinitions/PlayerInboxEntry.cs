using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// One inbox message. Which fields are filled depends on EntryType; the award arrays are empty
    /// rather than null when nothing is awarded.
    /// </summary>
    public class PlayerInboxEntry
    {
        public PlayerInboxEntry()
        {
            ChestAwards = new int[0];
            ChestAwardTiers = new int[0];
            CardAwards = new int[0];
            CardAwardQuantities = new int[0];
        }

        public string id { get; set; }
        public InboxEntryType EntryType { get; set; }
        public DateTime Created { get; set; }

        public string ClanID { get; set; }
        public string ClanName { get; set; }
        public string PlayerName { get; set; }
        public string PlayerPublicProfileID { get; set; }

        public string UserHeading { get; set; }
        public string UserText { get; set; }

        public int DayAward { get; set; } // zero-based day of the login streak
        public int GoldAward { get; set; }
        public int GemAward { get; set; }
        public int DustAward { get; set; }
        public int RuneAward { get; set; }
        public int ExperienceAward { get; set; }
        public int[] ChestAwards { get; set; }
        public int[] ChestAwardTiers { get; set; }
        public int[] CardAwards { get; set; }
        public int[] CardAwardQuantities { get; set; }
    }
}
