/*
 * Reads six required per-level values: how many targets to heal, how many healers per target, and
 * a retreat point with its offset and stop distance. The retreat coordinates are stored as raw
 * table numbers and are not mirrored by player index.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class HealerStat : TitanStat
    {
        public readonly int healTargetCount;
		public readonly int healersPerTarget;
        public readonly long retreatPointX;
        public readonly long retreatPointY;
        public readonly long retreatPointOffset;
        public readonly long retreatStopDistance;

        public HealerStat(UnitRule rule, UnitStats stats)
        {
            healTargetCount = rule.Stats["healTargetCount"][stats.level];
			healersPerTarget = rule.Stats["healersPerTarget"][stats.level];
			retreatPointX = rule.Stats["retreatPointX"][stats.level];
            retreatPointY = rule.Stats["retreatPointY"][stats.level];
            retreatPointOffset = rule.Stats["retreatPointOffset"][stats.level];
            retreatStopDistance = rule.Stats["retreatStopDistance"][stats.level];
        }
    }
}
