/*
 * Keeps per-player lists of live units, together with unit counts and titan counts, indexed by
 * player index and sized by GameConstants.playerCount. Initialize must run before any other call.
 * The four public notifications all funnel into Add and Remove: creation and joining a team add,
 * while destruction and leaving a team remove. A team change is therefore a remove followed by an
 * add under the new player index.
 */
using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The live units of each player, buildings included, in the order they entered play. Units
    /// of no player (team other than 0 or 1) are not tracked.
    /// </summary>
    public class UnitTracker
    {
        private GameSimulationContext gameSimulationContext;

        public List<Unit>[] activePlayerUnits;
        public int[] activePlayerUnitCount;
        public int[] activePlayerTitanCount;

        public void Initialize(GameSimulationContext gameSimulationContext)
        {
            this.gameSimulationContext = gameSimulationContext;
            activePlayerUnits = new List<Unit>[GameConstants.playerCount];
            activePlayerUnitCount = new int[GameConstants.playerCount];
            activePlayerTitanCount = new int[GameConstants.playerCount];
            for (int i = 0; i < GameConstants.playerCount; i++)
            {
                activePlayerUnits[i] = new List<Unit>();
            }
        }

        public void UnitCreated(Unit unit)
        {
            Add(unit);
        }

        public void UnitDestroyed(Unit unit)
        {
            Remove(unit);
        }

        public void UnitRemovedForTeamChange(Unit unit)
        {
            Remove(unit);
        }

        public void UnitAddedForTeamChange(Unit unit)
        {
            Add(unit);
        }

        private void Add(Unit unit)
        {
            int playerIndex = unit.playerIndex;
            // Out-of-range player indexes are ignored. The Contains check keeps a repeated add
            // from counting a unit twice, at a cost linear in that player's unit count.
            if (playerIndex < 0 || playerIndex >= GameConstants.playerCount || activePlayerUnits[playerIndex].Contains(unit))
            {
                return;
            }
            activePlayerUnits[playerIndex].Add(unit);
            // Copied from the list length rather than incremented, so it cannot drift from the
            // list.
            activePlayerUnitCount[playerIndex] = activePlayerUnits[playerIndex].Count;
            // Titan status is read again on removal, so the titan count stays balanced only while
            // the flag is unchanged between add and remove.
            if (unit.unitStatsModifier.lifeStat.isTitan)
            {
                activePlayerTitanCount[playerIndex]++;
            }
        }

        private void Remove(Unit unit)
        {
            // Searches every player's list instead of trusting unit.playerIndex, so a unit is
            // found even after its index changed. A unit in no list changes nothing.
            for (int i = 0; i < GameConstants.playerCount; i++)
            {
                if (activePlayerUnits[i].Remove(unit))
                {
                    activePlayerUnitCount[i] = activePlayerUnits[i].Count;
                    if (unit.unitStatsModifier.lifeStat.isTitan)
                    {
                        activePlayerTitanCount[i]--;
                    }
                }
            }
        }
    }
}
