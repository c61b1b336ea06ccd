/*
 * Drives one Battlefield built from the data rules by dealing damage straight to a structure's
 * life. It then checks the destruction points, tower count, mana and completion that the fall
 * produces. Blue structures belong to player 1 and red ones to player 0, so each fall scores at
 * the opponent's index.
 */
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Rules;
using Xunit;

namespace Siege.Tests.Battle
{
    public class DeathTests
    {
        private static void Damage(Unit unit, long damage)
        {
            unit.unitLife.TakeDamage(unit, damage);
        }

        private static long MaxHealth(Unit unit)
        {
            return unit.unitStatsModifier.lifeStat.maxHealth;
        }

        [Fact]
        public void ATowerTakesDamageAndFallsGivingItsOpponentAPointAndItsOwnerMana()
        {
            BattleRuleset rules = RulesData.Battle();
            Battlefield battle = new Battlefield(rules);
            GameSimulationContext context = battle.context;
            Unit tower = context.blueForeTowerUnit;
            float blueMana = context.manaManager.GetPlayerManaFloat(1);

            // Halving max health uses integer division, so an odd maximum such as 1001 takes 500
            // and leaves 501; that is why the expected life is written as the difference.
            Damage(tower, MaxHealth(tower) / 2);
            Assert.True(tower.Alive);
            Assert.Equal(MaxHealth(tower) - MaxHealth(tower) / 2, tower.unitLife.currentLife);
            Assert.Equal(new[] { 0, 0 }, context.playerDestructionPoints);

            Damage(tower, MaxHealth(tower));
            Assert.False(tower.Alive);
            Assert.Equal(new[] { 1, 0 }, context.playerDestructionPoints);
            Assert.Equal(1, context.blueTowerCount);
            // The owner's mana grows by the boost at its own index, compared to three decimal
            // places.
            Assert.Equal(blueMana + rules.MatchRuleset.TowerDestroyedManaBoost[1], context.manaManager.GetPlayerManaFloat(1), 3);

            // Damaging the fallen tower again and running a second must score nothing more and
            // must not end the battle.
            Damage(tower, MaxHealth(tower));
            battle.RunSeconds(1);
            Assert.Equal(new[] { 1, 0 }, context.playerDestructionPoints);
            Assert.False(battle.completed);
        }

        [Fact]
        public void ACastleThatFallsEndsTheBattleForItsOpponent()
        {
            Battlefield battle = new Battlefield(RulesData.Battle());
            GameSimulationContext context = battle.context;

            Damage(context.redCastleUnit, MaxHealth(context.redCastleUnit));
            battle.RunFrames(1);

            Assert.True(battle.completed);
            // A castle is worth 3 points, scored at the winner's index.
            Assert.Equal(new[] { 0, 3 }, context.playerDestructionPoints);
            NetworkMessage.CompletionInfo completion = context.GetCompletionInfo();
            Assert.Equal(BattleCompletedReason.VictoryCondition, completion.completedReason);
            Assert.Equal(WinningPlayer.Player1, completion.winner);
            Assert.Equal(1, battle.Frame);
        }
    }
}
