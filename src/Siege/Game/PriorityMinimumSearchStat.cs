/*
 * Adds an optional minimum search radius to the priority-search values read by the base; without
 * the key the field stays 0, while MinRangeSearchStat requires the key.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public class PriorityMinimumSearchStat : PriorityTargetSearchStat
	{
		public readonly long minimumSearchRadius;

        public PriorityMinimumSearchStat (UnitRule rule, UnitStats stats) : base(rule, stats)
		{
            if (rule.Stats.ContainsKey("minimumSearchRadius"))
            {
                minimumSearchRadius = rule.Stats["minimumSearchRadius"][stats.level];
            }
        }
    }
}
