// Stand-in for the game's server: chest slots, opening chests (contents drawn from the chest rules), bought chests, draft picks.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.GameServer
{
    public static class ChestApi
    {
        public static void Register(ApiRouter router, ServerState state)
        {
            router.Add("player/{token}/startunlockchest/{slot}", call => StartUnlock(state, call));
            router.Add("player/{token}/openchest/{slot}/{spendGems}", call => OpenSlot(state, call));
            router.Add("player/{token}/openfreechest", call => OpenFree(state, call));
            router.Add("player/{token}/openchallengechest", call => OpenChallenge(state, call));
            router.Add("purchasechest/{token}/{chestId}", call => Purchase(state, call));
            router.Add("player/{token}/draftselection", call => DraftSelection(state, call));
        }

        static ApiResult StartUnlock(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                int slot = call.IntArg("slot");
                if (slot >= 0 && slot < call.player.PlayerProgress.CurrentChests.Length)
                {
                    call.player.StartUnlockChest(slot, state.meta);
                }
                return ApiResult.Json(call.player);
            }
        }

        static ApiResult OpenSlot(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                int slotIndex = call.IntArg("slot");
                ChestSlot slot = slotIndex >= 0 && slotIndex < player.PlayerProgress.CurrentChests.Length ? player.PlayerProgress.CurrentChests[slotIndex] : null;
                if (slot == null)
                {
                    return ApiResult.Json(Failed(player, "No chest in that slot"));
                }

                DateTime now = DateTime.UtcNow;
                int gems = 0;
                if (!slot.IsUnlocked(state.meta, player, now))
                {
                    gems = slot.GemsToOpen(state.meta, player, now);
                    if (!call.BoolArg("spendGems") || player.PlayerProgress.Gems < gems)
                    {
                        return ApiResult.Json(Failed(player, "The chest is still locked"));
                    }
                    player.PlayerProgress.Gems -= gems;
                }
                player.PlayerProgress.CurrentChests[slotIndex] = null;
                return ApiResult.Json(Open(state, player, slot.Rarity, slot.Tier, gems));
            }
        }

        /// <summary>
        /// Free chests come with the timer of the rules; the timer starts again when the stock
        /// drops below its cap of two.
        /// </summary>
        static ApiResult OpenFree(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                player.ProcessFreeChests(state.meta);
                if (player.FreeChestCount <= 0)
                {
                    return ApiResult.Json(Failed(player, "No free chest yet"));
                }
                if (player.FreeChestCount == 2)
                {
                    player.NextFreeChest = DateTime.UtcNow + TimeSpan.FromMinutes(state.meta.ChestRewardRuleset.FreeChestMinutes);
                }
                player.FreeChestCount--;
                return ApiResult.Json(Open(state, player, state.meta.GetChestIDByName("Free"), player.PlayerProgress.Tier, 0));
            }
        }

        /// <summary>
        /// The chest at the end of a challenge run; its size grows with the wins of the run. The
        /// run ends with it.
        /// </summary>
        static ApiResult OpenChallenge(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                ChallengeState run = call.player.ChallengeState;
                ChallengeRule challenge = run.ChallengeId != null ? state.rules.challenges.FindChallenge(run.ChallengeId) : null;
                if (challenge == null)
                {
                    return ApiResult.Json(Failed(call.player, "No challenge run to close"));
                }
                ChestContentsRarityRule contents = challenge.ChestContents;
                int chestId = contents != null && contents.ChestId > 0 ? contents.ChestId : state.meta.GetChestIDByName("Challenge");
                if (state.meta.GetChestById(chestId) == null)
                {
                    chestId = state.meta.GetChestIDByName("ChallengeDraft");
                }
                bool ownContents = contents != null && (contents.CardCountBase > 0 || contents.GoldMinBase > 0);
                ChestOpenPayload payload = Open(state, call.player, ownContents ? contents : state.meta.GetChestById(chestId), chestId, Math.Min(run.Wins, challenge.MaxWins), 0);
                call.player.ChallengeState = new ChallengeState();
                return ApiResult.Json(payload);
            }
        }

        static ApiResult Purchase(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                int chestId = call.IntArg("chestId");
                int cost = player.PlayerProgress.GetChestCost(state.meta, chestId);
                if (cost <= 0)
                {
                    return ApiResult.Json(Failed(player, "That chest is not sold"));
                }
                if (player.PlayerProgress.Gems < cost)
                {
                    return ApiResult.Json(Failed(player, "Not enough gems"));
                }
                player.PlayerProgress.Gems -= cost;
                return ApiResult.Json(Open(state, player, chestId, player.PlayerProgress.Tier, cost));
            }
        }

        /// <summary>
        /// draftChoices holds one list of picks for each pending draft reward, in order.
        /// </summary>
        static ApiResult DraftSelection(ServerState state, ApiCall call)
        {
            lock (state.sync)
            {
                Player player = call.player;
                List<List<int>> choices = JsonConvert.DeserializeObject<List<List<int>>>(call.Field("draftChoices") ?? "[]") ?? new List<List<int>>();
                List<ChestReward> pending = player.PendingDraftRewards ?? new List<ChestReward>();
                int count = Math.Min(choices.Count, pending.Count);
                for (int i = 0; i < count; i++)
                {
                    pending[i].ApplyDraftChoices(choices[i], player);
                }
                pending.RemoveRange(0, count);
                return ApiResult.Json(new APIPlayerPayload { Player = player });
            }
        }

        static ChestOpenPayload Failed(Player player, string error)
        {
            return new ChestOpenPayload { Succeeded = false, ErrorMessage = error, Player = player, achievementPayloads = new List<AchievementReportPayload>() };
        }

        /// <summary>
        /// Draws a chest's contents and gives them to the player (draft picks wait for the draft
        /// selection).
        /// </summary>
        public static ChestOpenPayload Open(ServerState state, Player player, int chestId, int tier, int gemsSpent)
        {
            return Open(state, player, state.meta.GetChestById(chestId), chestId, tier, gemsSpent);
        }

        public static ChestOpenPayload Open(ServerState state, Player player, ChestContentsRarityRule chest, int chestId, int tier, int gemsSpent)
        {
            ChestReward reward = MakeReward(state, player, chest, chestId, tier);
            reward.GemsSpent = gemsSpent;
            reward.ApplyRewardsToPlayer(player);
            return new ChestOpenPayload
            {
                Succeeded = true,
                ChestId = chestId,
                Tier = tier,
                Reward = reward,
                gemsSpent = gemsSpent,
                Player = player,
                achievementPayloads = new List<AchievementReportPayload>()
            };
        }

        /// <summary>
        /// Gold between the chest's minimum and maximum for the tier, gems and dust by their
        /// chances, the chest's fixed and bonus cards, and its card count shared out over the
        /// rarities by the rules' guaranteed counts, drawn from the cards that drop in chests at
        /// that tier. A chest with drafts offers its cards as picks of three instead.
        /// </summary>
        public static ChestReward MakeReward(ServerState state, Player player, ChestContentsRarityRule chest, int chestId, int tier)
        {
            MetaRuleset rules = state.meta;
            Random random = state.random;
            ChestReward reward = new ChestReward { ChestId = chestId, ChestTier = tier };
            if (chest == null)
            {
                reward.Errors.Add("No chest " + chestId);
                return reward;
            }

            if (chest.FixedCardAwards == null)
            {
                chest.FixedCardAwards = new List<BonusCardAward>();
            }
            reward.Gold = random.Next(chest.GoldMinForTier(tier), Math.Max(chest.GoldMinForTier(tier), chest.GoldMaxForTier(tier)) + 1);
            if (random.NextDouble() < chest.GemsChance)
            {
                reward.Gems = chest.GemsForTier(tier);
            }
            if (random.NextDouble() < chest.DustChance)
            {
                reward.Dust = chest.DustForTier(tier);
            }

            Dictionary<int, int> cards = new Dictionary<int, int>();
            int fixedCount = 0;
            foreach (BonusCardAward award in chest.FixedCardAwards ?? new List<BonusCardAward>())
            {
                AddCard(cards, award.CardId, award.CardQuantity);
                fixedCount += award.CardQuantity;
            }
            foreach (BonusCardAward award in chest.BonusCardAwards ?? new List<BonusCardAward>())
            {
                if (random.Next(0, 100) < award.IntChance)
                {
                    AddCard(cards, award.CardId, award.CardQuantity);
                }
            }

            // Each rarity gets the count the rules guarantee; the cards left over are drawn one
            // by one by the chest's rarity constants, among the rarities still below the rules'
            // maximum. The rules count the fixed cards in, which are drawn above.
            int randomCount = Math.Max(0, chest.CardCountForTier(tier) - fixedCount);
            Dictionary<Rarity, int> byRarity = new Dictionary<Rarity, int>();
            Dictionary<Rarity, int> room = new Dictionary<Rarity, int>();
            int left = randomCount;
            foreach (Rarity rarity in Enum.GetValues(typeof(Rarity)))
            {
                int fixedOfRarity = chest.FixedCardAwards.Where(a => rules.GetCardRule(a.CardId) != null && rules.GetCardRule(a.CardId).Rarity == rarity).Sum(a => a.CardQuantity);
                byRarity[rarity] = Math.Min(left, Math.Max(0, chest.MinimumCardCountForRarity(chestId, rarity, tier, rules, player) - fixedOfRarity));
                room[rarity] = chest.MaximumCardCountForRarity(chestId, rarity, tier, rules) - fixedOfRarity - byRarity[rarity];
                left -= byRarity[rarity];
            }
            for (; left > 0; left--)
            {
                List<Rarity> open = room.Keys.Where(r => room[r] > 0).ToList();
                if (open.Count == 0)
                {
                    break;
                }
                double pick = random.NextDouble() * open.Sum(r => RarityWeight(chest, r));
                Rarity drawn = open.Last();
                foreach (Rarity rarity in open)
                {
                    pick -= RarityWeight(chest, rarity);
                    if (pick < 0)
                    {
                        drawn = rarity;
                        break;
                    }
                }
                byRarity[drawn]++;
                room[drawn]--;
            }

            DateTime now = DateTime.UtcNow;
            Dictionary<Rarity, List<int>> pools = new Dictionary<Rarity, List<int>>();
            foreach (var entry in byRarity)
            {
                List<int> pool = rules.Cards
                    .Where(c => c.Rarity == entry.Key && c.AvailableTier <= tier && rules.DoesCardDropInChest(c.CardId, now))
                    .Select(c => c.CardId).ToList();
                if (pool.Count == 0)
                {
                    pool = rules.Cards.Where(c => rules.DoesCardDropInChest(c.CardId, now) && c.AvailableTier <= tier).Select(c => c.CardId).ToList();
                }
                if (pool.Count > 0 && entry.Value > 0)
                {
                    pools[entry.Key] = pool;
                }
            }

            if (chest.Drafts > 0 && pools.Count > 0)
            {
                // Each pick offers three cards of one rarity (drawn by the rarities' shares) and
                // is worth an equal part of the card count.
                int perPick = Math.Max(1, randomCount / chest.Drafts);
                List<Rarity> weighted = pools.Keys.SelectMany(r => Enumerable.Repeat(r, byRarity[r])).ToList();
                reward.CardRewardChoices = new List<List<CardRewardObject>> { new List<CardRewardObject>(), new List<CardRewardObject>(), new List<CardRewardObject>() };
                for (int pick = 0; pick < chest.Drafts; pick++)
                {
                    Rarity rarity = weighted[random.Next(weighted.Count)];
                    List<int> options = pools[rarity].OrderBy(c => random.Next()).Take(3).ToList();
                    for (int row = 0; row < 3; row++)
                    {
                        int cardId = options[row % options.Count];
                        reward.CardRewardChoices[row].Add(new CardRewardObject { CardId = cardId, Rarity = rarity, Quantity = perPick, NewCard = !player.HasCard(cardId) });
                    }
                }
            }
            else
            {
                // The count of each rarity is spread over at least the chest's minimum of
                // different cards where the pool allows.
                foreach (var entry in pools)
                {
                    int count = byRarity[entry.Key];
                    int unique = Math.Min(entry.Value.Count, Math.Max(1, Math.Min(count, chest.MinUniqueCardCount)));
                    List<int> picked = entry.Value.OrderBy(c => random.Next()).Take(unique).ToList();
                    for (int i = 0; i < count; i++)
                    {
                        AddCard(cards, i < picked.Count ? picked[i] : picked[random.Next(picked.Count)], 1);
                    }
                }
            }

            foreach (var card in cards)
            {
                MetaCardRule rule = rules.GetCardRule(card.Key);
                reward.CardRewards.Add(new CardRewardObject
                {
                    CardId = card.Key,
                    Rarity = rule != null ? rule.Rarity : Rarity.Common,
                    Quantity = card.Value,
                    NewCard = !player.HasCard(card.Key)
                });
            }
            return reward;
        }

        /// <summary>
        /// A rarity's constant is how much rarer than the chest's base rarity (constant 0) it is.
        /// </summary>
        static double RarityWeight(ChestContentsRarityRule chest, Rarity rarity)
        {
            float constant = chest.RarityConstant[(int)SharedConstants.ToRarityPriority(rarity)];
            return constant == 0f ? 1.0 : 1.0 / constant;
        }

        static void AddCard(Dictionary<int, int> cards, int cardId, int quantity)
        {
            int have;
            cards.TryGetValue(cardId, out have);
            cards[cardId] = have + quantity;
        }
    }
}
