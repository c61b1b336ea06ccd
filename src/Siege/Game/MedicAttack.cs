/*
 * Runs a support unit that targets allies instead of enemies; with isMechanic it serves titans
 * only, otherwise non-titans. Attack applies damage slot 0 to an in-range ally checked with
 * allyVerificationPredicate, and searches again once the target is at full life. With no target it
 * falls back to a retreat position. SetRetreatPosition builds that position from the team's side,
 * the eligible ally nearest in Y to the default target, and a random offset fixed in Initialize.
 * Mechanics also register on their target's MechanicLimiterEffect, sized by healersPerTarget,
 * before the base class takes the new target.
 */
namespace Dalvodor.Siege.Game
{
    using System;
    using Dalvodor.Lockstep.Math;
    using Dalvodor.Lockstep.SpatialSystem;

    public class MedicAttack : BaseAttack
    {
        /// <summary>
        /// Read through an "as" cast in Initialize; Initialize and the retreat logic dereference
        /// it.
        /// </summary>
        public HealerStat healerStat { get; private set; }
        /// <summary>
        /// Its allyVerificationPredicate is used for the range check in Attack.
        /// </summary>
        public HealerSearchStatModifier healerSearchStat { get; private set; }
        /// <summary>
        /// Public switch between the titan-only mechanic mode and the non-titan mode, read in
        /// SetRetreatPosition, the target callbacks and Attack.
        /// </summary>
        public bool isMechanic;
        /// <summary>
        /// Recomputed only by SetRetreatPosition; Attack's no-target branch reuses whatever was
        /// computed last.
        /// </summary>
        Vector2Fixed retreatPosition;
        /// <summary>
        /// Drawn once per unit in Initialize and added to every computed retreat position, so each
        /// unit keeps its own spread.
        /// </summary>
        Vector2Fixed retreatPositionOffset;
        /// <summary>
        /// Stored squared and divided by 1000 to compare against LengthSquared. Example: a stat of
        /// 2000 becomes 2000 * 2000 / 1000 = 4000.
        /// </summary>
        long retreatStopDistance;

        public MedicAttack() 
        {
        }

        public override void Initialize(Unit unit)
        {
            healerStat = unit.unitStatsModifier.unitStats.titanStat as HealerStat;
            healerSearchStat = unit.unitStatsModifier.targetSearchStat as HealerSearchStatModifier;
            retreatPosition = Vector2Fixed.Zero;
            // Player 0 uses the negated retreat coordinates and any other player the positive
            // ones, mirroring the point between sides.
            retreatPosition.X = (unit.playerIndex == 0) ? -healerStat.retreatPointX : healerStat.retreatPointX;
            retreatPosition.Y = (unit.playerIndex == 0) ? -healerStat.retreatPointY : healerStat.retreatPointY;
            retreatPositionOffset = Vector2Fixed.Zero;
            // The radius is drawn below half of retreatPointOffset. Example: an offset of 200
            // calls genrand_intToN(100).
            int offsetRadius = unit.gameSimulationContext.randomSystem.genrand_intToN((int)healerStat.retreatPointOffset/2);
            int angleToSphere = unit.gameSimulationContext.randomSystem.genrand_intToN(360);
            // The Trig value times the radius is divided by 1000 to get coordinates, the same
            // scaling used for the grenade scatter.
            retreatPositionOffset.X += (offsetRadius * Trig.Cos(angleToSphere)) / 1000;
            retreatPositionOffset.Y += (offsetRadius * Trig.Sin(angleToSphere)) / 1000;
            // Initialize leaves retreatPositionOffset out of retreatPosition; the offset is added
            // only in SetRetreatPosition.
            retreatStopDistance = (healerStat.retreatStopDistance * healerStat.retreatStopDistance) / 1000;
        }

