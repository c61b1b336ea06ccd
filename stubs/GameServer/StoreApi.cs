// Stand-in for the game's server: the shop (daily deals drawn from the store rules, gold for gems) and the real-money purchases it cannot verify.
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.GameServer
{
    public static class StoreApi
    {
        const string unverified = "The purchase could not be verified.";

        public static void Register(ApiRouter router, ServerState state)
        {
            router.Add("purchasegold/{token}/{item}", call => PurchaseGold(state, call));
            router.Add("purchasedailydeal/{token}/{slot}/{useGems}/{rotation}", call => PurchaseDailyDeal(state, call));
            router.Add("player/{token}/fetchstorecontents", call => AccountApi.Locked(state, () =>
            {
                bool rotated = RotateIfDue(state, call.record, DateTime.UtcNow);
                return ApiResult.Json(new StoreContentsPayload { Player = call.player, NewStoreContent = rotated });
            }));
            router.Add("player/{token}/checknewoffers", call => AccountApi.Locked(state, () =>
                OfferNew(state, call.player) ? ApiResult.Json(call.player) : ApiResult.Text(string.Empty)));

            // Receipts would be checked with the store, which this stand-in cannot reach: every
            // real-money purchase is refused.
            router.Add("purchasegems/{token}/{storeId}", call => AccountApi.Locked(state, () =>
                ApiResult.Json(new PurchaseGemsPayload { Succeeded = false, ErrorMessage = unverified, Player = call.player })));
            router.Add("purchasetierbundleV2/{token}/{bundleId}", call => AccountApi.Locked(state, () =>
                ApiResult.Json(new PurchaseTierBundlePayload { Succeeded = false, ErrorMessage = unverified, Player = call.player, achievementPayloads = new List<AchievementReportPayload>() })));
            router.Add("purchaseoffer/{token}/{track}/{offerId}/{spendGems}", call => AccountApi.Locked(state, () =>
            {
                CurrentOffer offer = call.player.OfferState.GetCurrentOffer(call.Arg("track"));
                return ApiResult.Json(new PurchaseOfferPayload
                {
                    Succeeded = false,
                    ErrorMessage = offer == null ? "No such offer." : unverified,
                    Player = call.player,
                    AchievementPayloads = new List<AchievementReportPayload>()
                });
            }));
        }

        static ApiResult PurchaseGold(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                GoldStoreItemRule item = state.meta.StoreRules.GetGoldRule((GoldStoreItemId)call.IntArg("item"));
                PurchaseGoldPayload payload = new PurchaseGoldPayload { Player = player };
                if (item != null && player.PlayerProgress.CanAfforGold(item))
                {
                    player.PlayerProgress.Gems -= item.GemCost;
                    player.PlayerProgress.Gold += item.GoldAmount;
                    payload.Succeeded = true;
                    payload.GoldAmount = item.GoldAmount;
                    payload.gemsSpent = item.GemCost;
                }
                return ApiResult.Json(payload);
            }
        }

        /// <summary>
        /// A new rotation once the last one is a day old: one deal for each slot of the store
        /// rules, drawn by the slot's weights, a tier bundle by the rules' odds, and the offers
        /// not yet made.
        /// </summary>
        public static bool RotateIfDue(ServerState state, PlayerRecord record, DateTime now)
        {
            Player player = record.player;
            if (now < player.StoreContents.NextStoreRotation)
            {
                return false;
            }

            StoreContents old = player.StoreContents;
            TierBundleRuleV2 bundle = TierBundle(state, player);
            StoreContents contents = new StoreContents
            {
                ChestDiscounts = old.ChestDiscounts,
                GoldDiscounts = old.GoldDiscounts,
                RotationCount = old.RotationCount + 1,
                NextStoreRotation = now.Date.AddDays(1),
                tierBundleOffer = bundle != null ? bundle.bundleID : string.Empty,
                isNewOffer = bundle != null && bundle.Tier == player.PlayerProgress.Tier
            };
            player.PreviousStoreContents = old;
            player.StoreContents = contents;
            record.dealRuleIds.Clear();

            CardOfTheDayPayload cardOfTheDay = PlayerApi.CardOfTheDay(state, now);
            foreach (DailyDealSlotRule slot in state.meta.StoreRules.DailyDealSlotRules ?? new DailyDealSlotRule[0])
            {
                DailyDealRule rule = slot.GetDailyDeal(player);
                if (rule == null)
                {
                    continue;
                }
                DailyDeal deal = new DailyDeal
                {
                    DealType = rule.Type,
                    ChestId = rule.ChestId,
                    ChestPrestigeTier = rule.ChestId > 0 ? player.PlayerProgress.Tier : 0,
                    Quantity = rule.Quantity,
                    PurchaseType = rule.PurchaseType,
                    Price = rule.Price,
                    Locked = player.PlayerProgress.Level < slot.SlotUnlockLevel,
                    DisplayUnlockLevel = slot.SlotUnlockLevel + 1,
                    CardId = DealCard(state, player, rule, cardOfTheDay, now)
                };
                contents.DailyDeals.Add(deal);
                record.dealRuleIds.Add(rule.DailyDealID);
            }
            OfferNew(state, player);
            return true;
        }

        /// <summary>
        /// By the odds of the store rules, the bundle of the player's tier or, missed, of the
        /// highest tier below it. Bundles kept for players who have spent money are left out:
        /// nothing is paid here.
        /// </summary>
        static TierBundleRuleV2 TierBundle(ServerState state, Player player)
        {
            StoreRule rules = state.meta.StoreRules;
            if (rules.TierBundleItemsV2 == null || state.random.NextDouble() >= rules.OddsForTierBundle)
            {
                return null;
            }
            return rules.TierBundleItemsV2
                .Where(b => b.Tier <= player.PlayerProgress.Tier && b.MinSpenderAmount <= 0f)
                .OrderByDescending(b => b.Tier)
                .FirstOrDefault();
        }

        /// <summary>
        /// The common offers of the store rules not yet made to the player, each on a track of
        /// its own. True when there are new ones.
        /// </summary>
        static bool OfferNew(ServerState state, Player player)
        {
            bool added = false;
            foreach (string sku in state.meta.StoreRules.CommonOfferSKUs ?? new List<string>())
            {
                if (!string.IsNullOrEmpty(sku) && player.OfferState.GetCurrentOffer(sku) == null)
                {
                    player.OfferState.CurrentOffers[sku] = new CurrentOffer { Type = CurrentOffer.OfferPurchaseType.IAP };
                    added = true;
                }
            }
            return added;
        }

        static int DealCard(ServerState state, Player player, DailyDealRule rule, CardOfTheDayPayload cardOfTheDay, DateTime now)
        {
            if (rule.SpecificCardId > 0)
            {
                return rule.SpecificCardId;
            }
            switch (rule.Type)
            {
                case DailyDealType.CardOfTheDay:
                    return cardOfTheDay.CardOfTheDay;
                case DailyDealType.RandomCard:
                case DailyDealType.MysteryCard:
                    List<int> pool = state.meta.Cards
                        .Where(c => c.Rarity == rule.DealCardRarity && c.AvailableTier <= player.PlayerProgress.Tier && state.meta.DoesCardDropInChest(c.CardId, now))
                        .Select(c => c.CardId).ToList();
                    return pool.Count > 0 ? pool[state.random.Next(pool.Count)] : 0;
                default:
                    return 0;
            }
        }

        static ApiResult PurchaseDailyDeal(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                PurchaseDailyDealPayload payload = new PurchaseDailyDealPayload { Player = player, AchievementPayloads = new List<AchievementReportPayload>() };
                int slot = call.IntArg("slot");
                List<DailyDeal> deals = player.StoreContents.DailyDeals;
                if (call.IntArg("rotation") != player.StoreContents.RotationCount || slot < 0 || slot >= deals.Count)
                {
                    payload.ErrorMessage = "The shop has changed.";
                    payload.NewStoreContent = true;
                    return ApiResult.Json(payload);
                }
                DailyDeal deal = deals[slot];
                if (deal.Purchased || deal.Locked)
                {
                    payload.ErrorMessage = deal.Purchased ? "Already bought." : "Not unlocked yet.";
                    return ApiResult.Json(payload);
                }

                PlayerProgress progress = player.PlayerProgress;
                switch (deal.PurchaseType)
                {
                    case PurchaseType.AdFree:
                    case PurchaseType.Free:
                        break;
                    case PurchaseType.Gold:
                        if (progress.Gold >= deal.Price)
                        {
                            progress.Gold -= deal.Price;
                            payload.goldSpent = deal.Price;
                        }
                        else
                        {
                            int gems = state.meta.StoreRules.GemsRequiredForGoldBalance(deal.Price, progress);
                            if (!call.BoolArg("useGems") || progress.Gems < gems)
                            {
                                payload.ErrorMessage = "Not enough gold.";
                                return ApiResult.Json(payload);
                            }
                            payload.goldSpent = progress.Gold;
                            payload.gemsSpent = gems;
                            progress.Gems -= gems;
                            progress.Gold = 0;
                        }
                        break;
                    case PurchaseType.Gems:
                        if (progress.Gems < deal.Price)
                        {
                            payload.ErrorMessage = "Not enough gems.";
                            return ApiResult.Json(payload);
                        }
                        progress.Gems -= deal.Price;
                        payload.gemsSpent = deal.Price;
                        break;
                    default:
                        payload.ErrorMessage = unverified;
                        return ApiResult.Json(payload);
                }

                DailyDealRule rule = FindRule(state, slot < call.record.dealRuleIds.Count ? call.record.dealRuleIds[slot] : 0);
                switch (deal.DealType)
                {
                    case DailyDealType.Gold:
                        progress.Gold += deal.Quantity;
                        payload.GoldAwarded = deal.Quantity;
                        break;
                    case DailyDealType.Gems:
                        progress.Gems += deal.Quantity;
                        payload.GemsAwarded = deal.Quantity;
                        break;
                    case DailyDealType.Dust:
                        progress.CraftingDust += deal.Quantity;
                        payload.DustAwarded = deal.Quantity;
                        break;
                    case DailyDealType.Runes:
                        player.Season.RunePoints += deal.Quantity;
                        payload.RunesAwarded = deal.Quantity;
                        break;
                    case DailyDealType.Chest:
                        payload.ChestPayloads = new List<ChestOpenPayload>();
                        for (int i = 0; i < Math.Max(1, deal.Quantity); i++)
                        {
                            payload.ChestPayloads.Add(ChestApi.Open(state, player, deal.ChestId, deal.ChestPrestigeTier, 0));
                        }
                        break;
                    case DailyDealType.UniversalCard:
                        Card universal = player.GetUniversalCardProgress(rule != null ? rule.DealCardRarity : Rarity.Common);
                        if (universal != null)
                        {
                            payload.CardPayloads = new List<CardRewardObject> { PlayerApi.GiveCard(state, player, universal.CardId, deal.Quantity) };
                        }
                        break;
                    default:
                        if (deal.CardId > 0)
                        {
                            payload.CardPayloads = new List<CardRewardObject> { PlayerApi.GiveCard(state, player, deal.CardId, deal.Quantity) };
                        }
                        break;
                }

                deal.Purchased = true;
                if (rule != null && rule.DailyDealID != 0)
                {
                    player.StoreHistory.LastRotationPurchasedDeal[rule.DailyDealID] = player.StoreContents.RotationCount;
                }
                payload.Succeeded = true;
                return ApiResult.Json(payload);
            }
        }

        static DailyDealRule FindRule(ServerState state, int dailyDealId)
        {
            foreach (DailyDealSlotRule slot in state.meta.StoreRules.DailyDealSlotRules ?? new DailyDealSlotRule[0])
            {
                foreach (DailyDealRule rule in slot.PossibleDailyDeals)
                {
                    if (rule.DailyDealID == dailyDealId)
                    {
                        return rule;
                    }
                }
            }
            return null;
        }
    }
}
