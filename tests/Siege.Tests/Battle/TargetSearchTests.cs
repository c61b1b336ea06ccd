/*
 * Checks target search in two ways. Through a whole battle, a player-1 troop spawned by player 0's
 * red fore tower targets it and dies while the tower stands. Separately, a TargetSearchLimiter
 * driven by hand runs only so many scheduled searches per frame and carries the rest over.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;
using Siege.Tests.Rules;
using Xunit;

namespace Siege.Tests.Battle
{
    public class TargetSearchTests
    {
        /// <summary>
        /// Records the results the limiter hands back; it attacks nothing and asks for nothing.
        /// </summary>
        private class RecordingAttack : IUnitAttack
        {
            /// <summary>
            /// Every target handed to TargetFound lands here, so the count is the number of regular
            /// searches run.
            /// </summary>
            public readonly List<Unit> found = new List<Unit>();
            /// <summary>
            /// Filled by OptionalTargetFound, which counts optional searches apart from regular
            /// ones.
            /// </summary>
            public readonly List<Unit> optionalFound = new List<Unit>();

            public Unit currentTarget { get { return null; } }
            public bool retreating { get; set; }
            public AttackPhase currentAttackPhase { get { return default(AttackPhase); } }

            public void Initialize(Unit unit) { }
            public void Attack(Unit unit, long elapsedMilliseconds) { }
            public void TargetFound(Unit unit, int targetIndex, Unit targetUnit) { found.Add(targetUnit); }
            public void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit) { optionalFound.Add(targetUnit); }
            public void InterruptAttacks(Unit unit) { }
            public void KilledEnemy(Unit unit, Unit enemyUnit) { }
            public void UnitDied(Unit unit, Unit deadUnit) { }
            public void HandleHealthChange(Unit unit) { }
        }

        [Fact]
        public void AnEnemyNearATowerTargetsTheTowerAndTheTowerShootsItDown()
        {
            Battlefield battle = new Battlefield(RulesData.Battle());
            GameSimulationContext context = battle.context;
            Unit tower = context.redForeTowerUnit;
            // Placed 5000 along Y from the tower; seat 1 makes it the tower's enemy.
            Unit intruder = context.unitFactory.SpawnUnitOnFieldUnrestricted(1, 49, new Vector2Fixed(tower.Position.X, tower.Position.Y + 5000));

            battle.RunSeconds(1);
            Assert.Same(tower, intruder.unitAttack.currentTarget);
            Assert.True(intruder.Alive);

            battle.RunSeconds(3);
            Assert.False(intruder.Alive);
            Assert.True(tower.Alive);
        }

        [Fact]
        public void SearchesBeyondTheLimitsOfAFrameWaitForTheNextFrame()
        {
            Battlefield battle = new Battlefield(RulesData.Battle());
            Unit tower = battle.context.redForeTowerUnit;
            RecordingAttack attack = new RecordingAttack();
            // Swapping in the recorder makes the tower's search results countable instead of acted
            // on.
            tower.unitAttack = attack;
            TargetSearchLimiter limiter = new TargetSearchLimiter();
            // Scheduling the same tower repeatedly counts as separate searches, as the totals
            // below show.
            for (int i = 0; i < GameConstants.targetSearchesPerFrame + 5; i++)
            {
                limiter.ScheduleTargetSearch(tower);
            }
            for (int i = 0; i < GameConstants.optionalTargetSearchesPerFrame + 2; i++)
            {
                limiter.ScheduleOptionalTargetSearch(tower);
            }

            limiter.FrameBegin();
            // With a cap of, say, 10, fifteen scheduled searches give 10 now and the 5 left over
            // at the next frame.
            Assert.Equal(GameConstants.targetSearchesPerFrame, attack.found.Count);
            Assert.Equal(GameConstants.optionalTargetSearchesPerFrame, attack.optionalFound.Count);

            limiter.FrameBegin();
            Assert.Equal(GameConstants.targetSearchesPerFrame + 5, attack.found.Count);
            Assert.Equal(GameConstants.optionalTargetSearchesPerFrame + 2, attack.optionalFound.Count);
        }
    }
}
