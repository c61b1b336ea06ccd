/*
 * Adds a required per-level minimum search radius to the target-search values read by the base;
 * PriorityMinimumSearchStat treats the same key as optional.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class MinRangeSearchStat : TargetSearchStat
    {
        public readonly long minimumSearchRadius;

        public MinRangeSearchStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            minimumSearchRadius = rule.Stats["minimumSearchRadius"][stats.level];
        }
    }
}
