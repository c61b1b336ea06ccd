/*
 * Holds chest reward configuration. ChestRewardRuleset keeps the list of per-chest
 * ChestContentsRarityRule entries and some global constants, and it looks a chest up by id to
 * format its card, coin and gem ranges for a tier. Each ChestContentsRarityRule turns
 * base-plus-per-tier values into gold, gem, dust and card counts, capping the tier at 8 unless an
 * Uncapped variant is used. It also estimates the minimum and maximum cards of each rarity from
 * its own RarityConstant, the ruleset's UniversalRarityConstant and how many cards of each rarity
 * a MetaRuleset reports as available. ChestRewardOptionRule splits a card total across rarities
 * with ChestCardScalingContentsRule entries, and the base entry gets whatever the percentage
 * entries leave.
 */
using System;
using System.Collections.Generic;


namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ChestRewardRuleset
    {
        public ChestRewardRuleset()
        {
        }

        public List<int> ChestRotation { get; set; }
        public List<ChestContentsRarityRule> ChestRewardsV2 { get; set; }
        public int FreeChestMinutes { get; set; }
        public int ChestOpenSecondsPerGem { get; set; }
        public int ChampionChestMinutes { get; set; }
        public List<int> ChampionUpgradePointsRequired { get; set; }

        public float NewCardConsiderationChance { get; set; }
        public float AdditionalUniqueChance { get; set; }
        public float BalanceConstant { get; set; }
        public List<float> UniversalRarityConstant { get; set; }

        /// <summary>
        /// True only for chest ids 32 and 33; no other data is consulted.
        /// </summary>
        public static bool IsHeroicChest(int chestId)
        {
            return chestId == 32 || chestId == 33;
        }

        /// <summary>
        /// Linear search that returns the first entry whose ChestId matches, or null when none
        /// does. The Potential*String methods below use the result directly, so they expect the id
        /// to be present.
        /// </summary>
        public ChestContentsRarityRule GetChestById(int id)
        {
            for (int i = 0; i < ChestRewardsV2.Count; i++)
            {
                if (id == ChestRewardsV2[i].ChestId)
                    return ChestRewardsV2[i];
            }

            return null;
        }
        /// <summary>
        /// Shows the capped card total for the tier, fixed card awards included, as a single number
        /// rather than a range.
        /// </summary>
        public string PotentialCardStringForChest(int chestId, int tier)
        {
            ChestContentsRarityRule rules = GetChestById(chestId);
            int maxCardCountForTier = rules.CardCountForTier(tier);

            return maxCardCountForTier.ToString();

        }

        /// <summary>
        /// Formats the capped gold range. For example, GoldMinBase 100, GoldMinPerTier 20,
        /// GoldMaxBase 150 and GoldMaxPerTier 30 at tier 3 give "160-240".
        /// </summary>
        public string PotentialCoinStringForChest(int chestId, int tier)
        {
            ChestContentsRarityRule rules = GetChestById(chestId);

            int minGoldForTier = rules.GoldMinForTier(tier);
            int maxGoldForTier = rules.GoldMaxForTier(tier);

            return String.Format("{0}-{1}", minGoldForTier, maxGoldForTier);
        }

        public string PotentialGemStringForChest(int chestId, int tier)
        {
            ChestContentsRarityRule rules = GetChestById(chestId);

            int minGem = 0;
            int maxGem = rules.GemsForTier(tier);
            // An empty string means the chest gives no gems at this tier. Otherwise the lower
            // bound is always 0, so GemsBase 5 and GemsPerTier 2 at tier 3 give "0-11".
            if (maxGem == 0)
            {
                return string.Empty;
            }
            else
            {
                return String.Format("{0}-{1}", minGem, maxGem);
            }
        }
    }

    /// <summary>
    /// One reward option whose BaseContents absorbs whatever cards the AdditionalContents
    /// percentages leave over.
    /// </summary>
    public class ChestRewardOptionRule
    {

        public ChestRewardOptionRule()
        {

        }

        public int RewardChance { get; set; }
        public ChestCardScalingContentsRule BaseContents { get; set; }
        public List<ChestCardScalingContentsRule> AdditionalContents { get; set; }

        //Returns the number of cards from the specified rarity, includes all other rarity contents to ensure percentages
        public int GetCardCount(Rarity rarity, int totalCards)
        {
            int cardsGiven = 0;

            //First combine all additional contents to get total cards
            foreach (ChestCardScalingContentsRule rule in AdditionalContents)
            {
                // Percentage entries are counted with cardsGiven 0 because only the base entry
                // reads that argument; this total is what the base must leave room for.
                cardsGiven += rule.GetCardCount(totalCards, 0, false);
            }

            // Worked case: totalCards 10 with additional Rare at 0.25 and Uncommon at 0.2 gives 3
            // and 2, so cardsGiven is 5 and a Common base receives 5. Asking for Rare returns 3,
            // and entries that share a rarity are summed.
            int cardCount = 0;
            //Calculate cards based on percentages combined with base (so that base gets the remnants)
            if (BaseContents.CardRarity == rarity)
                cardCount += BaseContents.GetCardCount(totalCards, cardsGiven, true);

            for (int i = 0; i < AdditionalContents.Count; i++)
            {
                if (AdditionalContents[i].CardRarity == rarity)
                    cardCount += AdditionalContents[i].GetCardCount(totalCards, cardsGiven, false);
            }

            return cardCount;
        }
    }

    public class ChestCardScalingContentsRule
    {
        public ChestCardScalingContentsRule()
        {
        }

        public Rarity CardRarity { get; set; }
        public float PercentOfTotalCards { get; set; }

        /// <summary>
        /// A base entry returns the remainder, floored at 0 when the percentages already exceed the
        /// total; any other entry rounds its share up.
        /// </summary>
        public int GetCardCount(int totalCards, int cardsGiven, bool isBase)
        {
            if (isBase)
            {
                return Math.Max(0, totalCards - cardsGiven);
            }
            else
            {
                //Scales percentages up to deal with floating inaccuracies converting to ints
                float percentageCards = PercentOfTotalCards * totalCards;
                // Subtracting 0.001 stops a float product that lands just above a whole number
                // from gaining an extra card. So 0.2 * 10 coming out as 2.0000002 still yields 2,
                // while 0.25 * 10 = 2.5 yields 3.
                return (int)Math.Ceiling(percentageCards - .001f);
            }
        }
    }

    /// <summary>
    /// One card award entry; CardQuantity is the amount that CardCountForTier and the rarity
    /// estimates add for fixed awards.
    /// </summary>
    public class BonusCardAward
    {
        public BonusCardAward()
        {
        }
        public int CardId { get; set; }
        public int IntChance { get; set; }
        public int CardQuantity { get; set; }


    }

    /// <summary>
    /// Per-chest contents, where most amounts follow Base + PerTier * tier.
    /// </summary>
    public class ChestContentsRarityRule
    {


        public ChestContentsRarityRule()
        {
        }
        public string ChestName { get; set; }
        public int ChestId { get; set; }
        public int ChestPrefabIndex { get; set; }
        public int BaseStoreCost { get; set; }
        public int SecondsToOpen { get; set; }
        public int GoldMinBase { get; set; }
        public int GoldMinPerTier { get; set; }
        public int GoldMaxBase { get; set; }
        public int GoldMaxPerTier { get; set; }
        public int GemsBase { get; set; }
        public int GemsPerTier { get; set; }
        public float GemsChance { get; set; }
        public int DustBase { get; set; }
        public int DustPerTier { get; set; }
        public float DustChance { get; set; }
        public int CardCountBase { get; set; }
        public int CardCountPerTier { get; set; }
        public int MinUniqueCardCount { get; set; }
        public int Drafts { get; set; }

        public string OpenImageOverrideUrl { get; set; }
        public string CloseImageOverrideUrl { get; set; }

        /// <summary>
        /// Indexed by RarityPriority values 0 through 4 in the rarity estimate methods, so it needs
        /// five entries.
        /// </summary>
        public float[] RarityConstant { get; set; }

        public List<BonusCardAward> FixedCardAwards { get; set; }
        public List<BonusCardAward> BonusCardAwards { get; set; }

        /// <summary>
        /// Tiers above 8 count as 8, so GoldMinBase 100 and GoldMinPerTier 20 give 260 at tier 10,
        /// where GoldMinForTierUncapped gives 300. Negative tiers are not clamped.
        /// </summary>
        public int GoldMinForTier(int tier)
        {
            tier = Math.Min(8, tier);
            return GoldMinBase + GoldMinPerTier * tier;
        }

        public int GoldMaxForTier(int tier)
        {
            tier = Math.Min(8, tier);
            return GoldMaxBase + GoldMaxPerTier * tier;
        }

        public int GemsForTier(int tier)
        {
            tier = Math.Min(8, tier);
            return GemsBase + GemsPerTier * tier;
        }

        /// <summary>
        /// Same formula without the cap of 8.
        /// </summary>
        public int GoldMinForTierUncapped(int tier)
        {
            return GoldMinBase + GoldMinPerTier * tier;
        }

        public int GoldMaxForTierUncapped(int tier)
        {
            return GoldMaxBase + GoldMaxPerTier * tier;
        }

        public int GemsForTierUncapped(int tier)
        {
            return GemsBase + GemsPerTier * tier;
        }

        public int DustForTier(int tier)
        {
            tier = Math.Min(8, tier);
            return DustBase + DustPerTier * tier;
        }

        /// <summary>
        /// Adds the quantity of every fixed card award on top of the tiered count, so
        /// FixedCardAwards must be non-null.
        /// </summary>
        public int CardCountForTier(int tier)
        {
            tier = Math.Min(8, tier);
            int fixedCards = 0;
            for (int i = 0; i < FixedCardAwards.Count; i++)
            {
                fixedCards += FixedCardAwards[i].CardQuantity;
            }
            return CardCountBase + CardCountPerTier * tier + fixedCards;
        }

        public int CardCountForTierUncapped(int tier)
        {
            int fixedCards = 0;
            for (int i = 0; i < FixedCardAwards.Count; i++)
            {
                fixedCards += FixedCardAwards[i].CardQuantity;
            }
            return CardCountBase + CardCountPerTier * tier + fixedCards;
        }

        /// <summary>
        /// Lower bound for one rarity. Each rarity above the chest's priority rarity gets the floor
        /// of its expected count, and the priority rarity gets the card total minus the ceilings of
        /// those expectations, so rounding always favours the low end. tierUnlockOverride changes
        /// only the tier used for availability and the universal constant, not the card total.
        /// </summary>
        public int MinimumCardCountForRarity(int chestId, Rarity rarity, int tierAmtValue, MetaRuleset rules, Player p = null, int tierUnlockOverride = -1)
        {
            tierAmtValue = Math.Min(8, tierAmtValue);
            int computeTier = tierUnlockOverride == -1 ? tierAmtValue : tierUnlockOverride; //if we want to force unlock a higher tier for a higher chance at some reward

            // A chest whose id matches the one named "Magic" uses index 1 (Uncommon) as the
            // remainder slot, and any other chest uses index 0 (Common). Slots below the priority
            // stay 0 apart from fixed awards.
            RarityPriority priorityChance = (RarityPriority)(chestId == rules.GetChestIDByName("Magic") ? 1 : 0);

            // Fixed awards are left out here and added per rarity at the end.
            int chestCardCount = CardCountBase + CardCountPerTier * tierAmtValue;
            int[] amtCardsRarity = new int[5];
            float[] amtCardsRarityFloat = new float[5];

            int sumAmount = 0;
            // Expected count is cards * available / (RarityConstant[r] *
            // UniversalRarityConstant[tier]). For example, 20 cards, 5 available, RarityConstant
            // 10 and universal 4 give 2.5, stored as 2 while 3 is added to sumAmount. A zero
            // constant or no available cards leaves that rarity at 0.
            for (int r = (int)priorityChance + 1; r < 5; r++)
            {
                amtCardsRarityFloat[r] = 0;
                if (this.RarityConstant[r] != 0f)
                {
                    if (rules.CardsOfRarityAvailableByTier(computeTier, SharedConstants.ToRarity((RarityPriority)r), p, true, false) != 0)
                    {
                        //equal chance to win if we remove cards that can't be rarity, so reduce cards baseline
                        amtCardsRarityFloat[r] = (1f / this.RarityConstant[r] * chestCardCount * rules.CardsOfRarityAvailableByTier(computeTier, SharedConstants.ToRarity((RarityPriority)r), p, true, false)) / rules.ChestRewardRuleset.UniversalRarityConstant[computeTier];
                    }
                }

                amtCardsRarity[r] = (int)amtCardsRarityFloat[r];
                var ceil = (int)Math.Ceiling(amtCardsRarityFloat[r]);
                sumAmount += ceil;
            }
            // In the example above, a Common-priority chest of 20 cards with only that rarity
            // filled gets 17 at index 0.
            amtCardsRarity[(int)priorityChance] = chestCardCount - sumAmount;
            //add in fixed card awards (code assumes no duplicates in fixed card awards)
            for (int i = 0; i < FixedCardAwards.Count; i++)
            {
                // A fixed award whose card id has no rule is skipped.
                var card = rules.GetCardRule(FixedCardAwards[i].CardId);
                if (card != null)
                {
                    amtCardsRarity[(int)SharedConstants.ToRarityPriority(card.Rarity)] += FixedCardAwards[i].CardQuantity;
                }
            }

            return amtCardsRarity[(int)SharedConstants.ToRarityPriority(rarity)];
        }

        /// <summary>
        /// Same computation as MinimumCardCountForRarity, except that tierAmtValue is not capped at
        /// 8, so the card total keeps growing with the tier.
        /// </summary>
        public int MinimumCardCountForRarityUncapped(int chestId, Rarity rarity, int tierAmtValue, MetaRuleset rules, Player p = null, int tierUnlockOverride = -1)
        {
            int computeTier = tierUnlockOverride == -1 ? tierAmtValue : tierUnlockOverride; //if we want to force unlock a higher tier for a higher chance at some reward

            RarityPriority priorityChance = (RarityPriority)(chestId == rules.GetChestIDByName("Magic") ? 1 : 0);

            int chestCardCount = CardCountBase + CardCountPerTier * tierAmtValue;
            int[] amtCardsRarity = new int[5];
            float[] amtCardsRarityFloat = new float[5];

            int sumAmount = 0;
            for (int r = (int)priorityChance + 1; r < 5; r++)
            {
                amtCardsRarityFloat[r] = 0;
                if (this.RarityConstant[r] != 0f)
                {
                    if (rules.CardsOfRarityAvailableByTier(computeTier, SharedConstants.ToRarity((RarityPriority)r), p, true, false) != 0)
                    {
                        //equal chance to win if we remove cards that can't be rarity, so reduce cards baseline
                        amtCardsRarityFloat[r] = (1f / this.RarityConstant[r] * chestCardCount * rules.CardsOfRarityAvailableByTier(computeTier, SharedConstants.ToRarity((RarityPriority)r), p, true, false)) / rules.ChestRewardRuleset.UniversalRarityConstant[computeTier];
                    }
                }

                amtCardsRarity[r] = (int)amtCardsRarityFloat[r];
                var ceil = (int)Math.Ceiling(amtCardsRarityFloat[r]);
                sumAmount += ceil;
            }
            amtCardsRarity[(int)priorityChance] = chestCardCount - sumAmount;
            //add in fixed card awards (code assumes no duplicates in fixed card awards)
            for (int i = 0; i < FixedCardAwards.Count; i++)
            {
                var card = rules.GetCardRule(FixedCardAwards[i].CardId);
                if (card != null)
                {
                    amtCardsRarity[(int)SharedConstants.ToRarityPriority(card.Rarity)] += FixedCardAwards[i].CardQuantity;
                }
            }

            return amtCardsRarity[(int)SharedConstants.ToRarityPriority(rarity)];
        }

        /// <summary>
        /// Upper bound counterpart. Rarities above the priority take the ceiling of their expected
        /// count, and the priority rarity takes the total minus the floors, so each slot sits at
        /// its high end. Availability is computed without a player and with the capped tier.
        /// </summary>
        public int MaximumCardCountForRarity(int chestId, Rarity rarity, int tier, MetaRuleset rules)
        {
            tier = Math.Min(8, tier);
            RarityPriority priorityChance;
            if (chestId == rules.GetChestIDByName("Magic"))
                priorityChance = RarityPriority.Uncommon;
            else
                priorityChance = RarityPriority.Common;

            int chestCardCount = CardCountBase + CardCountPerTier * tier;
            int[] amtCardsRarity = new int[5];
            float[] amtCardsRarityFloat = new float[5];

            int sumAmount = 0;
            int floorSum = 0;
            for (int r = (int)priorityChance + 1; r < 5; r++)
            {
                amtCardsRarityFloat[r] = 0;
                if (this.RarityConstant[r] != 0f)
                {
                    if (rules.CardsOfRarityAvailableByTier(tier, SharedConstants.ToRarity((RarityPriority)r), null, true, false) != 0)
                    {
                        //equal chance to win if we remove cards that can't be rarity, so reduce cards baseline
                        amtCardsRarityFloat[r] = (1f / this.RarityConstant[r] * chestCardCount * rules.CardsOfRarityAvailableByTier(tier, SharedConstants.ToRarity((RarityPriority)r), null, true, false)) / rules.ChestRewardRuleset.UniversalRarityConstant[tier];
                    }
                }
                amtCardsRarity[r] = (int)Math.Ceiling(amtCardsRarityFloat[r]);
                var floor = (int)amtCardsRarityFloat[r];
                sumAmount += amtCardsRarity[r];
                floorSum += floor;

            }
            // Take 20 cards with 2.5 expected at index 2 and 0.4 at index 4. Index 2 gets 3 and
            // index 4 gets 1, the floors sum to 2, and a Common-priority chest puts 18 at index 0.
            amtCardsRarity[(int)priorityChance] = chestCardCount - floorSum;

            //Since higher priority cards give lower ranges, they get upgraded to a side with more probability
            for (int r = (int)priorityChance + 1; r < 4; r++)
            {
                // Index 4's ceiling is added to every slot from just above the priority through
                // index 3, so in that example index 2 becomes 4; index 4 and the priority slot are
                // unchanged.
                amtCardsRarity[r] += amtCardsRarity[4];
            }
            //add in fixed card awards (code assumes no duplicates in fixed card awards)
            for (int i = 0; i < FixedCardAwards.Count; i++)
            {
                var card = rules.GetCardRule(FixedCardAwards[i].CardId);
                if (card != null)
                {
                    amtCardsRarity[(int)SharedConstants.ToRarityPriority(card.Rarity)] += FixedCardAwards[i].CardQuantity;
                }
            }

            return amtCardsRarity[(int)SharedConstants.ToRarityPriority(rarity)];
        }

    }
}
