using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// The player's levels, currencies, cards and chest slots, with the rules that read or change
    /// only these. Level and Tier are zero-based.
    /// </summary>
    public class PlayerProgress
    {
        public PlayerProgress()
        {
            Cards = new List<Card>();
            CurrentChests = new ChestSlot[4];
            AwardedKingdoms = new List<KingdomId>();
            Achievements = new List<Achievement>();
        }

        public int Level { get; set; }
        public int Experience { get; set; }
        public int CumulativeExperience { get; set; }
        public int Tier { get; set; }
        public int HighestTier { get; set; }
        public int CurrentSeasonBestTier { get; set; }
        public bool JustReachedTier { get; set; }
        public int VictoryPoints { get; set; }
        public int Gold { get; set; }
        public int Gems { get; set; }
        public int CraftingDust { get; set; }
        public int PermanentRunePoints { get; set; }
        public int BestSeasonRank { get; set; }
        public int LastSeasonRank { get; set; }
        public int PrestigePoints { get; set; }

        public List<Card> Cards { get; set; }
        public ChestSlot[] CurrentChests { get; set; } // null marks an empty slot
        public List<KingdomId> AwardedKingdoms { get; set; }
        public List<Achievement> Achievements { get; set; }

        /// <summary>
        /// Adds the card at level 0 with no spare copies. Returns false if it is already owned.
        /// </summary>
        public bool AddCard(int cardId)
        {
            if (HasCard(cardId))
                return false;

            Cards.Add(new Card { CardId = cardId, Level = 0, Quantity = 0 });
            return true;
        }

        public bool HasCard(int cardId)
        {
            return GetCardById(cardId, false) != null;
        }

        /// <summary>
        /// Returns null for a card the player doesn't own, unless createNewProgress is set: then the
        /// card is added first.
        /// </summary>
        public Card GetCardById(int cardId, bool createNewProgress)
        {
            for (int i = 0; i < Cards.Count; i++)
            {
                if (Cards[i].CardId == cardId)
                    return Cards[i];
            }

            if (!createNewProgress)
                return null;

            var card = new Card { CardId = cardId, Level = 0, Quantity = 0 };
            Cards.Add(card);
            return card;
        }

        /// <summary>
        /// The highest tier whose victory point threshold in TierRules the player has reached.
        /// </summary>
        public int CalculateNewTier(MetaRuleset rules)
        {
            int tier = 0;
            for (int i = 0; i < rules.TierRules.Count; i++)
            {
                if (VictoryPoints >= rules.TierRules[i])
                    tier = i;
                else
                    break;
            }

            return tier;
        }

        /// <summary>
        /// Adds progress to one achievement. The reward is paid once, when the progress first
        /// reaches the rule's NumberToComplete; a single-match achievement keeps only its best
        /// count instead of a running total.
        /// </summary>
        public AchievementReportPayload AddProgressToAchievement(Player player, MetaRuleset rules, AchievementId id, int progress)
        {
            var ret = new AchievementReportPayload
            {
                Player = player,
                AchievementId = id,
                Increment = progress
            };

            AchievementRule rule = rules.GetAchievementRule(id);
            if (rule == null)
                return ret;

            Achievement achievement = Achievements.Find(a => a.AchievementId == id);
            if (achievement == null)
            {
                achievement = new Achievement { AchievementId = id };
                Achievements.Add(achievement);
            }

            ret.Succeeded = true;
            if (achievement.Achieved)
                return ret;

            int oldProgress = achievement.Progress;
            if (rule.SingleMatch)
                achievement.Progress = Math.Max(achievement.Progress, progress);
            else
                achievement.Progress += progress;
            ret.NewProgress = achievement.Progress != oldProgress;

            if (achievement.Progress >= rule.NumberToComplete)
            {
                achievement.Achieved = true;
                achievement.Rewarded = true;
                Gold += rule.GoldReward;
                Gems += rule.GemReward;
                ret.JustCompleted = true;
                ret.GoldReward = rule.GoldReward;
                ret.GemReward = rule.GemReward;
            }

            return ret;
        }

        public bool CanAfforGold(GoldStoreItemRule item)
        {
            return Gems >= item.GemCost;
        }

        /// <summary>
        /// Gem price of a chest in the shop: its base cost, raised by ChestTierCostFactor for each
        /// tier up to the last kingdom tier (8), rounded up.
        /// </summary>
        public int GetChestCost(MetaRuleset rules, int chestId)
        {
            ChestContentsRarityRule chest = rules.GetChestById(chestId);
            if (chest == null)
                return -1;

            int tier = Math.Min(Tier, 8);
            return (int)Math.Ceiling(chest.BaseStoreCost * (1f + rules.StoreRules.ChestTierCostFactor * tier));
        }
    }
}