        void SetRetreatPosition(Unit unit)
        {
            // Starting at int.MaxValue lets the first eligible ally win the comparison.
            long closestAllyDistance = int.MaxValue;
            Unit closestAlly = null;
            foreach (Unit allyUnit in unit.gameSimulationContext.unitTracker.activePlayerUnits[unit.playerIndex])
            {
                // Buildings are skipped, mechanics consider only titans and other units only
                // non-titans, and units sharing this unit's unitId (including itself) are
                // excluded.
                if (allyUnit.unitStatsModifier.lifeStat.isBuilding)
                {
                    continue;
                }
                if (isMechanic && !allyUnit.unitStatsModifier.lifeStat.isTitan)
                {
                    continue;
                }
                if (!isMechanic && allyUnit.unitStatsModifier.lifeStat.isTitan)
                {
                    continue;
                }
                if(allyUnit.unitStatsModifier.unitStats.unitId == unit.unitStatsModifier.unitStats.unitId)
                {
                    continue;
                }
                // Only the Y difference to this unit's default target counts. Example: with the
                // default target at Y 1000, allies at Y 700 and 900 give distances 300 and 100, so
                // the ally at 900 is chosen.
                long distance = System.Math.Abs(allyUnit.Position.Y - unit.GetDefaultTarget().Position.Y);
                if (distance < closestAllyDistance)
                {
                    closestAlly = allyUnit;
                    closestAllyDistance = distance;
                }
            }

            // When the chosen ally is within retreatPointY of the centre line, the unit retreats
            // to X 0, retreatPointOffset behind the ally in Y. Example: player 0, ally at Y 300,
            // offset 200 gives Y 100. Otherwise it uses the mirrored fixed retreat point.
            if (closestAlly != null && System.Math.Abs(closestAlly.Position.Y) < healerStat.retreatPointY)
            {
                retreatPosition.X = 0;
                retreatPosition.Y = (unit.playerIndex == 0) ? closestAlly.Position.Y - healerStat.retreatPointOffset : closestAlly.Position.Y + healerStat.retreatPointOffset;
            }
            else
            {
                retreatPosition.X = (unit.playerIndex == 0) ? -healerStat.retreatPointX : healerStat.retreatPointX;
                retreatPosition.Y = (unit.playerIndex == 0) ? -healerStat.retreatPointY : healerStat.retreatPointY;
            }
            // The per-unit offset is added in both cases.
            retreatPosition += retreatPositionOffset;
        }

        void GoToRetreatPosition(Unit unit)
        {
            SetRetreatPosition(unit);
            // The squared distance is compared against the pre-squared threshold, so no square
            // root is needed.
            if ((retreatPosition - unit.Position).LengthSquared <= retreatStopDistance)
            {
                unit.unitMovement.Stop(unit);
            }
            else
            {
                unit.unitMovement.ApproachPosition(unit, retreatPosition);
            }
        }

        public override void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            // A null result means no ally needs this unit. It retreats and sets ApproachingTarget
            // with a null target, so Attack's no-target branch schedules a new search on the next
            // tick.
            if (targetUnit == null)
            {
                GoToRetreatPosition(unit);
                currentTarget = targetUnit;
                currentAttackPhase = AttackPhase.ApproachingTarget;
                return;
            }
            if(isMechanic)
            {
                // Limiters are updated before base.TargetFound replaces currentTarget, so the
                // previous target is still at hand to be unregistered from.
                UpdateMechanicLimiters(unit, targetUnit);
            }


            base.TargetFound(unit, targetIndex, targetUnit);
        }
        public override void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            if (targetUnit == null && currentTarget != null && currentTarget.Alive)
            {
                // No alternative was found, so the current target is kept.
                base.OptionalTargetFound(unit, targetIndex, targetUnit);
                return;
            }
            // Reached when no alternative was found and the current target is gone or dead, so the
            // unit retreats exactly as in TargetFound.
            if (targetUnit == null)
            {
                GoToRetreatPosition(unit);
                currentTarget = targetUnit;
                currentAttackPhase = AttackPhase.ApproachingTarget;
                return;
            }

            if(isMechanic)
            {
                UpdateMechanicLimiters(unit, targetUnit);
            }


