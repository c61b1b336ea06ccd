/*
 * Checks chest rules from the rules data on a fresh player. Only one slot may unlock at a time,
 * and its unlock time and gem price come from the chest rule. An applied reward adds gold, gems
 * and cards. A reward carrying card choices is instead held as pending until ApplyDraftChoices
 * picks an option. The first test frees the unlocking slot by moving its target time into the
 * past. The second builds a reward by hand within the rule's per-tier limits.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Rules
{
    public class ChestTests
    {
        [Fact]
        public void OneChestUnlocksAtATimeOverItsRuleTimeAndGemsMayCutItShort()
        {
            MetaRuleset meta = RulesData.Meta();
            Player player = RulesData.NewPlayer(meta, "Zhukov");
            int medium = meta.GetChestIDByName("Medium");
            ChestSlot first = player.PlayerProgress.CurrentChests[0] = new ChestSlot { Rarity = medium };
            ChestSlot second = player.PlayerProgress.CurrentChests[1] = new ChestSlot { Rarity = meta.GetChestIDByName("Magic") };
            int secondsToOpen = meta.GetChestById(medium).SecondsToOpen;

            // Slot 2 was given no chest, so it cannot start unlocking.
            Assert.False(player.StartUnlockChest(2, meta));
            Assert.True(player.StartUnlockChest(0, meta));
            // While slot 0 unlocks, slot 1 is refused and stays locked.
            Assert.False(player.StartUnlockChest(1, meta));
            Assert.False(second.IsUnlocking);

            DateTime now = DateTime.UtcNow;
            // The target is the rule's seconds after the start; the five-second lower margin
            // allows for time passing between the start call and now.
            Assert.InRange((first.OpenTargetTime - now).TotalSeconds, secondsToOpen - 5, secondsToOpen);
            Assert.False(first.IsUnlocked(meta, player, now));
            // The gem price is the seconds left divided by seconds per gem, using integer
            // division; for example, 3600 s at 60 s per gem costs 60 gems.
            Assert.Equal(secondsToOpen / meta.ChestRewardRuleset.ChestOpenSecondsPerGem, first.GemsToOpen(meta, player, now));
            Assert.True(first.IsUnlocked(meta, player, first.OpenTargetTime.AddSeconds(1)));

            // A target time in the past finishes the first chest, which lets the next one start.
            first.OpenTargetTime = now.AddSeconds(-1);
            Assert.True(player.StartUnlockChest(1, meta));
        }

        [Fact]
        public void AnOpenedChestPaysWithinItsRuleAndADraftWaitsForTheChoice()
        {
            MetaRuleset meta = RulesData.Meta();
            Player player = RulesData.NewPlayer(meta, "Bradley");
            ChestContentsRarityRule rule = meta.GetChestById(meta.GetChestIDByName("Medium"));
            int tier = 3;
            int cards = rule.CardCountForTier(tier);
            int shared = 0;
            foreach (Rarity rarity in new[] { Rarity.Common, Rarity.Uncommon, Rarity.Rare, Rarity.Heroic })
            {
                // Each rarity's minimum must lie between zero and its maximum, and together the
                // minimums must fit the chest's card count and give at least one card.
                int least = rule.MinimumCardCountForRarity(rule.ChestId, rarity, tier, meta);
                Assert.InRange(least, 0, rule.MaximumCardCountForRarity(rule.ChestId, rarity, tier, meta));
                shared += least;
            }
            Assert.InRange(shared, 1, cards);
            Assert.True(rule.GoldMinForTier(tier) <= rule.GoldMaxForTier(tier));

            // Gold is set at the tier's maximum, and the cards are split as cards − 1 copies of
            // card 70 and one copy of card 91.
            ChestReward reward = new ChestReward { ChestId = rule.ChestId, ChestTier = tier, Gold = rule.GoldMaxForTier(tier), Gems = rule.GemsForTier(tier) };
            reward.CardRewards.Add(new CardRewardObject { CardId = 70, Quantity = cards - 1 });
            reward.CardRewards.Add(new CardRewardObject { CardId = 91, Quantity = 1 });
            reward.ApplyRewardsToPlayer(player);

            Assert.Equal(rule.GoldMaxForTier(tier), player.PlayerProgress.Gold);
            Assert.Equal(rule.GemsForTier(tier), player.PlayerProgress.Gems);
            Assert.Equal(cards - 1, player.GetCardById(70, false).Quantity);
            // Card 91's single copy is expected to land as one universal common card.
            Assert.Equal(1, player.GetUniversalCardCount(Rarity.Common));

            // Because it has card choices, applying this reward pays nothing yet, not even its 10
            // gold; it is queued in PendingDraftRewards.
            ChestReward draft = new ChestReward { Gold = 10, CardRewardChoices = new List<List<CardRewardObject>> { new List<CardRewardObject> { new CardRewardObject { CardId = 71, Quantity = 2 } } } };
            draft.ApplyRewardsToPlayer(player);

            // Assert.Single returns the only pending reward, which must be this exact object.
            Assert.Same(draft, Assert.Single(player.PendingDraftRewards));
            Assert.Equal(rule.GoldMaxForTier(tier), player.PlayerProgress.Gold);
            // Choosing option 0 pays the held reward: gold rises by 10 and card 71 gains 2 copies.
            draft.ApplyDraftChoices(new List<int> { 0 }, player);
            Assert.Equal(rule.GoldMaxForTier(tier) + 10, player.PlayerProgress.Gold);
            Assert.Equal(2, player.GetCardById(71, false).Quantity);
        }
    }
}
