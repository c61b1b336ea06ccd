/*
 * Calls Player.LevelUpCard directly on the rules data, with no scene. An upgrade needs both the
 * copy count for the next level and the gold cost, and it consumes both. It also counts toward the
 * season and adds experience that can level the player up. The second test shows gems covering
 * missing gold only when the call's last argument is true. Each test builds a fresh player from
 * RulesData, so the tests share no state.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Rules
{
    public class CardLevelTests
    {
        /// <summary>
        /// Read from the common row of CardLevelCounts, so the tests treat this card as common.
        /// </summary>
        private const int CommonCard = 70;

        [Fact]
        public void LevellingACardTakesItsCopiesAndGoldAndEarnsExperience()
        {
            MetaRuleset meta = RulesData.Meta();
            Player player = RulesData.NewPlayer(meta, "Patton");
            Card card = player.GetCardById(CommonCard, false);
            // Copies and gold needed to reach displayed level 2, the first upgrade for a card at
            // stored Level 0.
            int copies = meta.CardLevelCounts[Rarity.Common][2];
            int gold = meta.GetNextCardUpgradeCost(CommonCard, 2);
            int experience = meta.CardLevelsRule[2].XPForUpgrade;
            // The cumulative experience at which the player first levels up.
            int firstLevelAt = meta.CumulativeProgressionRules[0];

            // One copy short with exact gold fails, and exact copies with one gold short fails;
            // neither attempt changes the level or the copies.
            card.Quantity = copies - 1;
            player.PlayerProgress.Gold = gold;
            Assert.False(player.LevelUpCard(meta, CommonCard, false).Succeeded);
            card.Quantity = copies;
            player.PlayerProgress.Gold = gold - 1;
            Assert.False(player.LevelUpCard(meta, CommonCard, false).Succeeded);
            Assert.Equal(0, card.Level);
            Assert.Equal(copies, card.Quantity);

            // Seven gold over the cost, so the remainder shows exactly what was taken: (gold + 7)
            // − gold = 7.
            player.PlayerProgress.Gold = gold + 7;
            // One point below the first threshold, so any positive upgrade experience crosses it.
            player.PlayerProgress.Experience = player.PlayerProgress.CumulativeExperience = firstLevelAt - 1;
            UpgradeCardPayload upgrade = player.LevelUpCard(meta, CommonCard, false);

            Assert.True(upgrade.Succeeded);
            Assert.Equal(gold, upgrade.goldSpent);
            Assert.Equal(7, player.PlayerProgress.Gold);
            Assert.Equal(0, card.Quantity);
            Assert.Equal(2, card.DisplayLevel());
            Assert.Equal(1, player.Season.CardsUpgraded);
            Assert.True(upgrade.PlayerLeveledUp);
            Assert.Equal(2, player.DisplayLevel());
            Assert.Equal(firstLevelAt - 1 + experience, player.PlayerProgress.CumulativeExperience);
            // The level-up keeps the overflow: (firstLevelAt − 1 + experience) − firstLevelAt
            // leaves experience − 1.
            Assert.Equal(experience - 1, player.PlayerProgress.Experience);
        }

        [Fact]
        public void GemsPayTheGoldACardLacksOnlyWhenThePlayerAllowsIt()
        {
            MetaRuleset meta = RulesData.Meta();
            Player player = RulesData.NewPlayer(meta, "Monty");
            Card card = player.GetCardById(CommonCard, false);
            card.Quantity = meta.CardLevelCounts[Rarity.Common][2];
            int gold = meta.GetNextCardUpgradeCost(CommonCard, 2);
            // Half the cost in gold, so gems must cover the rest; with integer division, a cost of
            // 51 leaves 25 gold on hand and 26 to cover.
            player.PlayerProgress.Gold = gold / 2;
            player.PlayerProgress.Gems = 100;
            // The expected gem charge, from the rules' own conversion given the full cost and the
            // player's current balance.
            int gems = meta.StoreRules.GemsRequiredForGoldBalance(gold, player.PlayerProgress);

            Assert.False(player.LevelUpCard(meta, CommonCard, false).Succeeded);
            UpgradeCardPayload upgrade = player.LevelUpCard(meta, CommonCard, true);

            Assert.True(upgrade.Succeeded);
            Assert.True(gems > 0);
            Assert.Equal(gems, upgrade.gemsSpent);
            // All gold on hand is spent and gems pay the remainder, which leaves zero gold.
            Assert.Equal(gold / 2, upgrade.goldSpent);
            Assert.Equal(100 - gems, player.PlayerProgress.Gems);
            Assert.Equal(0, player.PlayerProgress.Gold);
            Assert.Equal(1, card.Level);
        }
    }
}