            base.OptionalTargetFound(unit, targetIndex, targetUnit);
        }

        void UpdateMechanicLimiters(Unit unit, Unit targetUnit)
        {
            // Limiters change only in the phases where a new target can be taken, so a mechanic
            // mid-swing stays registered on its current target.
            if (currentAttackPhase == AttackPhase.NotAttacking || currentAttackPhase == AttackPhase.WaitingForTarget || currentAttackPhase == AttackPhase.ApproachingTarget)
            {
                if (currentTarget != null)
                {
                    // Unregisters from the old target first. If the new target is the same unit,
                    // the mechanic is removed and then added back.
                    MechanicLimiterEffect previousLimiterEffect = currentTarget.GetUnitEffect<MechanicLimiterEffect>();
                    if (previousLimiterEffect != null)
                    {
                        previousLimiterEffect.RemoveMechanic(unit);
                    }
                }
                MechanicLimiterEffect limiterEffect = targetUnit.GetUnitEffect<MechanicLimiterEffect>();
                if (limiterEffect == null)
                {
                    // The first mechanic to claim a target creates its limiter, with a slot array
                    // sized to healersPerTarget; later mechanics share it.
                    limiterEffect = new MechanicLimiterEffect();
                    limiterEffect.mechanics = new Unit[healerStat.healersPerTarget];
                    targetUnit.AddEffect(limiterEffect);
                }
                limiterEffect.AddMechanic(unit);
            }
        }

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            switch (currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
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
                    if ((int)(unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration > 0 && !firstAttackDelayComplete)
                    {
                        firstAttackElapsedMilliseconds += elapsedMilliseconds;
                        if(firstAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration))
                        {
                            firstAttackDelayComplete = true;
                        }
                        return;
                    }

                    // A mechanic drops a target whose DeliverUnitsEffect is returning, treating it
                    // like a lost target.
                    bool isReturning = false;
                    if(isMechanic && currentTarget != null)
                    {
                        DeliverUnitsEffect deliverEffect = currentTarget.GetUnitEffect<DeliverUnitsEffect>();
                        if(deliverEffect != null && deliverEffect.currentDeliveryStatus == DeliverUnitsEffect.DeliveryStatus.Returning)
                        {
                            isReturning = true;
                        }
                    }

                    if (currentTarget == null || !currentTarget.Alive || isReturning)
                    {
                        // Uses the stored retreatPosition without recomputing it, then schedules a
                        // fresh search in the same tick.
                        if ((retreatPosition - unit.Position).LengthSquared <= retreatStopDistance)
                        {
                            unit.unitMovement.Stop(unit);
                        }
                        else
                        {
                            unit.unitMovement.ApproachPosition(unit, retreatPosition);
                        }

                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                        currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    }

                    // A life fraction of 1000 or more counts as full. Example: 1000 out of 1000
                    // ends work on this ally and starts a new search.
                    if (currentTarget.unitLife.currentLifeFraction >= 1000)
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                        currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    }
                    if(SpatialPartition.ValidObjectInRadius(
                        unit.Position,
                        (int)((unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackRange),
                        currentTarget,
                        healerSearchStat.allyVerificationPredicate))
                    {
                        // Stop must succeed before the attack starts; if it returns false, the
                        // in-range check repeats next tick.
                        if (unit.unitMovement.Stop(unit))
                        {
                            AttackStarted(unit);
                            currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            currentAttackPhase = AttackPhase.StartingAttack;
                        }
                    }
                    else
                    {
                        // Only units with SeekOther chase an out-of-range ally themselves; others
                        // rely on the optional search to find a closer one.
                        if(unit.SeekBehavior == Dalvodor.Lockstep.Unit.GameUnit.SeekBehaviors.SeekOther)
                        {
                            unit.unitMovement.ApproachTarget(unit, currentTarget);
                        }
                        if(!optionalTargetSearchScheduled)
                        {
                            optionalTargetSearchScheduled = true;
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
                        }
                    }
                    break;
                case AttackPhase.StartingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    if ( currentAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as SingleAttackStatModifier).durationUntilDamage) )
                    {
                        AttackLaunched(unit);
                        currentAttackPhase = AttackPhase.FinishingAttack;
                    }
                    break;
                case AttackPhase.FinishingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    if (currentAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackDuration))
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
            (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, currentTarget.unitVisualizer);
        }
        protected override void AttackLaunched(Unit unit)
        {
            // Damage slot 0 is applied to the ally before the hit visual; the visual call is
            // skipped when the unit has no visualizer.
            unit.unitDamage.ApplyDamage(0, unit, currentTarget);
            if(unit!=null && unit.unitVisualizer!=null)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
            }
        }
        protected override void AttackFinished(Unit unit)
        {
        }
        protected override void AttackInterrupted(Unit unit)
        {
            (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(0);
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
