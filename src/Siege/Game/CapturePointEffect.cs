/*
 * Runs a capture point: a fixed number of occupant slots, each with a standing spot spread along X
 * from the point, plus a list of units still walking toward it. The unit-side
 * CapturePointUnitEffect calls HasAvailableSpace, AddApproachingUnit and AddOccupant to claim
 * space, and RemoveOccupant or eviction from the approaching list calls back into its
 * LeaveCapturePoint. The first occupant sets the owning team, which rewrites the point's pathing
 * flags, converts any enhancement unit and refreshes play zones; the last one leaving resets it.
 * Each update drops dead occupants and stale approachers and recomputes the damage bonus that
 * occupants read. EffectAdded must run before the other calls, since it allocates the slot arrays
 * and stores the point unit.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class CapturePointEffect : IUnitEffect
    {
        /// <summary>
        /// Slot array sized by maxOccupants in EffectAdded; a null entry is a free slot, and each
        /// occupant's CapturePointUnitEffect.occupantId holds its index here.
        /// </summary>
        public Unit[] occupants;
        /// <summary>
        /// Standing spot for each slot, same index as occupants; computed once in EffectAdded from
        /// the point's position, so the spots do not follow a moved point.
        /// </summary>
        public Vector2Fixed[] occupantPositions;
        /// <summary>
        /// Read by occupants on each of their updates and applied to their attack range; a change
        /// here is swapped in on their next update.
        /// </summary>
        public int rangeIncreaseMultplier;

        /// <summary>
        /// Owning player; -1 at start and whenever UpdateEffect finds the point empty. Compared
        /// with an arriving unit's playerIndex to turn away the other team.
        /// </summary>
        public int teamIndex = -1;
        /// <summary>
        /// Must be set before EffectAdded, because the arrays are allocated with this length and
        /// every slot loop runs up to it.
        /// </summary>
        public int maxOccupants = 3;

        /// <summary>
        /// Recomputed every update from the point's life and armor; occupants read it and cap it
        /// with their own capturePointDefenseMin.
        /// </summary>
        public long currentDamageBonus;
        public int damageTakenMultiplierDecreaseMin = 200;
        public int damageTakenMultiplierDecreaseMax = 800;
        public IUnitEffectVisualizer visualizer;

        /// <summary>
        /// Units that have picked this point and are walking to it; they reserve capacity in
        /// HasAvailableSpace and are dropped once they occupy, die or retarget.
        /// </summary>
        private List<Unit> approachingUnits = new List<Unit>();


        /// <summary>
        /// Set in EffectAdded; SetTeamIndex writes the point's pathing flags and reaches the
        /// simulation context through it.
        /// </summary>
        public Unit _unit; //Tmp for ease of ReCheck
        //if team controlled
        public Unit enhancementUnit;


        //=======================================================================================
        //Effect methods
        //=======================================================================================

        public int GetOccupantCount()
        {
            // Counts filled slots; the other methods call this again each time rather than keeping
            // a cached count.
            int occupantCount = 0;
            for (int i = 0; i < maxOccupants; i++)
            {
                if (occupants[i] != null)
                {
                    occupantCount++;
                }
            }

            return occupantCount;
        }

        /// <summary>
        /// Counts occupants that allow replacement; every occupant must carry a
        /// CapturePointUnitEffect, since its result is used without a null check.
        /// </summary>
        public int GetReplaceableUnitCount()
        {
            int occupantCount = 0;
            for (int i = 0; i < maxOccupants; i++)
            {
                if (occupants[i] != null)
                {
                    CapturePointUnitEffect capturePointUnitEffect = occupants[i].GetUnitEffect<CapturePointUnitEffect>();
                    if (capturePointUnitEffect.canBeReplaced)
                    {
                        occupantCount++;
                    }

                }
            }

            return occupantCount;
        }
        
        public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            // Dead occupants are removed first; RemoveOccupant hands the slot back through
            // LeaveCapturePoint and resets the team once the point is empty.
            for (int i = 0; i < maxOccupants; i++)
            {
                if (occupants[i] != null && occupants[i].Alive == false)
                {
                    RemoveOccupant(occupants[i]);
                }
                
                // Checked inside the slot loop, so an empty point is set back to team -1 and its
                // base flags on every update, not only when an occupant leaves.
                if (GetOccupantCount() == 0)
                {
                    teamIndex = -1;
                    // Restores the point's base avoidance flags combined with a fixed value,
                    // replacing any team flag SetTeamIndex wrote.
                    unit.gameUnitObjectFlags = (int)unit.unitStatsModifier.spatialStat.avoidanceSearchFlags | 3;
                }
            }

            // Prunes approachers that lost the effect, died or now target another point; the unit
            // side can switch targets without telling this point, so this is where such entries
            // leave. The i-- re-reads the index the next entry shifted into.
            for (int i = 0; i < approachingUnits.Count; i++)
            {
                CapturePointUnitEffect capturePointUnitEffect = approachingUnits[i].GetUnitEffect<CapturePointUnitEffect>();
                if (capturePointUnitEffect == null || (capturePointUnitEffect.currentTargetPoint != unit)
                    || !approachingUnits[i].Alive)
                {
                    approachingUnits.RemoveAt(i);
                    i--;
                    continue;
                }
            }

            //increase damage bonus as health decreases
            long damageTakenMultiplierDecreaseRange = damageTakenMultiplierDecreaseMax - damageTakenMultiplierDecreaseMin;
            // The larger of the life and armor fractions scales the range on top of the minimum:
            // with the defaults 200 and 800 the range is 600, so a fraction of 500 gives 200 + 500
            // * 600 / 1000 = 500.
            currentDamageBonus = damageTakenMultiplierDecreaseMin + Math.Max(unit.unitLife.currentLifeFraction, unit.unitLife.currentArmorFraction)
                * (damageTakenMultiplierDecreaseRange) / 1000L;

            // The reference is cleared only for a dead unit that also has doAvoidance set;
            // otherwise it is kept.
            if (enhancementUnit != null && enhancementUnit.doAvoidance && enhancementUnit.Alive == false)
            {
                //enhancement destroyed
                enhancementUnit = null;
            }

            return true;
        }

        public void EffectAdded(Unit unit)
        {
            // Arrays are recreated here, so any earlier occupants are forgotten and maxOccupants
            // fixes their length from now on.
            occupants = new Unit[maxOccupants];
            occupantPositions = new Vector2Fixed[maxOccupants];

            // Slots are laid out 1000 apart along X and shifted by half the total width: with 3
            // slots the shift is 1500 and the offsets are -1500, -500 and 500.
            long multiplierFlankDistance = (maxOccupants * 1000L) / 2;
            for (int i = 0; i < maxOccupants; i++)
            {
                occupantPositions[i] = unit.Position + new Vector2Fixed(i * 1000L - multiplierFlankDistance, 0);
            }

            // SetTeamIndex ticks this visualizer without a null check, so it depends on this call
            // having run.
            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.CapturePoint, unit);
            _unit = unit;
        }

        public void EffectRemoved(Unit unit)
        {
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }
        }

        //=======================================================================================
        //Custom methods
        //=======================================================================================

        public bool AddOccupant(Unit unit, Unit newOccupant)
        {
            // A point held by a team refuses the other team; a neutral point accepts anyone.
            if (teamIndex != GameConstants.TEAM_NONE && teamIndex != newOccupant.playerIndex)
            {
                //occupied by enemy team
                return false;
            }

            //get empty or replaceable spot
            int occupantIndex = -1;
            // Picks the first empty slot, else the last replaceable one: the loop stops at an
            // empty slot but keeps overwriting on replaceable ones. With slots [replaceable,
            // fixed, empty] the empty slot 2 wins.
            for (int i = 0; i < maxOccupants; i++)
            {
                if (occupants[i] == null)
                {
                    occupantIndex = i;
                    break;
                }
                else if (occupants[i].GetUnitEffect<CapturePointUnitEffect>().canBeReplaced)
                {
                    occupantIndex = i;
                }
            }

            if (occupantIndex < 0)
            {
                //point full
                return false;
            }

            // A replaceable occupant is evicted through RemoveOccupant, which runs its
            // LeaveCapturePoint; if that empties the point, the team briefly becomes none and is
            // set again below.
            if (occupants[occupantIndex] != null && occupants[occupantIndex].GetUnitEffect<CapturePointUnitEffect>().canBeReplaced)
            {
                RemoveOccupant(occupants[occupantIndex]);
            }

            occupants[occupantIndex] = newOccupant;
            CapturePointUnitEffect newOccupantCapturePointUnitEffect = newOccupant.GetUnitEffect<CapturePointUnitEffect>();
            // The occupant uses this index to find its standing spot in occupantPositions.
            newOccupantCapturePointUnitEffect.occupantId = occupantIndex;

            if (teamIndex != newOccupant.playerIndex)
            {
                SetTeamIndex(newOccupant.playerIndex);
            }

            // An arrived unit no longer holds an approaching reservation.
            approachingUnits.Remove(newOccupant);

            return true;
        }

        private void SetTeamIndex(int newTeamIndex)
        {
            // Only a real change does work, so repeated calls with the same team neither refresh
            // play zones nor tick the visualizer.
            if (teamIndex != newTeamIndex)
            {
                int oldTeamIndex = teamIndex;
                //occupants for new team avoid the rest of their team
                if (newTeamIndex != GameConstants.TEAM_NONE)
                {
                    _unit.gameUnitObjectFlags &= ~GameConstants.PathingHandlerFlags.TeamFlagsMask;
                    // Team 0 gets the red team flag and any other team the blue one, on top of the
                    // point's base avoidance flags.
                    if (newTeamIndex == 0)
                    {
                        _unit.gameUnitObjectFlags = (int)_unit.unitStatsModifier.spatialStat.avoidanceSearchFlags | GameConstants.PathingHandlerFlags.redTeamUnit;
                    }
                    else
                    {
                        _unit.gameUnitObjectFlags = (int)_unit.unitStatsModifier.spatialStat.avoidanceSearchFlags | GameConstants.PathingHandlerFlags.blueTeamUnit;
                    }
                }

                // The enhancement unit is converted only when it is alive, the new team is not
                // negative and it currently belongs to another player.
                if (enhancementUnit != null && enhancementUnit.Alive
                    && newTeamIndex >= 0 && enhancementUnit.playerIndex != newTeamIndex)
                {
                    enhancementUnit.ChangeUnitTeam(newTeamIndex);
                }

                // teamIndex is assigned before the play zones are refreshed, so
                // UpdateTargetPlayZone already sees the new owner.
                teamIndex = newTeamIndex;

                // Both the losing and the gaining team get their play zone refreshed; the no-team
                // side is skipped.
                if (oldTeamIndex != GameConstants.TEAM_NONE)
                {
                    _unit.gameSimulationContext.UpdateTargetPlayZone(oldTeamIndex);
                }
                
                if (newTeamIndex != GameConstants.TEAM_NONE)
                {
                    _unit.gameSimulationContext.UpdateTargetPlayZone(newTeamIndex);
                }

                visualizer.TickEffect();
            }
        }

        public void RemoveOccupant(Unit occupant)
        {
            // Only the first matching slot is cleared; LeaveCapturePoint runs before the slot is
            // nulled and strips the unit's bonuses and target. A unit not found changes nothing
            // apart from the empty check below.
            for (int i = 0; i < maxOccupants; i++)
            {
                if (occupants[i] == occupant)
                {
                    occupants[i].GetUnitEffect<CapturePointUnitEffect>().LeaveCapturePoint(occupants[i]);
                    occupants[i] = null;
                    break;
                }
            }

            // The last occupant leaving returns the point to no team.
            if (GetOccupantCount() == 0)
            {
                SetTeamIndex(GameConstants.TEAM_NONE);
            }
        }

        public bool HasOccupant(Unit unit)
        {
            for (int i = 0; i < maxOccupants; i++)
            {
                if (occupants[i] == unit)
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasAvailableSpace(Unit unit, bool canReplace, long distance)
        {
            //check for replaceable spots
            if (canReplace)
            {
                // With canReplace, any replaceable occupant is enough, before team or capacity are
                // looked at.
                for (int i = 0; i < maxOccupants; i++)
                {
                    if (occupants[i] != null)
                    {
                        CapturePointUnitEffect capturePointUnitEffect = occupants[i].GetUnitEffect<CapturePointUnitEffect>();
                        if (capturePointUnitEffect.canBeReplaced)
                        {
                            return true;
                        }
                    }
                }
            }

            //already in approaching list
            if (approachingUnits.Contains(unit))
            {
                // A unit already counted as approaching only needs a friendly point and a free
                // occupant slot, since its reservation is already in the list; here the team comes
                // from unitStats.playerIndex.
                if (teamIndex != GameConstants.TEAM_NONE && unit.unitStatsModifier.unitStats.playerIndex != teamIndex)
                {
                    return false;
                }

                if (GetOccupantCount() >= maxOccupants)
                {
                    return false;
                }

                return true;
            }

            //check for units even farther away
            for (int i = 0; i < approachingUnits.Count; i++)
            {
                // If some approacher is farther away than this unit, that one can be displaced in
                // AddApproachingUnit, so only occupant capacity matters; the first such approacher
                // decides.
                CapturePointUnitEffect unitCapturePoint = approachingUnits[i].GetUnitEffect<CapturePointUnitEffect>();
                long approachDistance = unitCapturePoint.currentTargetPointDistance;
                if (approachDistance > distance)
                {
                    //unit has farther to go and would be replaced. is capture point full still?
                    return GetOccupantCount() < maxOccupants;
                }
            }

            //get occupantCount and size of approaching list
            if (GetOccupantCount() + approachingUnits.Count >= maxOccupants)
            {
                //capture point full
                return false;
            }

            //approaching unit is closer than approaching list units
            return true;
        }

        public void AddApproachingUnit(Unit unit, long distance)
        {
            // Duplicates are ignored. When the list is not empty and occupants plus approachers,
            // less replaceable occupants, reach capacity, the farthest approacher is evicted
            // first: with 3 slots, 1 fixed occupant and 2 approachers, 1 + 2 - 0 = 3 triggers it.
            if (!approachingUnits.Contains(unit))
            {
                //check for need to replace approaching units
                if (approachingUnits.Count > 0 &&
                    GetOccupantCount() + approachingUnits.Count - GetReplaceableUnitCount() >= maxOccupants)
                {
                    //approaching list is not enough to replace occupants
                    //check for a unit in the approaching that is farther away to replace
                    long longestApproachDistance = approachingUnits[0].GetUnitEffect<CapturePointUnitEffect>().currentTargetPointDistance;
                    // Strict greater-than keeps the earliest entry when distances tie.
                    int longestApproachIndex = 0;
                    for (int i = 1; i < approachingUnits.Count; i++)
                    {
                        long approachDistance = approachingUnits[i].GetUnitEffect<CapturePointUnitEffect>().currentTargetPointDistance;
                        if (approachDistance > longestApproachDistance)
                        {
                            longestApproachIndex = i;
                            longestApproachDistance = approachDistance;
                        }
                    }

                    // The evicted unit's LeaveCapturePoint clears its target, so it searches again
                    // on its next update; the new unit is added whatever its own distance.
                    approachingUnits[longestApproachIndex].GetUnitEffect<CapturePointUnitEffect>().LeaveCapturePoint(approachingUnits[longestApproachIndex]);
                    approachingUnits.RemoveAt(longestApproachIndex);
                }
                approachingUnits.Add(unit);
            }
        }

        public void RemoveApproachingUnit(Unit unit)
        {
            //have to check for contains bc it gets removed when the unit arrives
            approachingUnits.Remove(unit);
        }
    }
}
