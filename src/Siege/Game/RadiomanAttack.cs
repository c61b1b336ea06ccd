/*
 * Drives the Radioman's attack state machine in two modes: an air support call-in on the primary
 * target and a pistol shot at a secondary target. Search index 0 fills currentTarget and index 1
 * fills secondaryTarget. While the primary target is within range 0, Attack picks air support when
 * its cooldown has run out. Otherwise it fires the pistol if the secondary target is within range
 * 1. AttackStarted chooses a randomized strike point, and AttackLaunched spawns a card effect
 * there that depends on the target kind. Initialize must run first to build the card stats.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Handles the Radioman unit's attack.
    /// </summary>
    public class RadiomanAttack : BaseAttack {
        /// <summary>
        /// Built once in Initialize from ruleset card rules. Their shot counts, radius and run
        /// distance are then overridden by the Radioman's own stats.
        /// </summary>
        private ArtilleryBarrageCardStat artilleryStats;
        private ArtilleryBarrageCardStat bombingRunStats;
        private StrafingRunCardStat strafingRunStats;

        private OverlapCircle overlapCircle = new OverlapCircle();

        /// <summary>
        /// Selects the index used for attack ranges, durations, projectiles and visualizer calls:
        /// AirSupport uses 0 and Pistol uses 1.
        /// </summary>
        private enum ActiveAttackType {
            AirSupport,
            Pistol
        }
        private ActiveAttackType activeAttackType;
        /// <summary>
        /// Starts at zero, so the first in-range chance uses air support. It is decremented on
        /// every Attack tick in every phase and may go negative.
        /// </summary>
        private long airSupportCooldownRemaining;

        public RadiomanStat radiomanStat { get; private set; }
        /// <summary>
        /// Fixed in AttackStarted and read in AttackLaunched, so the strike lands where it was
        /// aimed even if the target has moved since.
        /// </summary>
        public Vector2Fixed nextAirStrikePosition { get; private set; }

        /// <summary>
        /// Set only by index 1 searches and not cleared here. Attack checks that it is alive and in
        /// range before choosing the pistol.
        /// </summary>
        private Unit secondaryTarget;

        /// <summary>
        /// Called when the UnitBehaviour is first initialized.
        /// Should be overridden by sub-classes that need to initialize things
        /// when unit initialized (so after unit has been created).
        /// </summary>
        public override void Initialize(Unit unit) {
            radiomanStat = unit.unitStatsModifier.unitStats.titanStat as RadiomanStat;

            CardRule artilleryCardRule = unit.gameSimulationContext.ruleset.GetCardRule(83);
            artilleryStats = new ArtilleryBarrageCardStat();
            artilleryStats.Initialize(artilleryCardRule, unit.playerIndex, unit.unitStatsModifier.unitStats.level);
            artilleryStats.numberOfShots = radiomanStat.artilleryShots;
            artilleryStats.spellRadius = radiomanStat.artilleryRadius;

            // The bombing run reuses ArtilleryBarrageCardStat but sets a run distance instead of a
            // radius.
            CardRule bombingCardRule = unit.gameSimulationContext.ruleset.GetCardRule(75);
            bombingRunStats = new ArtilleryBarrageCardStat();
            bombingRunStats.Initialize(bombingCardRule, unit.playerIndex, unit.unitStatsModifier.unitStats.level);
            bombingRunStats.numberOfShots = radiomanStat.bombingRunShots;
            bombingRunStats.runDistance = radiomanStat.bombingRunDistance;

            CardRule strafingCardRule = unit.gameSimulationContext.ruleset.GetCardRule(76);
            strafingRunStats = new StrafingRunCardStat();
            strafingRunStats.Initialize(strafingCardRule, unit.playerIndex, unit.unitStatsModifier.unitStats.level);
            strafingRunStats.numberOfWaves = radiomanStat.strafingRunShots;
        }

        /// <summary>
        /// Called when a unit has been been found due to a target search.
        /// </summary>
        /// <param name="unit">The unit to search for a target</param>
        /// <param name="targetIndex">The index of the target search stat</param>
        /// <param name="targetUnit">The unit that has been found.</param>
        public override void TargetFound(Unit unit, int targetIndex, Unit targetUnit) {
            // Search results are taken only outside an attack. During StartingAttack or
            // FinishingAttack they are dropped.
            if (currentAttackPhase == AttackPhase.NoState || currentAttackPhase == AttackPhase.WaitingForTarget ||
                currentAttackPhase == AttackPhase.ApproachingTarget) {

                // A secondary result only stores the unit; it changes neither movement nor phase.
                if(targetIndex == 1) {
                    secondaryTarget = targetUnit;
                } else {
                    currentTarget = targetUnit;

                    // The unit moves only when the target is outside range 0. The phase becomes
                    // ApproachingTarget either way, so the next tick repeats the range check.
                    if(!SpatialPartition.ValidObjectInRadius(unit.Position,
                        (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[0],
                        currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {
                        unit.unitMovement.ApproachTarget(unit, currentTarget);
                    }

                    currentAttackPhase = AttackPhase.ApproachingTarget;
                }
            }
        }

        /// <summary>
        /// Called when an optional unit has been found due to a target search.
        /// </summary>
        /// <param name="unit">The unit to search for a target</param>
        /// <param name="targetUnit">The unit that has been found.</param>
        public override void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit) {
            // Cleared before the phase check, so another optional search can be scheduled even
            // when this result is discarded.
            optionalTargetSearchScheduled = false;
            if (currentAttackPhase == AttackPhase.NoState || currentAttackPhase == AttackPhase.WaitingForTarget ||
                currentAttackPhase == AttackPhase.ApproachingTarget) {

                if(targetIndex == 1) {
                    secondaryTarget = targetUnit;
                } else {
                    currentTarget = targetUnit;

                    if(!SpatialPartition.ValidObjectInRadius(unit.Position,
                        (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[0],
                        currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {
                        unit.unitMovement.ApproachTarget(unit, currentTarget);
                    }

                    currentAttackPhase = AttackPhase.ApproachingTarget;
                }
            }
        }

        /// <summary>
        /// Called when the attack has been started on the specified unit.
        /// </summary>
        public override void Attack(Unit unit, long elapsedMilliseconds) {
            airSupportCooldownRemaining -= elapsedMilliseconds;

            switch(currentAttackPhase) {
                case AttackPhase.StartTargetSearch:
                    // While immobilized the phase stays StartTargetSearch, so the search is
                    // retried on a later tick.
                    if(unit.unitMovement.MovementState == MovementState.Immobilized ||
                        unit.unitMovement.DesiredMovementState == MovementState.Immobilized) {
                        return;
                    }
                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                    currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;
                case AttackPhase.WaitingForTarget:
                    // Nothing to do.
                    break;
                case AttackPhase.ApproachingTarget:

                    // Handle first attack delay here...
                    if((unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration > 0
                        && !firstAttackDelayComplete) {
                        firstAttackElapsedMilliseconds += elapsedMilliseconds;
                        if(firstAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration) {
                            firstAttackDelayComplete = true;
                        }
                        return;
                    }

                    // A dead or missing primary target sends the unit back to waiting on a fresh
                    // index 0 search.
                    if(currentTarget == null || !currentTarget.Alive) {
                        // Target died.
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                        currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    }

                    // The pistol is also chosen only inside this block, so it fires only while the
                    // primary target is within range 0.
                    if (SpatialPartition.ValidObjectInRadius(unit.Position,
                        (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[0],
                        currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {

                        if(airSupportCooldownRemaining <= 0) {
                            // If Stop fails, the cooldown is not reset and the choice is retried
                            // on the next tick.
                            if(unit.unitMovement.Stop(unit)) {
                                airSupportCooldownRemaining = radiomanStat.airSupportCooldown;
                                activeAttackType = ActiveAttackType.AirSupport;

                                AttackStarted(unit);

                                // The current tick's time is carried into the attack timer, so it
                                // counts toward the damage delay.
                                currentAttackElapsedMilliseconds = elapsedMilliseconds;
                                currentAttackPhase = AttackPhase.StartingAttack;
                                // Move on to StartingAttack now.
                                return;
                            }
                        } else if(secondaryTarget != null && secondaryTarget.Alive && SpatialPartition.ValidObjectInRadius(unit.Position,
                            (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[1],
                            secondaryTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {

                            if(unit.unitMovement.Stop(unit)) {
                                activeAttackType = ActiveAttackType.Pistol;

                                AttackStarted(unit);

                                currentAttackElapsedMilliseconds = elapsedMilliseconds;
                                currentAttackPhase = AttackPhase.StartingAttack;
                                // Move on to StartingAttack now.
                                return;
                            }
                        } else {
                            // When air support is cooling down and no valid secondary target is in
                            // range, an index 1 search looks for one.
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 1);
                        }
                    }
                    // The flag keeps at most one optional search pending; OptionalTargetFound
                    // clears it.
                    if(!optionalTargetSearchScheduled) {
                        optionalTargetSearchScheduled = true;
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
                    }
                    break;
                case AttackPhase.StartingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    if(activeAttackType == ActiveAttackType.AirSupport) {
                        // The timer is not reset between phases, so attackDurations is measured
                        // from the start of the attack. For example, with a damage delay of 300
                        // and a duration of 800, the launch comes at 300 and the finish at 800 in
                        // total.
                        if(currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[0]) {
                            AttackLaunched(unit);
                            currentAttackPhase = AttackPhase.FinishingAttack;
                        }
                    } else {
                        if(currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[1]) {
                            AttackLaunched(unit);
                            currentAttackPhase = AttackPhase.FinishingAttack;
                        }
                    }
                    break;
                case AttackPhase.FinishingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    if (activeAttackType == ActiveAttackType.AirSupport) {
                        if(currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[0]) {
                            AttackFinished(unit);
                            // Going back to ApproachingTarget makes the next tick choose the mode
                            // again.
                            currentAttackPhase = AttackPhase.ApproachingTarget;
                            currentAttackElapsedMilliseconds = 0;
                        }
                    } else {
                        if(currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[1]) {
                            AttackFinished(unit);
                            currentAttackPhase = AttackPhase.ApproachingTarget;
                            currentAttackElapsedMilliseconds = 0;
                        }
                    }
                    break;
            }
        }

        protected override void AttackStarted(Unit unit) {
            // The pistol needs no strike point; it only signals visualizer channel 1.
            if (activeAttackType == ActiveAttackType.Pistol) {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(1, secondaryTarget.unitVisualizer);
                return;
            }

            // By default, the random scatter reaches up to half the target's radius. For a castle,
            // the aim first moves toward Y = 0 by that half radius, and the scatter shrinks to a
            // quarter. For example, spRadius 2000 at Y 5000 aims at Y 4000 with scatter up to 500.
            Vector2Fixed airStrikeTargetPosition = currentTarget.Position;
            int airStrikeOffsetRange = (int)currentTarget.spRadius / 2;

            if(currentTarget.unitStatsModifier.unitStats.lifeStat.isCastle) {
                if(airStrikeTargetPosition.Y > 0) {
                    airStrikeTargetPosition.Y -= airStrikeOffsetRange;
                } else {
                    airStrikeTargetPosition.Y += airStrikeOffsetRange;
                }
                airStrikeOffsetRange = (int)currentTarget.spRadius / 4;
            }

            // Both draws come from the simulation's shared random system. Adding, removing or
            // reordering draws changes the sequence that every later consumer sees.
            int radiusOffset = unit.gameSimulationContext.randomSystem.genrand_intToN(airStrikeOffsetRange);
            int angle = unit.gameSimulationContext.randomSystem.genrand_intToN(360);
            Vector2Fixed offset = Vector2Fixed.Zero;
            offset.X += radiusOffset * Trig.Cos(angle) / 1000;
            offset.Y += radiusOffset * Trig.Sin(angle) / 1000;

            nextAirStrikePosition = airStrikeTargetPosition + offset;

            // Start the actual air strike attack here.
            (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, currentTarget.unitVisualizer);
        }

        protected override void AttackLaunched(Unit unit) {
            if (activeAttackType == ActiveAttackType.Pistol) {
                // The pistol spawns projectile 1 from the Radioman's position toward the secondary
                // target.
                unit.gameSimulationContext.projectileFactory.SpawnProjectile(1, unit, secondaryTarget,
                    unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(1, secondaryTarget.unitVisualizer);
                return;
            }

            // Spawn air strike card here.
            if(currentTarget.unitStatsModifier.unitStats.lifeStat.isBuilding) {
                ArtilleryBarrageCard bombingRunCard = new ArtilleryBarrageCard();
                bombingRunCard.Initialize(unit.gameSimulationContext, unit.playerIndex, nextAirStrikePosition, bombingRunStats);
            } else if (currentTarget.unitStatsModifier.unitStats.lifeStat.isTitan) {
                ArtilleryBarrageCard artilleryCard = new ArtilleryBarrageCard();
                artilleryCard.Initialize(unit.gameSimulationContext, unit.playerIndex, nextAirStrikePosition, artilleryStats);
            } else {
                StrafingRunCard strafingRunCard = new StrafingRunCard();
                strafingRunCard.Initialize(unit.gameSimulationContext, unit.playerIndex, nextAirStrikePosition, strafingRunStats);
            }

            (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
        }

        protected override void AttackFinished(Unit unit) {
            // Nothing to do here.
        }

        protected override void AttackInterrupted(Unit unit) {
            // The interrupt is sent on the visualizer channel of the mode in progress.
            if(activeAttackType == ActiveAttackType.AirSupport) {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(0);
            } else {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(1);
            }
        }

        public override void KilledEnemy(Unit unit, Unit enemyUnit) {
            // Nothing to do here.
        }

        public override void UnitDied(Unit unit, Unit deadUnit) {
            // Nothing to do here.
        }

        public override void HandleHealthChange(Unit unit) {
            // Nothing to do here.
        }
    }
}
