/*
 * Gives one unit two attacks: a ranged attack in slot 0 and a melee attack in slot 1 of the
 * multi-attack stat arrays. Attack approaches until the target is inside attackRanges[0] and the
 * unit stops. AttackStarted then picks melee if the target is also within attackRanges[1],
 * otherwise ranged. That choice fixes the wind-up and recovery timings and what AttackLaunched
 * does: a direct MultipleDamage hit for melee, a projectile for ranged. Visual indices are
 * literal: 1 for melee, 0 for ranged.
 */
namespace Dalvodor.Siege.Game
{
    using Dalvodor.Lockstep.Math;
    using Dalvodor.Lockstep.SpatialSystem;

    public class MeleeAndRangedAttack : BaseAttack
    {
        enum ActiveAttackType { Melee, Ranged }
        /// <summary>
        /// Set at the start of each attack in AttackStarted and read in the timing phases and
        /// AttackLaunched; it starts as Melee, the enum's zero value.
        /// </summary>
        ActiveAttackType activeAttackType;

        public MeleeAndRangedAttack()
        {
        }

        public override void Initialize(Unit unit)
        {
        }

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            switch (currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    // The search is held while the unit is immobilized or about to be; the phase
                    // stays put, so the check repeats each tick.
                    if (unit.unitMovement.MovementState == MovementState.Immobilized || unit.unitMovement.DesiredMovementState == MovementState.Immobilized)
                    {
                        return;
                    }
                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                    currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;
                case AttackPhase.WaitingForTarget:
                    break;
                case AttackPhase.ApproachingTarget:
                    // No first-attack delay is applied here; a lost or dead target goes straight
                    // back to search.
                    if (currentTarget == null || !currentTarget.Alive)
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                        currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    }
                    // Engagement always uses slot 0's range; slot 1's range only decides the
                    // attack type once the attack starts.
                    if(SpatialPartition.ValidObjectInRadius(
                        unit.Position,
                        (int)((unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[0]),
                        currentTarget,
                        unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                    {
                        // The attack starts only once Stop succeeds, and it is retried on later
                        // in-range ticks.
                        if(unit.unitMovement.Stop(unit))
                        {
                            AttackStarted(unit);
                            currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            currentAttackPhase = AttackPhase.StartingAttack;
                        }
                    }
                    else if(!optionalTargetSearchScheduled)
                    {
                        optionalTargetSearchScheduled = true;
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
                    }
                    break;
                case AttackPhase.StartingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    // Ranged and melee read their own delay slots (0 and 1). Since exactly one
                    // type is active, only one branch can fire.
                    if (activeAttackType == ActiveAttackType.Ranged && currentAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[0]) )
                    {
                        AttackLaunched(unit);
                        currentAttackPhase = AttackPhase.FinishingAttack;
                    }
                    else if(activeAttackType == ActiveAttackType.Melee && currentAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[1]) )
                    {
                        AttackLaunched(unit);
                        currentAttackPhase = AttackPhase.FinishingAttack;
                    }
                    break;
                case AttackPhase.FinishingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    // Recovery also runs on the timer seeded at attack start, so each duration
                    // counts from the start of the swing.
                    if (activeAttackType == ActiveAttackType.Ranged && currentAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[0]))
                    {
                        AttackFinished(unit);
                        currentAttackPhase = AttackPhase.ApproachingTarget;
                        currentAttackElapsedMilliseconds = 0;
                    }
                    else if (activeAttackType == ActiveAttackType.Melee && currentAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[1]))
                    {
                        AttackFinished(unit);
                        currentAttackPhase = AttackPhase.ApproachingTarget;
                        currentAttackElapsedMilliseconds = 0;
                    }
                    break;
            }
        }

        protected override void AttackStarted(Unit unit)
        {
            // The attack type is decided here, at start, and does not change even if the target
            // moves mid-swing.
            if(SpatialPartition.ValidObjectInRadius(
                unit.Position,
                (int)((unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[1]),
                currentTarget,
                unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
            {
                if (unit.unitVisualizer != null)
                {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(1, currentTarget.unitVisualizer);
                }
                activeAttackType = ActiveAttackType.Melee;
            }
            else
            {
                if (unit.unitVisualizer != null)
                {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, currentTarget.unitVisualizer);
                }
                activeAttackType = ActiveAttackType.Ranged;
            }
        }
        protected override void AttackLaunched(Unit unit)
        {
            // An "as" cast, so a visualizer without this interface is treated like a missing one
            // and only the visual is skipped.
            IUnitAttackVisualizer visualInterface = unit.unitVisualizer as IUnitAttackVisualizer;
            if (activeAttackType == ActiveAttackType.Melee)
            {
                (unit.unitDamage as MultipleDamage).ApplyDamage(1, unit, currentTarget);
                if (visualInterface != null)
                {
                    visualInterface.AttackHitTarget(1, currentTarget.unitVisualizer);
                }
            }
            else
            {
                // Ranged attacks spawn projectile type 0 from the unit's position at the stat's
                // projectile velocity.
                unit.gameSimulationContext.projectileFactory.SpawnProjectile(0, unit, currentTarget, (long)unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);
                if (visualInterface != null)
                {
                    visualInterface.AttackHitTarget(0, currentTarget.unitVisualizer);
                }
            }
        }
        protected override void AttackFinished(Unit unit)
        {
        }
        protected override void AttackInterrupted(Unit unit)
        {
            // The visual index depends on whether the target is a building, not on
            // activeAttackType: buildings get 1, other targets or no target get 0.
            if(currentTarget != null && currentTarget.unitStatsModifier.lifeStat.isBuilding)
            {
                if (unit.unitVisualizer != null)
                {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(1);
                }
            }
            else
            {
                if (unit.unitVisualizer != null)
                {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(0);
                }
            }
        }
        public override void KilledEnemy(Unit unit, Unit enemyUnit)
        {
            
        }
        public override void UnitDied(Unit unit, Unit deadUnit)
        {
        }

        public override void HandleHealthChange(Unit unit)
        {
        }
    }
}
