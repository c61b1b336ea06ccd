/*
 * Runs battles on a shortened match clock and checks when and how they end. A tie at the time
 * limit goes to overtime, and a tower falling in overtime or a lead at the limit decides the
 * battle. From EndGameStartTime onward, units speed up. A Battlefield stops counting time once
 * completed, so the elapsed time shows where the end fell.
 */
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Rules;
using Xunit;

namespace Siege.Tests.Battle
{
    public class MatchClockTests
    {
        /// <summary>
        /// The data/ rules with a short match: 4 s, the last 2 s speeding up, then 2 s of overtime.
        /// </summary>
        private static BattleRuleset ShortMatch()
        {
            BattleRuleset rules = RulesData.Battle();
            rules.MatchRuleset.EndGameStartTime = 2000;
            rules.MatchRuleset.TimeLimit = 4000;
            rules.MatchRuleset.OvertimeTimeLimit = 2000;
            return rules;
        }

        private static void Destroy(Unit unit)
        {
            unit.unitLife.TakeDamage(unit, unit.unitStatsModifier.lifeStat.maxHealth);
        }

        [Fact]
        public void ATieAtTheTimeLimitPlaysOvertimeAndIsADrawAtItsEnd()
        {
            Battlefield battle = new Battlefield(ShortMatch());

            battle.RunSeconds(5);
            Assert.False(battle.completed);

            battle.RunSeconds(5);
            Assert.True(battle.completed);
            // Ten seconds were run, but the clock stops at the 4000 ms limit plus 2000 ms of
            // overtime.
            Assert.Equal(6000, battle.ElapsedMilliseconds);
            Assert.Equal(WinningPlayer.Draw, battle.context.winner);
            Assert.Equal(BattleCompletedReason.VictoryCondition, battle.context.gameCompletedReason);
        }

        [Fact]
        public void TheFirstTowerToFallInOvertimeDecidesTheBattle()
        {
            Battlefield battle = new Battlefield(ShortMatch());
            battle.RunSeconds(5);

            Destroy(battle.context.blueBackTowerUnit);
            battle.RunFrames(1);

            Assert.True(battle.completed);
            // 5000 ms of running plus one frame gives 5050, so a frame here is 50 ms.
            Assert.Equal(5050, battle.ElapsedMilliseconds);
            Assert.Equal(WinningPlayer.Player0, battle.context.winner);
        }

        [Fact]
        public void ALeadAtTheTimeLimitEndsTheBattleThere()
        {
            Battlefield battle = new Battlefield(ShortMatch());
            // The red fore tower belongs to player 0, so player 1 leads from the start.
            Destroy(battle.context.redForeTowerUnit);

            battle.RunSeconds(10);

            Assert.True(battle.completed);
            Assert.Equal(4000, battle.ElapsedMilliseconds);
            Assert.Equal(WinningPlayer.Player1, battle.context.winner);
        }

        [Fact]
        public void FromTheEndGameStartUnitsSpeedUpToTheEndGameSpeedAtTheTimeLimit()
        {
            BattleRuleset rules = ShortMatch();
            Battlefield battle = new Battlefield(rules);
            Unit early = battle.context.unitFactory.SpawnUnitOnFieldUnrestricted(0, 49, new Dalvodor.Lockstep.Math.Vector2Fixed(0, -50000));
            int baseSpeed = early.unitStatsModifier.movementStat.movementSpeed;

            battle.RunSeconds(2);
            Assert.Equal(baseSpeed, (int)early.unitStatsModifier.movementStat.movementSpeed);

            battle.RunSeconds(2);
            Unit late = battle.context.unitFactory.SpawnUnitOnFieldUnrestricted(0, 49, new Dalvodor.Lockstep.Math.Vector2Fixed(0, -50000));
            // MaxEndGameSpeed is per mille, and widening to long before multiplying keeps the
            // product from overflowing int. With a base of 1000 and a rule of 1500, the end-game
            // speed is 1500.
            int endGameSpeed = (int)(baseSpeed * (long)rules.MatchRuleset.MaxEndGameSpeed / 1000);
            Assert.Equal(endGameSpeed, (int)early.unitStatsModifier.movementStat.movementSpeed);
            // A unit spawned at the limit gets the full end-game speed at once, like one that
            // lived through the speed-up.
            Assert.Equal(endGameSpeed, (int)late.unitStatsModifier.movementStat.movementSpeed);
        }
    }
}
