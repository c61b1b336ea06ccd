/*
 * Adds minimum-range and capture-point rules in front of ProjectileAttack while a target is being
 * approached. A target inside the minimum search radius is dropped and searched for again. A
 * capture point that is neutral or already owned by this player is dropped too. An enemy-owned
 * capture point is attacked directly once it passes splashTargetPredicate within attack range and
 * the unit stops. Every other case falls through to base.Attack.
 */
namespace Dalvodor.Siege.Game
{
    using Dalvodor.Lockstep.Math;
    using Dalvodor.Lockstep.SpatialSystem;

    public class MinRangeProjectileAttack : ProjectileAttack
    {   
        public MinRangeProjectileAttack()
        {
        }

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            // The extra checks apply only while approaching an existing target; all other phases
            // go straight to the base.
            if(currentAttackPhase == AttackPhase.ApproachingTarget && currentTarget!=null)
            {
                //if the target is closer than the minimum range, don't attack it
                if(SpatialPartition.ValidObjectInRadius(
                    unit.Position,
                    (long)(unit.unitStatsModifier.targetSearchStat as PriorityMinimumSearchStatModifier).minimumSearchRadius,
                    currentTarget,
                    unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                {
                    // Too close: the target is abandoned and a new search is scheduled.
                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                    currentAttackPhase = AttackPhase.WaitingForTarget;
                    return;
                }
                else
                {
                    //dont try to attack a friendly owned target
                    CapturePointEffect capturePoint = currentTarget.GetAlwaysUpdateEffect<CapturePointEffect>();
                    if (capturePoint != null)
                    {
                        // A teamIndex of -1 or this unit's own index means the point is neutral or
                        // friendly, so it is dropped like a target that is too close.
                        if (capturePoint.teamIndex == -1 || capturePoint.teamIndex == unit.playerIndex)
                        {
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                            currentAttackPhase = AttackPhase.WaitingForTarget;
                            return;
                        }
                        // Stop is called only when the range check passes, because &&
                        // short-circuits. If either fails, control falls through to base.Attack.
                        if(SpatialPartition.ValidObjectInRadius(
                            unit.Position,
                            (int)((unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackRange),
                            currentTarget,
                            unit.unitStatsModifier.targetSearchStat.splashTargetPredicate) && unit.unitMovement.Stop(unit))
                        {
                            AttackStarted(unit);
                            currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            currentAttackPhase = AttackPhase.StartingAttack;
                            return;
                        }
                    }
                }
            }
            // Reached for non-capture-point targets outside the minimum radius, enemy capture
            // points not yet attacked, and every other phase.
            base.Attack(unit, elapsedMilliseconds);
        }
    }
}
