using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Handles the Super Heavy Tank unit's attack.
    /// </summary>
    public class SuperHeavyTankAttack : TankProjectileAttack {
        private enum ActiveAttackType {
            Light,
            Heavy
        }
        private ActiveAttackType activeAttackType;

        private SuperHeavyTankStat superHeavyTankStat;
        private long heavyAttackCooldownRemaining;

        /// <summary>
        /// Called when the UnitBehaviour is first initialized.
        /// Should be overridden by sub-classes that need to initialize things
        /// when unit initialized (so after unit has been created).
        /// </summary>
        public override void Initialize(Unit unit) {
            // Every tank starts on the light shell.
            activeAttackType = ActiveAttackType.Light;
            superHeavyTankStat = unit.unitStatsModifier.unitStats.titanStat as SuperHeavyTankStat;

            base.Initialize(unit);
        }

        /// <summary>
        /// Called when the attack has been started on the specified unit.
        /// </summary>
        public override void Attack(Unit unit, long elapsedMilliseconds) {
            // Counted down every tick before the base state machine so the cooldown runs in every
            // phase.
            heavyAttackCooldownRemaining -= elapsedMilliseconds;

            base.Attack(unit, elapsedMilliseconds);
        }

        /// <summary>
        /// Called when an attack is started.
        /// </summary>
        protected override void AttackStarted(Unit unit) {
            // Reset to Light each attack, so a heavy shell is only fired when the cooldown is over
            // and the target is a building, titan or capture-point occupant.
            activeAttackType = ActiveAttackType.Light;
            if(heavyAttackCooldownRemaining <= 0) {
                if (currentTarget.unitStatsModifier.lifeStat.isBuilding ||
                    currentTarget.unitStatsModifier.lifeStat.isTitan ||
                    TargetIsCapPointOccupant(currentTarget)) {
                    activeAttackType = ActiveAttackType.Heavy;
                    // Cooldown is charged at the start of a heavy attack, so an interrupted heavy
                    // shot still consumes it.
                    heavyAttackCooldownRemaining = superHeavyTankStat.heavyAttackCooldown;
                }
            }

            base.AttackStarted(unit);
        }

        /// <summary>
        /// Called when an attack is launched, normally at the end of the attack
        /// animation.
        /// </summary>
        protected override void AttackLaunched(Unit unit) {
            // If the target died during the wind-up, no shell is fired; a queued next target is
            // taken if alive, otherwise a new search starts.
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

            // Projectile and visual index 1 is the heavy shell, index 0 the light one.
            if(activeAttackType == ActiveAttackType.Heavy) {
                unit.gameSimulationContext.projectileFactory.SpawnProjectile(1,
                    unit, currentTarget,
                    unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(1, currentTarget.unitVisualizer);
            } else { 
                unit.gameSimulationContext.projectileFactory.SpawnProjectile(0, unit, currentTarget,
                    unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
            }

            if(!optionalTargetSearchScheduled) {
                optionalTargetSearchScheduled = true;
                unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
            }
        }

        /// <summary>
        /// Called when an attack is interrupted.
        /// </summary>
        protected override void AttackInterrupted(Unit unit) {
            base.AttackInterrupted(unit);
        }

        /// <summary>
        /// Lets other code pick the heavy projectile while the heavy attack is active.
        /// </summary>
        public bool UseHeavyProjectile() {
            return activeAttackType == ActiveAttackType.Heavy;
        }

        private bool TargetIsCapPointOccupant(Unit target) {
            CapturePointUnitEffect capturePointUnitEffect = target.GetUnitEffect<CapturePointUnitEffect>();
            if(capturePointUnitEffect != null && capturePointUnitEffect.occupyingPoint) {
                return true;
            }
            return false;
        }
    }
}
