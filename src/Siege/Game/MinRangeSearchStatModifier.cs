/*
 * Wraps the minimum search radius in a LongModifier alongside the target-search modifiers that the
 * base constructor builds.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class MinRangeSearchStatModifier : TargetSearchStatModifier
    {
        public LongModifier minimumSearchRadius;

        public MinRangeSearchStatModifier(MinRangeSearchStat stat) : base(stat)
        {
            minimumSearchRadius = new LongModifier(stat.minimumSearchRadius);
        }
    }
}
