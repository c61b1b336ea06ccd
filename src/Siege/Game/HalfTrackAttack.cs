/*
 * Runs a half-track's melee attack while taking account of a DeliverUnitsEffect it may be carrying
 * out. TargetFound and OptionalTargetFound store a new target only outside an active swing, then
 * call TryToApproachTarget, which issues movement unless the target is already in range or a
 * delivery is under way. Attack uses the same search, approach, wind-up and recovery phases as
 * other attacks with single-attack stats. While a delivery is active and not returning, an
 * in-range target is attacked without stopping the unit. This class never sets deliveryEffect; it
 * only reads it and clears it.
 */
namespace Dalvodor.Siege.Game
{
    using Dalvodor.Lockstep.Math;
    using Dalvodor.Lockstep.SpatialSystem;

    public class HalfTrackAttack : MeleeAttack
    {
        /// <summary>
        /// Public and assigned by other code; TryToApproachTarget sets it to null once the delivery
        /// reaches Returning.
        /// </summary>
        public DeliverUnitsEffect deliveryEffect;

        public HalfTrackAttack()
        {
        }

        public override void Initialize(Unit unit)
        {
        }
        public override void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            // New targets are ignored during StartingAttack and FinishingAttack, so a swing in
            // progress finishes against its original target.
            if (currentAttackPhase == AttackPhase.NotAttacking || currentAttackPhase == AttackPhase.WaitingForTarget || currentAttackPhase == AttackPhase.ApproachingTarget)
            {
                currentTarget = targetUnit;
                TryToApproachTarget(unit, currentTarget);
                currentAttackPhase = AttackPhase.ApproachingTarget;
            }
        }

        public override void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            // Cleared before the phase check, so Attack can schedule another optional search even
            // if this result is ignored.
            optionalTargetSearchScheduled = false;
            if (currentAttackPhase == AttackPhase.NotAttacking || currentAttackPhase == AttackPhase.WaitingForTarget || currentAttackPhase == AttackPhase.ApproachingTarget)
            {
                currentTarget = targetUnit;
                TryToApproachTarget(unit, currentTarget);
                currentAttackPhase = AttackPhase.ApproachingTarget;
            }
        }

        private void TryToApproachTarget(Unit unit, Unit currentTarget)
        {
            //if the half track has a delivery effect (eg. currently holding gatekeepers), then only try to approach the target
            //if the half track is not going to be busy delivering.
            if (unit.doAvoidance && deliveryEffect != null)
            {
                // A returning delivery no longer blocks approach, and dropping the reference lets
                // later calls skip this check; any other status means the half-track is busy, so
                // no movement is issued.
                if (deliveryEffect.currentDeliveryStatus == DeliverUnitsEffect.DeliveryStatus.Returning)
                {
                    deliveryEffect = null;
                }
                else
                {
                    return;
                }
            }

            // Already in range: no movement is issued, and Attack starts the swing on its next
            // in-range tick.
            if (SpatialPartition.ValidObjectInRadius(
                unit.Position,
                (int)((unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackRange),
                currentTarget,
                unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
            {
                return;
            }
            unit.unitMovement.ApproachTarget(unit, currentTarget);
        }

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            switch (currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    // Only the current movement state is checked here, not the desired one.
                    if (unit.unitMovement.MovementState == MovementState.Immobilized)
                    {
                        return;
                    }
                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                    currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;
                case AttackPhase.WaitingForTarget:
                    break;
                case AttackPhase.ApproachingTarget:
                    // The first-attack delay accumulates and returns without attacking, including
                    // on the tick it completes.
                    if ((int)(unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration > 0 && !firstAttackDelayComplete)
                    {
                        firstAttackElapsedMilliseconds += elapsedMilliseconds;
                        if(firstAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration))
                        {
                            firstAttackDelayComplete = true;
                        }
                        return;
                    }

                    if (currentTarget == null || !currentTarget.Alive)
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                        currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    }
                    if(SpatialPartition.ValidObjectInRadius(
                        unit.Position,
                        (int)((unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackRange),
                        currentTarget,
                        unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                    {
                        // This check does not depend on doAvoidance. During an active delivery the
                        // swing starts without calling Stop, so the delivery movement is not
                        // halted.
                        if (deliveryEffect != null && deliveryEffect.currentDeliveryStatus != DeliverUnitsEffect.DeliveryStatus.Returning)
                        {
                            AttackStarted(unit);
                            currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            currentAttackPhase = AttackPhase.StartingAttack;
                        }
                        else if(unit.unitMovement.Stop(unit))
                        {
                            AttackStarted(unit);
                            currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            currentAttackPhase = AttackPhase.StartingAttack;
                        }
                    }
                    else if(!optionalTargetSearchScheduled)
                    {
                        // The flag blocks repeat scheduling while the unit stays out of range.
                        optionalTargetSearchScheduled = true;
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
                    }
                    break;
                case AttackPhase.StartingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    // The timer was seeded with the start tick's elapsed time, so the wind-up
                    // includes that tick.
                    if ( currentAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as SingleAttackStatModifier).durationUntilDamage) )
                    {
                        AttackLaunched(unit);
                        currentAttackPhase = AttackPhase.FinishingAttack;
                    }
                    break;
                case AttackPhase.FinishingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    // Measured from attack start because the timer runs on from the wind-up; it is
                    // zeroed only when the attack completes.
                    if (currentAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackDuration))
                    {
                        AttackFinished(unit);
                        currentAttackPhase = AttackPhase.ApproachingTarget;
                        currentAttackElapsedMilliseconds = 0;
                    }
                    break;
            }
        }
    }
}
