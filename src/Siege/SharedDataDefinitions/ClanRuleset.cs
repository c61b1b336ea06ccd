/*
 * Holds clan configuration: per-rarity card request limits, donation rewards and donation hours,
 * weekly reset days, and a clan chest whose levels come from cumulative shield thresholds.
 * clanChestProgress lists the shields each level adds, and GetClanChestLevel walks its running
 * sum. The display, progress and next-level methods all build on that level.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ClanRuleset
    {
        /// <summary>
        /// Allocates 18 slots for each per-tier limit array; a setter can replace any of them with
        /// an array of another length.
        /// </summary>
        public ClanRuleset()
        {
            commonCardRequestLimitByTier = new int[18];
            uncommonCardRequestLimitByTier = new int[18];
            rareCardRequestLimitByTier = new int[18];
            titanCardRequestLimitByTier = new int[18];
            heroicCardRequestLimitByTier = new int[18];
            donationLimitByTier = new int[18];
        }
        public int creationGoldCost { get; set; }
        public int maxMembers { get; set; }



        public int ClanChestDurationMinutes { get; set; }
        public int[] commonCardRequestLimitByTier { get; set; }
        public int[] uncommonCardRequestLimitByTier { get; set; }
        public int[] rareCardRequestLimitByTier { get; set; }
        public int[] titanCardRequestLimitByTier { get; set; }
        public int[] heroicCardRequestLimitByTier { get; set; }

        public int commonCardDonationExperienceReward { get; set; }
        public int uncommonCardDonationExperienceReward { get; set; }
        public int rareCardDonationExperienceReward { get; set; }
        public int titanCardDonationExperienceReward { get; set; }
        public int heroicCardDonationExperienceReward { get; set; }

        public int commonCardDonationGoldReward { get; set; }
        public int uncommonCardDonationGoldReward { get; set; }
        public int rareCardDonationGoldReward { get; set; }
        public int titanCardDonationGoldReward { get; set; }
        public int heroicCardDonationGoldReward { get; set; }

        public int commonDonationHours { get; set; }
        public int uncommonDonationHours { get; set; }
        public int rareDonationHours { get; set; }
        public int titanDonationHours { get; set; }
        public int heroicDonationHours { get; set; }

        public int[] donationLimitByTier { get; set; }
        public int ClanChangeDonationCooldown { get; set; }

        public int DonationTrackingResetDayOfWeek { get; set; }
        public int ClanChestResetDayOfWeek { get; set; }
        public int HeroicDonationDayOfWeek { get; set; }
        public bool WeeklyHeroicDonations { get; set; }


        public int[] clanChestProgress { get; set; }

        /// <summary>
        /// Returns the index of the last threshold reached, or -1 if even the first is not met.
        /// With clanChestProgress [0, 10, 20] and 15 shields, the running sums are 0, 10 and 30, so
        /// the level is 1.
        /// </summary>
        public int GetClanChestLevel(int totalShields)
        {
            int level = -1;
            int requiredShields = 0;
            for (int i = 0; i < clanChestProgress.Length; i++)
            {
                requiredShields += clanChestProgress[i];
                if (totalShields >= requiredShields)
                {
                    level += 1;
                    continue;
                }
                else
                {
                    break;
                }
            }

            return level;
        }

        /// <summary>
        /// One-based level for display, so 15 shields in the example above shows level 2.
        /// </summary>
        public int GetClanChestDisplayLevel(int totalShields)
        {
            return GetClanChestLevel(totalShields) + 1;
        }

        /// <summary>
        /// Sum of all thresholds, which is the shield total needed to reach the last level.
        /// </summary>
        public int GetMaxShields()
        {
            int requiredShields = 0;
            for (int i = 0; i < clanChestProgress.Length; i++)
            {
                requiredShields += clanChestProgress[i];
            }

            return requiredShields;
        }

        /// <summary>
        /// Shields earned past the current level's cumulative threshold, so the example gives 15 -
        /// 10 = 5.
        /// </summary>
        public int GetCurrentLevelShieldProgress(int totalShields)
        {
            int clanLevel = GetClanChestLevel(totalShields);
            if (clanLevel >= clanChestProgress.Length)
            {
                return -1;
            }

            int requiredShields = 0;
            for (int i = 0; i < clanLevel + 1; i++)
            {
                requiredShields += clanChestProgress[i];
            }

            return totalShields - requiredShields;
        }

        /// <summary>
        /// Shields the next level adds, or -1 once the last level is reached. With 15 shields in
        /// the example this returns clanChestProgress[2], which is 20.
        /// </summary>
        public int GetCurrentLevelShieldMax(int totalShields)
        {
            int clanLevel = GetClanChestLevel(totalShields);
            if (clanLevel >= clanChestProgress.Length - 1)
            {
                return -1;
            }

            return clanChestProgress[clanLevel + 1];
        }

    }
}
