/*
 * Drives one unit's side of capturing: finding the nearest capture point it may join, walking to
 * it, taking a slot and collecting the point's bonuses. Each update, an occupant re-syncs its
 * damage divisor and range multiplier with the point and holds its slot spot; a non-occupant drops
 * the point for a closer attack target, joins within 400, abandons a hostile or full point, or
 * keeps walking, then SearchForCapturePoint may switch to a closer point. The point calls
 * LeaveCapturePoint when it removes or evicts the unit, undoing the bonuses. EffectAdded must run
 * first, as it caches the context and movement.
 */
using System;
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class CapturePointUnitEffect : IUnitEffect
    {
        /// <summary>
        /// When false, UpdateEffect returns at once, so the unit neither searches nor holds a
        /// point.
        /// </summary>
        public bool active = true;
        /// <summary>
        /// Slot index in the target point's occupants and occupantPositions, set by
        /// CapturePointEffect.AddOccupant.
        /// </summary>
        public int occupantId;
        /// <summary>
        /// Recomputed each update; Deactivate uses the value from the last update to decide whether
        /// to leave the slot.
        /// </summary>
        public bool occupyingPoint;
        public bool canReplace = true;
        /// <summary>
        /// Read by the point when choosing an occupant to evict; LeaveCapturePoint resets it to
        /// false.
        /// </summary>
        public bool canBeReplaced = false;
        public Unit currentTargetPoint;
        /// <summary>
        /// Read by the point to rank approachers: 0 while occupying, long.MaxValue with no target,
        /// otherwise the last measured distance.
        /// </summary>
        public long currentTargetPointDistance = long.MaxValue;
        /// <summary>
        /// Damage divisor currently added to the unit, kept so exactly that amount can be
        /// subtracted later.
        /// </summary>
        public int currentDamageBonus;
        public int currentRangeIncreaseMultiplier;
        public bool useHighestDamageBonus;
        /// <summary>
        /// Upper limit on the point's damage bonus; at 0 no divisor is added unless
        /// useHighestDamageBonus is set.
        /// </summary>
        public int capturePointDefenseMin;

        public IUnitEffectVisualizer visualizer;

        private GameSimulationContext context;
        /// <summary>
        /// Expected to be an InfantryWalkMovement; the as-cast in EffectAdded leaves it null
        /// otherwise, and the methods here use it without checking.
        /// </summary>
        private InfantryWalkMovement unitMovement;

        //=======================================================================================
        //Methods
        //=======================================================================================

        public void Activate()
        {
            active = true;
        }

        public void Deactivate(Unit unit)
        {
            active = false;
            // Leaving as occupant goes through RemoveOccupant, which calls LeaveCapturePoint and
            // clears currentTargetPoint, so the approaching check below then finds no target.
            if (occupyingPoint)
            {
                currentTargetPoint.GetAlwaysUpdateEffect<CapturePointEffect>().RemoveOccupant(unit);
            }

            if (currentTargetPoint != null)
            {
                CapturePointEffect capturePointEffect = currentTargetPoint.GetAlwaysUpdateEffect<CapturePointEffect>(); if (capturePointEffect != null)
                {
                    capturePointEffect.RemoveApproachingUnit(unit);
                }
            }
            currentTargetPoint = null;

            // Movement goes back to the default layer only if it was still walking to a point.
            if (unitMovement.approachingCapturePoint)
            {
                unitMovement.StopApproachingCapturePoint();
                unit.MoveToDefaultLayer();
            }
        }

        public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            if (!active)
            {
                return true;
            }

            // The visualizer is created on the first active update rather than in EffectAdded.
            if (visualizer == null)
            {
                visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.CapturePointUnit, unit);
            }

            // Reset each update and set again only while the point still lists this unit.
            occupyingPoint = false;
            if (currentTargetPoint != null)
            {
                CapturePointEffect capturePointEffect = currentTargetPoint.GetAlwaysUpdateEffect<CapturePointEffect>();
                if (capturePointEffect.HasOccupant(unit))
                {
                    occupyingPoint = true;

                    //damage bonus
                    long damageBonus = capturePointEffect.currentDamageBonus;
                    // Caps the point's bonus: a point bonus of 500 with capturePointDefenseMin 300
                    // gives 300; useHighestDamageBonus then overrides it with the point's maximum.
                    damageBonus = Math.Min(damageBonus, capturePointDefenseMin);

                    if (useHighestDamageBonus)
                    {
                        damageBonus = capturePointEffect.damageTakenMultiplierDecreaseMax;
                    }

                    // The divisor is swapped only when the value changes and is positive; the old
                    // one is subtracted first, so only one is applied at a time.
                    if (damageBonus > 0 && currentDamageBonus != damageBonus)
                    {
                        if (currentDamageBonus > 0)
                        {
                            unit.unitLife.SubtractDamageDivisor(currentDamageBonus);
                        }
                        currentDamageBonus = (int)damageBonus;
                        unit.unitLife.AddDamageDivisor(currentDamageBonus);
                    }

                    // Same swap for the attack range multiplier, so a change on the point reaches
                    // the unit on its next update.
                    if (currentRangeIncreaseMultiplier != capturePointEffect.rangeIncreaseMultplier)
                    {
                        if (currentRangeIncreaseMultiplier > 0)
                        {
                            unit.unitStatsModifier.attackStat.attackRange.SubtractMultiplier(currentRangeIncreaseMultiplier);
                        }
                        currentRangeIncreaseMultiplier = capturePointEffect.rangeIncreaseMultplier;
                        unit.unitStatsModifier.attackStat.attackRange.AddMutiplier(currentRangeIncreaseMultiplier);
                    }

                    // Within 100 of its slot by the DnD-style distance the unit stops; otherwise
                    // it keeps walking to the slot.
                    if (SpatialPartition.GetDnDStyleDistance(unit.Position - capturePointEffect.occupantPositions[occupantId]) < 100)
                    {
                        unitMovement.Stop(unit);
                    }
                    else
                    {
                        unitMovement.ApproachCapturePointPosition(unit, capturePointEffect.occupantPositions[occupantId]);
                    }

                    // Zero ranks this unit as already there when the point compares approacher
                    // distances.
                    currentTargetPointDistance = 0;
                    return true;
                }

                //if within a certain range, attempt to add as occupant
                long distance = SpatialPartition.GetDistanceBetweenObjects(unit, currentTargetPoint);
                long extraDistance = 0;
                // An attack target closer than the point wins: the unit stops heading for the
                // point, chases the target unless its seek behaviour is SeekOther, and leaves the
                // approaching list.
                if (unit.unitAttack.currentTarget != null)
                {
                    extraDistance = SpatialPartition.GetDistanceBetweenObjects(unit, unit.unitAttack.currentTarget);
                    if (extraDistance < distance)
                    {
                        //switch to attacking the unit closer
                        if (unitMovement.approachingCapturePoint)
                        {
                            unitMovement.StopApproachingCapturePoint();
                            unit.MoveToDefaultLayer();
                            if (unit.SeekBehavior != Dalvodor.Lockstep.Unit.GameUnit.SeekBehaviors.SeekOther)
                            {
                                unitMovement.ApproachTarget(unit, unit.unitAttack.currentTarget);
                            }
                        }
                        capturePointEffect.RemoveApproachingUnit(unit);
                        currentTargetPoint = null;
                        currentTargetPointDistance = long.MaxValue;
                        return true;
                    }
                }

                // Joining needs a neutral or friendly point and a distance below 400; a failed
                // AddOccupant, such as on a full point, falls through to the search below.
                bool emptyOrTeamControlled = capturePointEffect.teamIndex == GameConstants.TEAM_NONE || capturePointEffect.teamIndex == unit.playerIndex;
                if (distance < 400 && emptyOrTeamControlled)
                {
                    if (capturePointEffect.AddOccupant(currentTargetPoint, unit))
                    {
                        currentTargetPointDistance = 0;
                        unit.avoidanceSearchFlags = 16; //dont avoid capture point because we will "trample" over it
                        return true;
                    }
                }
                else if (!emptyOrTeamControlled || !capturePointEffect.HasAvailableSpace(unit, canReplace, distance))
                {
                    // A hostile point, or one without space for this unit, is dropped entirely.
                    capturePointEffect.RemoveApproachingUnit(unit);
                    currentTargetPointDistance = long.MaxValue;
                    currentTargetPoint = null;
                }
                else
                {
                    // Still approaching: the stored distance lets the point rank this unit against
                    // other approachers, and the search below may still switch to a closer point.
                    currentTargetPointDistance = distance;
                    unitMovement.ApproachCapturePointPosition(unit, currentTargetPoint.Position);
                }
            }                
                        
            // Runs after the branches above that do not return, so an approaching unit
            // re-evaluates every point on each update.
            SearchForCapturePoint(unit);

            return true;
        }

        public void EffectAdded(Unit unit)
        {
            context = unit.gameSimulationContext;
            unitMovement = unit.unitMovement as InfantryWalkMovement;
        }

        public void EffectRemoved(Unit unit)
        {
            //if on point, remove as occupant
            if (currentTargetPoint != null)
            {
                CapturePointEffect capturePointEffect = currentTargetPoint.GetAlwaysUpdateEffect<CapturePointEffect>();
                // Only an occupant is removed here; an approaching entry is left for the point's
                // own update to prune.
                if (capturePointEffect.HasOccupant(unit))
                {
                    capturePointEffect.RemoveOccupant(unit);
                    unitMovement.CancelImmobilized(unit);
                }

            }

            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }
        }

        private void SearchForCapturePoint(Unit unit)
        {
            // Picks the nearest point that is neutral or friendly and reports space; the current
            // target is not cleared first, so it stays when no point passes.
            long closestDistance = long.MaxValue;
            for (int i = 0; i < context.capturePoints.Count; i++)
            {
                CapturePointEffect capturePointEffect = context.capturePoints[i].GetAlwaysUpdateEffect<CapturePointEffect>();
                bool emptyOrTeamControlled = capturePointEffect.teamIndex == GameConstants.TEAM_NONE || capturePointEffect.teamIndex == unit.playerIndex;

                long distance = SpatialPartition.GetDnDStyleDistance(unit.Position - context.capturePoints[i].Position);
                if (distance < closestDistance && capturePointEffect.HasAvailableSpace(unit, canReplace, distance) && emptyOrTeamControlled)
                {
                    currentTargetPoint = context.capturePoints[i];
                    closestDistance = distance;
                }
            }

            // Registering again with the point already targeted does nothing, since
            // AddApproachingUnit ignores duplicates; after a switch the old point prunes this unit
            // itself because its currentTargetPoint no longer matches.
            if (currentTargetPoint != null)
            {
                CapturePointEffect capturePointEffect = currentTargetPoint.GetAlwaysUpdateEffect<CapturePointEffect>(); if (capturePointEffect != null)
                {
                    capturePointEffect.AddApproachingUnit(unit, closestDistance);
                    currentTargetPointDistance = closestDistance; 
                }
            }

            // With no point left, the walk toward one is stopped and the distance reset.
            if (currentTargetPoint == null && unitMovement.approachingCapturePoint)
            {
                currentTargetPointDistance = long.MaxValue;
                unitMovement.StopApproachingCapturePoint();
                unit.MoveToDefaultLayer();
            }
        }

        /// <summary>
        /// Called by CapturePointEffect on removal or eviction: clears the target and slot, stops
        /// the approach and subtracts exactly the divisor and multiplier recorded on this effect.
        /// </summary>
        public void LeaveCapturePoint(Unit unit)
        {
            occupantId = 0;
            occupyingPoint = false;
            canBeReplaced = false;
            currentTargetPoint = null;
            unitMovement.StopApproachingCapturePoint();
            unit.MoveToDefaultLayer();
            if (currentDamageBonus > 0)
            {
                unit.unitLife.SubtractDamageDivisor(currentDamageBonus);
                currentDamageBonus = 0;
            }

            if (currentRangeIncreaseMultiplier > 0)
            {
                unit.unitStatsModifier.attackStat.attackRange.SubtractMultiplier(currentRangeIncreaseMultiplier);
                currentRangeIncreaseMultiplier = 0;
            }
        }
    }
}
