/*
 * Extends the projectile attack with a queued next target and special handling for capture point
 * targets. Optional searches replace the target while idle or approaching; otherwise they store it
 * in nextTarget. AttackLaunched or AttackFinished later promote that target if it is alive. Before
 * the base logic runs, Attack drops capture points that are neutral or already held by this
 * player's index. AttackStarted sets forceNoFacing unless faceTargetOnAttack is set. It is cleared
 * on a launch without a live target, on finish and on interrupt.
 */
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Handles the TankProjectile unit's attack.
    /// </summary>
    public class TankProjectileAttack : ProjectileAttack {
        /// <summary>
        /// When false, forceNoFacing is set for the duration of the attack.
        /// </summary>
        public bool faceTargetOnAttack;

        /// <summary>
        /// A target found mid-attack is held here and promoted only if it is still alive.
        /// </summary>
        protected Unit nextTarget;

        /// <summary>
        /// Called when an optional unit has been found due to a target search.
        /// </summary>
        /// <param name="unit">The unit to search for a target</param>
        /// <param name="targetUnit">The unit that has been found.</param>
        public override void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit) {
            // Cleared first, so another optional search can be scheduled regardless of the phase.
            optionalTargetSearchScheduled = false;
            if (currentAttackPhase == AttackPhase.NoState || currentAttackPhase == AttackPhase.WaitingForTarget ||
                currentAttackPhase == AttackPhase.ApproachingTarget) {
                currentTarget = targetUnit;
                // The unit approaches even when the target is already in range.
                unit.unitMovement.ApproachTarget(unit, currentTarget);
                currentAttackPhase = AttackPhase.ApproachingTarget;
            } else {
                nextTarget = targetUnit;
            }
        }

        /// <summary>
        /// Called when the attack has been started on the specified unit.
        /// </summary>
        public override void Attack(Unit unit, long elapsedMilliseconds) {
            // Check for stop distance attacks...
            if (currentAttackPhase == AttackPhase.ApproachingTarget && currentTarget != null) {
                // A capture point that is neutral (-1) or has a teamIndex equal to this unit's
                // playerIndex is no longer a target, so a new search starts.
                CapturePointEffect capturePointEffect = currentTarget.GetAlwaysUpdateEffect<CapturePointEffect>();
                if (capturePointEffect != null) {
                    if (capturePointEffect.teamIndex == -1 || capturePointEffect.teamIndex == unit.playerIndex) {
                        // Target is now invalid, search for more targets.
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                        currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    } else {
                        // The range check here uses the splash predicate rather than the
                        // verification predicate.
                        if (SpatialPartition.ValidObjectInRadius(unit.Position,
                            (int)(unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackRange,
                            currentTarget, unit.unitStatsModifier.targetSearchStat.splashTargetPredicate)) {
                            bool stopped = unit.unitMovement.Stop(unit);
                            // With attackWithoutStopping, the attack starts even when Stop fails.
                            if (stopped || attackWithoutStopping) {
                                AttackStarted(unit);

                                currentAttackElapsedMilliseconds = elapsedMilliseconds;
                                currentAttackPhase = AttackPhase.StartingAttack;
                                // Move on to StartingAttack now.
                                return;
                            }
                        } 
                    }
                }
            }
            // All other cases fall through to the base logic, including a capture point still out
            // of range.
            base.Attack(unit, elapsedMilliseconds);
        }

        protected override void AttackStarted(Unit unit) {
            if(!faceTargetOnAttack) {
                unit.unitMovement.forceNoFacing = true;
            }
            base.AttackStarted(unit);

            // Scheduling at the start lets a next target be queued while the attack plays out.
            if (!optionalTargetSearchScheduled) {
                optionalTargetSearchScheduled = true;
                unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
            }
        }

        protected override void AttackLaunched(Unit unit) {
            // If the target died during the wind-up, the queued target takes over or a new search
            // starts. Facing is released either way.
            if(currentTarget == null || !currentTarget.Alive) {
                if(nextTarget != null && nextTarget.Alive) {
                    currentTarget = nextTarget;
                    nextTarget = null;
                    currentAttackPhase = AttackPhase.ApproachingTarget;
                } else {
                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                    currentAttackPhase = AttackPhase.WaitingForTarget;
                }
                unit.unitMovement.forceNoFacing = false;
                return;
            }

            unit.gameSimulationContext.projectileFactory.SpawnProjectile(0, unit, currentTarget,
                unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);
            (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);

            if(!optionalTargetSearchScheduled) {
                optionalTargetSearchScheduled = true;
                unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
            }
        }

        /// <summary>
        /// Base is not called. If there is no live queued target, the phase is left unchanged here.
        /// </summary>
        protected override void AttackFinished(Unit unit) {
            unit.unitMovement.forceNoFacing = false;
            if(nextTarget != null && nextTarget.Alive) {
                currentTarget = nextTarget;
                nextTarget = null;
                currentAttackPhase = AttackPhase.ApproachingTarget;
            } 
        }

        protected override void AttackInterrupted(Unit unit) {
            unit.unitMovement.forceNoFacing = false;
            base.AttackInterrupted(unit);
        }
    }
}
