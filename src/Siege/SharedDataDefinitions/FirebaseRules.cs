/*
 * Holds store and reward configuration: card upgrade costs, achievements, in-app purchase and tier
 * bundle products, gold and kingdom store items, limited card sales, generic award parts and daily
 * deals. DailyDealSlotRule filters its deals by player level and repurchase interval, then picks
 * one by weight. StoreRule turns gold shortfalls into gem costs and maps store product ids,
 * including the separate _CN ids, back to their rules. Every lookup is a linear scan that returns
 * the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Dalvodor.Siege.SharedDataDefinitions
{
 
    public class CardLevelRule
    {
        public CardLevelRule()
        {
        }
        public int UpgradeGoldCost { get; set; }
        public int XPForUpgrade { get; set; }

    }

 

    public class AchievementRule
    {
        public AchievementRule()
        {
        }
        public AchievementId Id { get; set; }
        public string GooglePlayID { get; set; }
        public string GameCenterID { get; set; }
        public string GooglePlayID_CN { get; set; }
        public string GameCenterID_CN { get; set; }
        public int GemReward { get; set; }
        public int GoldReward { get; set; }
        public int NumberToComplete { get; set; }
        public bool SingleMatch { get; set; }
    }

    public class IapRule
    {
        public IapRule()
        {
        }
        public string IAPId { get; set; }
        public string IAPId_CN { get; set; }
        public int GemAwardAmount { get; set; }
        public GemId GemId { get; set; }
        public float ApproxUSD { get; set; }
    }

    public class TierBundleRuleV2
    {
        public TierBundleRuleV2()
        {
        }
        public string bundleID { get; set; }
        public string BundleStoreId { get; set; }
        public string BundleStoreId_CN { get; set; }
        public int Tier { get; set; }
        public int ValueAmount { get; set; }
        public int GemCount { get; set; }
        public int GoldCount { get; set; }
        public int DustCount { get; set; }
        public int Chest { get; set; }
        public GemId GemIcon { get; set; }
        public GoldStoreItemId GoldIcon { get; set; }
        public float MinSpenderAmount { get; set; }
        public float ApproxUSD { get; set; }
    }

    public class GoldStoreItemRule
    {
        public GoldStoreItemRule()
        {
        }
        public GoldStoreItemId GoldId { get; set; }
        public int GemCost { get; set; }
        public int GoldAmount { get; set; }
    }

    public class KindomStoreItemRule
    {
        public KindomStoreItemRule()
        {
        }
        public KingdomId KingdomId { get; set; }
        public int GemCost { get; set; }
    }

    public class LimitedCardBundleRule
    {
        public LimitedCardBundleRule()
        {
        }
        public int CardId { get; set; }

        public DateTime UTCStartSale { get; set; }

        public DateTime UTCEndSale { get; set; }

        public bool isNewCard { get; set; }
    }

    public class GenericChestAward
    {
        public GenericChestAward()
        {
        }

        public int ChestId { get; set; }

        public int ChestTier { get; set; }

        public bool UsePlayerTier { get; set; }
    }

    public class AwardPart
    {
        public AwardPart()
        {
        }

        public AwardType Type { get; set; }

        public int AwardId { get; set; }

        public int AwardCount { get; set; }
    }

    public class Award
    {
        public Award()
        {
            // Starts with an empty parts list, so parts can be added without a null check.
            Parts = new List<AwardPart>();
        }

        public List<AwardPart> Parts { get; set; }
    }

    public class DailyDealRule : IComparable<DailyDealRule>
    {
        public DailyDealRule()  
        {

        }

        public DailyDealType Type { get; set; }
        public Rarity DealCardRarity { get; set; }
        public int SpecificCardId { get; set; }
        public int ChestId { get; set; }
        public int Quantity { get; set; }

        public PurchaseType PurchaseType { get; set; }
        public string SKU { get; set; }
        public string SKU_CN { get; set; }
        public int Price { get; set; }
        public int Weight { get; set; }
        public bool SpecialDeal { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public int DailyDealID { get; set; }
        public int MinLevel { get; set; }
        public int MaxLevel { get; set; }

        public int MinimumInterval { get; set; }

        /// <summary>
        /// A null argument sorts first. A special deal compares as greater than a normal deal, and
        /// two special deals compare as equal. Otherwise the order is by descending Weight.
        /// </summary>
        public int CompareTo(DailyDealRule compare)
        {
            if (compare == null)
            {
                return 1;
            }

            if (this.SpecialDeal || compare.SpecialDeal)
            {
                return this.SpecialDeal.CompareTo(compare.SpecialDeal);
            }

            // Negating the weight comparison puts heavier deals first: weights 5 and 3 give -1, so
            // the deal with weight 5 sorts ahead.
            return -Weight.CompareTo(compare.Weight);
        }
    }

    public class DailyDealSlotRule
    {
        public int SlotUnlockLevel { get; set; }
        public List<DailyDealRule> PossibleDailyDeals { get; set; }

        /// <summary>
        /// Filters PossibleDailyDeals, then draws one by weight. If no deal survives the filters,
        /// the walk has nothing to visit and null is returned.
        /// </summary>
        public DailyDealRule GetDailyDeal(Player player)
        {
            var random = ThreadSafeRandom.GetRandom();

            List<DailyDealRule> possibleDeals = new List<DailyDealRule>();
            foreach (var deal in PossibleDailyDeals)
            {
                // MinLevel and MaxLevel are both inclusive bounds.
                if (player.PlayerProgress.Level < deal.MinLevel || player.PlayerProgress.Level > deal.MaxLevel)
                {
                    continue;
                }
                // Only deals with a nonzero interval and id that the player has bought before are
                // checked for being held back.
                if (deal.MinimumInterval != 0 && deal.DailyDealID != 0 && player.StoreHistory.LastRotationPurchasedDeal.ContainsKey(deal.DailyDealID))
                {
                    int lastPurchaseRefreshCount = player.StoreHistory.LastRotationPurchasedDeal[deal.DailyDealID];
                    var minimumNextPurchase = lastPurchaseRefreshCount + deal.MinimumInterval;
                    // A deal stays excluded through rotation last + interval. Bought at rotation 4
                    // with interval 2, it is skipped while RotationCount is 6 or less and can
                    // return at 7.
                    if (minimumNextPurchase >= player.StoreContents.RotationCount)
                    {
                        continue;
                    }
                }
                possibleDeals.Add(deal);
            }
            int totalWeight = possibleDeals.Sum(x => x.Weight);

            // The walk subtracts weights until rand falls inside one deal's span. With weights 3
            // and 5, values 0 to 2 pick the first deal and 3 to 7 pick the second.
            int rand = random.Next(0, totalWeight);
            DailyDealRule dailyDeal = null;
            foreach (var deal in possibleDeals)
            {
                if (rand < deal.Weight)
                {
                    dailyDeal = deal;
                    break;
                }
                rand -= deal.Weight;
            }

            return dailyDeal;
        }

        /// <summary>
        /// Returns the first CardOfTheDay deal whose rarity matches the given card's rarity, or
        /// null. The level and interval filters do not apply here.
        /// </summary>
        public DailyDealRule GetCardOfTheDayDeal(MetaCardRule cardOfTheDayRule)
        {
            foreach (var deal in PossibleDailyDeals)
            {
                if (deal.Type == DailyDealType.CardOfTheDay && deal.DealCardRarity == cardOfTheDayRule.Rarity)
                {
                    return deal;
                }
            }

            return null;
        }
    }

    public class StoreRule
    {
        /// <summary>
        /// Only the gold, gem and kingdom item lists start out allocated.
        /// </summary>
        public StoreRule()
        {

            GoldItems = new List<GoldStoreItemRule>();
            GemItems = new List<IapRule>();
            KingdomItems = new List<KindomStoreItemRule>();
        }
        public int GoldPerGem { get; set; }
        public float OfferCarouselTurnTime { get; set; }

        public DailyDealSlotRule[] DailyDealSlotRules { get; set; }

        //Gold Shop
        public List<GoldStoreItemRule> GoldItems { get; set; }
        public List<IapRule> GemItems { get; set; }
        public float OddsForTierBundle { get; set; }
        public List<TierBundleRuleV2> TierBundleItemsV2 { get; set; }
        public List<KindomStoreItemRule> KingdomItems { get; set; }
        public int MaxChestsPerDayCN { get; set; }
        public float ChestTierCostFactor { get; set; }
        public int MinimumHeroicOfferTier { get; set; }

        public List<string> CommonOfferSKUs { get; set; }
        public List<string> CommonOfferSKUsCN { get; set; }

        public int DailyDealIDCount { get; set; }

        //Gets Gem Cost to purchase specific gold amount
        public int GemsRequiredForGoldBalance(int cost, PlayerProgress progress)
        {
            //if you can afford it with gold
            if (progress.Gold >= cost)
            {
                return 0;
            }

            // Only the shortfall is bought with gems: owning 250 gold against a cost of 275 with
            // GoldPerGem 10 costs 3 gems.
            return GemCostForGold(cost - progress.Gold);
        }



        //Gets the rule for a specific gold item
        public GoldStoreItemRule GetGoldRule(GoldStoreItemId itemID)
        {
            for (int i = 0; i < GoldItems.Count; i++)
            {
                if (GoldItems[i].GoldId == itemID)
                {
                    return GoldItems[i];
                }
            }

            return null;
        }

        //Gets the rule for a specific gem item
        public IapRule GetIAPRule(GemId id)
        {
            for (int i = 0; i < GemItems.Count; i++)
            {
                if (GemItems[i].GemId == id)
                {
                    return GemItems[i];
                }
            }

            return null;
        }

        //Gets the appropriate gem for an amount of gold, rounds up
        public int GemCostForGold(int gold)
        {
            // Rounds up so a partial gem counts as a whole one: 25 gold at 10 per gem is 2.5,
            // which becomes 3.
            return (int)Math.Ceiling(gold * 1f / GoldPerGem);
        }

        //Gets the gem ID for a give IAP ID
        public GemId GemIDForStoreIAPID(string iapID)
        {
            for (int i = 0; i < GemItems.Count; i++)
            {
                if (GemItems[i].IAPId == iapID || GemItems[i].IAPId_CN == iapID)
                {
                    return GemItems[i].GemId;
                }
            }
            // Falls back to GemId.Package6 when neither id matches, so an unknown product id still
            // yields a value.
            return GemId.Package6;
        }

        //Gets the number of gems for an IAP ID
        public int GemsForStoreIAPID(string iapID)
        {
            for (int i = 0; i < GemItems.Count; i++)
            {
                if (GemItems[i].IAPId == iapID || GemItems[i].IAPId_CN == iapID)
                {
                    return GemItems[i].GemAwardAmount;
                }
            }
            // -1 marks an id that matches no gem item.
            return -1;
        }



        /// <summary>
        /// Matches bundleID exactly; the first match wins, and the result is null if none matches.
        /// </summary>
        public TierBundleRuleV2 GetTierBundleRuleV2(string bundleId)
        {
            for (int i = 0; i < TierBundleItemsV2.Count; i++)
            {
                if (TierBundleItemsV2[i].bundleID == bundleId)
                {
                    return TierBundleItemsV2[i];
                }
            }
            return null;
        }

        public TierBundleRuleV2 GetTierBundleRuleV2ByStoreId(string storeID)
        {
            for (int i = 0; i < TierBundleItemsV2.Count; i++)
            {
                // Matches either the standard store id or the _CN store id.
                if (TierBundleItemsV2[i].BundleStoreId == storeID || TierBundleItemsV2[i].BundleStoreId_CN == storeID)
                {
                    return TierBundleItemsV2[i];
                }
            }
            return null;
        }


    }

  



}
