/*
 * Checks player mana in a Battlefield built from RulesData.Battle(): the starting amount, its
 * growth per second up to the cap, what a played card costs, and a rune play that leaves mana
 * unchanged. Each test runs whole seconds of simulation and then reads ManaManager.
 */
using System.Linq;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Rules;
using Xunit;

namespace Siege.Tests.Battle
{
    public class ManaTests
    {
        [Fact]
        public void ManaAccruesFromTheStartingManaAtTheMatchRateUpToTheCap()
        {
            BattleRuleset rules = RulesData.Battle();
            MatchRuleset match = rules.MatchRuleset;
            Battlefield battle = new Battlefield(rules);
            ManaManager mana = battle.context.manaManager;

            Assert.Equal(match.StartingMillimana / 1000f, mana.GetPlayerManaFloat(0), 3);

            battle.RunSeconds(5);
            // Mana is kept in thousandths; for instance, 5000 starting plus 1000 a second for 5 s
            // gives 10.000.
            float expected = (match.StartingMillimana + match.MilliManaPerSecond * 5) / 1000f;
            Assert.Equal(expected, mana.GetPlayerManaFloat(0), 3);
            Assert.Equal(expected, mana.GetPlayerManaFloat(1), 3);
            // playerMana holds only whole mana, so the cast drops the fraction.
            Assert.Equal((int)expected, mana.playerMana[0]);

            // Integer division rounds down and the extra second covers the remainder, so the cap
            // is reached even without the 5 s already run.
            battle.RunSeconds((GameConstants.maximumMilliMana - match.StartingMillimana) / match.MilliManaPerSecond + 1);
            Assert.Equal(GameConstants.maximumMilliMana / 1000, mana.playerMana[0]);
            Assert.Equal(GameConstants.maximumMilliMana / 1000f, mana.GetPlayerManaFloat(1), 3);
        }

        [Fact]
        public void ACardPlayedSpendsItsCostAndDeploysAndOneBeyondTheManaLeftCostsNothing()
        {
            Battlefield battle = new Battlefield(RulesData.Battle());
            GameSimulationContext context = battle.context;
            int[] troops = Enumerable.Range(0, 4).Select(slot => context.deckDealer.GetUnitInSlot(0, slot)).ToArray();
            // Takes the first of the four dealt slots whose cost fits player 0's whole mana; First
            // throws if none does.
            int affordable = troops.First(card => context.cardFactory.GetCardManaCost(card, 0) <= context.manaManager.playerMana[0]);
            int cost = context.cardFactory.GetCardManaCost(affordable, 0);
            int redUnits = context.unitTracker.activePlayerUnits[0].Count;
            int blueUnits = context.unitTracker.activePlayerUnits[1].Count;

            battle.PlayCard(0, affordable, new Vector2Fixed(0, -50000));
            battle.RunSeconds(1);

            // Both players gain mana at the same rate, so the gap between player 1 and player 0 is
            // what player 0 paid.
            Assert.Equal(cost, context.manaManager.GetPlayerManaFloat(1) - context.manaManager.GetPlayerManaFloat(0), 3);
            Assert.True(context.unitTracker.activePlayerUnits[0].Count > redUnits);
            Assert.Equal(blueUnits, context.unitTracker.activePlayerUnits[1].Count);

            float manaLeft = context.manaManager.GetPlayerManaFloat(0);
            int unitsBefore = context.unitTracker.activePlayerUnits[0].Count;
            // More than one above the mana left, so the second of gain before the card's turn
            // still leaves it unaffordable.
            int tooDear = troops.First(card => context.cardFactory.GetCardManaCost(card, 0) > manaLeft + 1);
            battle.PlayCard(0, tooDear, new Vector2Fixed(0, -50000));
            battle.RunSeconds(1);

            // Exactly one second's gain means nothing was charged.
            Assert.Equal(manaLeft + context.ruleset.MatchRuleset.MilliManaPerSecond / 1000f, context.manaManager.GetPlayerManaFloat(0), 3);
            Assert.Equal(unitsBefore, context.unitTracker.activePlayerUnits[0].Count);
        }

        [Fact]
        public void ARuneTheClientCannotActivateGivesItsManaBack()
        {
            BattleRuleset rules = RulesData.Battle();
            // The extra rune takes the first rune's stats; the deck picks it after setup.
            rules.Runes.Add(new RuneRule { RuneId = 99, ManaCost = 2, Stats = rules.Runes[0].Stats });
            Battlefield battle = new Battlefield(rules);
            GameSimulationContext context = battle.context;
            context.playerProfiles[0].ActiveDeck.RuneId = 99;
            battle.RunSeconds(1);
            float manaBefore = context.manaManager.GetPlayerManaFloat(0);

            context.runeFactory.PlayRune(0);

            Assert.False(context.runeFactory.runePlayed[0]);
            Assert.Equal(manaBefore, context.manaManager.GetPlayerManaFloat(0), 3);
        }
    }
}
