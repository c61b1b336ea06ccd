/*
 * Applies damage in repeated ticks while a melee target stays inside a break range, instead of one
 * hit per swing. After the usual search and approach phases, the first tick lands at
 * durationUntilDamage. FinishingAttack then launches another tick every attackDuration while the
 * target is alive, within attackBreakRange and the unit stays stopped. If any of those fails, the
 * attack ends: a dead target or a failed Stop leads to a fresh target search, and a target out of
 * range sends the unit back to approach.
 */
namespace Dalvodor.Siege.Game
{
    using Dalvodor.Lockstep.Math;
    using Dalvodor.Lockstep.SpatialSystem;
    using UnityEngine;

    public class ContinuousAttack : MeleeAttack
    {
        /// <summary>
        /// Time since the last damage tick; it keeps any remainder past a tick so tick spacing does
        /// not drift with frame length.
        /// </summary>
        private long currentTickElapsedMilliseconds;

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            switch (this.currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    // Returning keeps the phase unchanged, so the search is retried on the next
                    // tick.
                    if (unit.unitMovement.MovementState == MovementState.Immobilized)
                    {
                        // Zero deadzone
                        return;
                    }

                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                    this.currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;
                case AttackPhase.WaitingForTarget:
                    // NoOp
                    break;
                case AttackPhase.ApproachingTarget:
                    if ((int)(unit.unitStatsModifier.attackStat as ContinuousAttackStatModifier).firstAttackDelayDuration > 0
                        && !this.firstAttackDelayComplete)
                    {
                        this.firstAttackElapsedMilliseconds += elapsedMilliseconds;
                        if (this.firstAttackElapsedMilliseconds >= (int)(unit.unitStatsModifier.attackStat as ContinuousAttackStatModifier).firstAttackDelayDuration)
                        {
                            this.firstAttackDelayComplete = true;
                        }
                        break;
                    }

                    if (this.currentTarget == null || !this.currentTarget.Alive)
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                        this.currentAttackPhase = AttackPhase.WaitingForTarget;
                        break;
                    }

                    // Starting needs the target inside attackRange; once the attack runs,
                    // FinishingAttack tests attackBreakRange instead.
                    if (SpatialPartition.ValidObjectInRadius(
                        unit.Position,
                        (int)(unit.unitStatsModifier.attackStat as ContinuousAttackStatModifier).attackRange,
                        this.currentTarget,
                        unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                    {
                        if (unit.unitMovement.Stop(unit))
                        {
                            this.AttackStarted(unit);

                            this.currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            this.currentAttackPhase = AttackPhase.StartingAttack;
                        }
                    }
                    else if (!this.optionalTargetSearchScheduled)
                    {
                        this.optionalTargetSearchScheduled = true;
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit);
                    }

                    break;
                case AttackPhase.StartingAttack:
                    this.currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    if (this.currentAttackElapsedMilliseconds >= (int)(unit.unitStatsModifier.attackStat as ContinuousAttackStatModifier).durationUntilDamage)
                    {
                        // The overshoot past durationUntilDamage seeds the tick counter; for
                        // example, 350 ms elapsed against a 300 ms wind-up starts the counter at
                        // 50.
                        this.currentTickElapsedMilliseconds = this.currentAttackElapsedMilliseconds - (int)(unit.unitStatsModifier.attackStat as ContinuousAttackStatModifier).durationUntilDamage;
                        this.AttackLaunched(unit);

                        this.currentAttackPhase = AttackPhase.FinishingAttack;
                    }

                    break;
                case AttackPhase.FinishingAttack:
                    // This phase has no end time of its own and lasts until the target dies,
                    // leaves attackBreakRange or Stop fails.
                    if (this.currentTarget == null || !this.currentTarget.Alive)
                    {
                        this.AttackFinished(unit);

                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                        this.currentAttackPhase = AttackPhase.WaitingForTarget;
                        this.currentAttackElapsedMilliseconds = 0;
                        this.currentTickElapsedMilliseconds = 0;
                    }
                    else if (SpatialPartition.ValidObjectInRadius(
                        unit.Position,
                        (long)(unit.unitStatsModifier.attackStat as ContinuousAttackStatModifier).attackBreakRange,
                        this.currentTarget,
                        unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                    {
                        if (unit.unitMovement.Stop(unit))
                        {
                            this.currentAttackElapsedMilliseconds += elapsedMilliseconds;
                            this.currentTickElapsedMilliseconds += elapsedMilliseconds;
                            int tickDuration = (int)(unit.unitStatsModifier.attackStat as ContinuousAttackStatModifier).attackDuration;
                            // A single tick can fire per frame, and subtracting keeps the
                            // remainder: with a 200 ms tick and the counter going from 50 to 230,
                            // one tick fires and 30 carries over.
                            if (this.currentTickElapsedMilliseconds >= tickDuration)
                            {
                                this.AttackLaunched(unit);
                                this.currentTickElapsedMilliseconds -= tickDuration;
                            }
                        }
                        else
                        {
                            this.AttackFinished(unit);

                            unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                            this.currentAttackPhase = AttackPhase.WaitingForTarget;
                            this.currentAttackElapsedMilliseconds = 0;
                            this.currentTickElapsedMilliseconds = 0;
                        }
                    }
                    else
                    {
                        // Out of break range the target is kept and the unit goes back to
                        // approach, with one optional search for something nearer.
                        this.AttackFinished(unit);

                        if (!this.optionalTargetSearchScheduled)
                        {
                            this.optionalTargetSearchScheduled = true;
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit);
                        }

                        this.currentAttackElapsedMilliseconds = 0;
                        this.currentTickElapsedMilliseconds = 0;
                        this.currentAttackPhase = AttackPhase.ApproachingTarget;
                    }

                    break;
            }
        }
    }
}
