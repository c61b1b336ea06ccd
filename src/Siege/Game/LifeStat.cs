/*
 * Reads a unit's health, kind flags and spawn-entry values for its level, plus a mana value that
 * the caller supplies rather than the rule. maxHealth, isBuilding and isTitan are required keys;
 * every other key is optional and leaves its field at false or 0 when absent. maxHealth and the
 * castle, tower and mana-tower flags are not readonly, so code holding the stat can change them
 * later.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class LifeStat
    {
        public long maxHealth;
        public readonly bool isBuilding;
        public readonly bool isTitan;
        public readonly long enterPlayfieldMilliseconds;
        public readonly long enterPlayfieldMaxOffset;
        public readonly bool noAvoidanceOnSpawn;
		public bool isCastle;
        public bool isTower;
        public bool isManaTower;
        /// <summary>
        /// Stored exactly as passed in; DecayingLifeStat forwards its own argument here unchanged.
        /// </summary>
        public readonly int milliManaValue;

        public LifeStat(UnitRule rule, UnitStats stats, int milliManaValue)
        {
            maxHealth = rule.Stats["maxHealth"][stats.level];
            // A nonzero table entry becomes true and 0 becomes false, and every flag below uses
            // the same conversion.
            isBuilding = (rule.Stats["isBuilding"][stats.level] == 0) ? false : true;
            isTitan = (rule.Stats["isTitan"][stats.level] == 0) ? false : true;
            if (rule.Stats.ContainsKey("enterPlayfieldMilliseconds")) {
                enterPlayfieldMilliseconds = rule.Stats["enterPlayfieldMilliseconds"][stats.level];
            }
            if (rule.Stats.ContainsKey("enterPlayfieldMaxOffset")) {
                enterPlayfieldMaxOffset = rule.Stats["enterPlayfieldMaxOffset"][stats.level];
            }
            if (rule.Stats.ContainsKey("noAvoidanceOnSpawn")) {
                noAvoidanceOnSpawn = (rule.Stats["noAvoidanceOnSpawn"][stats.level] == 0) ? false : true;
            }
			if (rule.Stats.ContainsKey("isCastle")) {
				isCastle = (rule.Stats["isCastle"][stats.level] == 0) ? false : true;
			}
            if (rule.Stats.ContainsKey("isTower"))
            {
                isTower = (rule.Stats["isTower"][stats.level] == 0) ? false : true;
            }
            if (rule.Stats.ContainsKey("isManaTower"))
            {
                isManaTower = (rule.Stats["isManaTower"][stats.level] == 0) ? false : true;
            }
            this.milliManaValue = milliManaValue;
        }
    }
}
