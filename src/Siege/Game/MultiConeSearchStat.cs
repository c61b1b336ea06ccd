/*
 * Reads a count of attacks and, for each attack, a minimum and maximum cone offset, using key
 * suffixes that start at 1, such as coneMinOffsets1.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class MultiConeSearchStat : TargetSearchStat
    {
        public readonly int numberOfAttacks;
        public readonly int[] coneMinOffsets;
        public readonly int[] coneMaxOffsets;

        public MultiConeSearchStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            // The count sizes both arrays; a count of 0 gives empty arrays and skips the loop.
            numberOfAttacks = rule.Stats["numberOfAttacks"][stats.level];

            coneMinOffsets = new int[numberOfAttacks];
            coneMaxOffsets = new int[numberOfAttacks];

            for (int i = 0; i < numberOfAttacks; i++)
            {
                var minOffsetsStatsStr = "coneMinOffsets" + ((int)(i + 1)).ToString();
                var maxOffsetsStatsStr = "coneMaxOffsets" + ((int)(i + 1)).ToString();

                // Both keys of a pair must exist, or entry i stays 0 in both arrays. For example,
                // with numberOfAttacks 2 and only the second pair defined, index 0 is (0, 0) and
                // index 1 holds the table values.
                if (rule.Stats.ContainsKey(minOffsetsStatsStr) && rule.Stats.ContainsKey(maxOffsetsStatsStr))
                {
                    coneMinOffsets[i] = rule.Stats[minOffsetsStatsStr][stats.level];
                    coneMaxOffsets[i] = rule.Stats[maxOffsetsStatsStr][stats.level];
                }
                
            }
        }
    }
}
