/*
 * Copies numberOfAttacks as a plain int and builds one IntModifier per cone offset. Each array is
 * sized from the stat's array length, which the stat set to numberOfAttacks, so the lengths always
 * match.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class MultiConeSearchStatModifier : TargetSearchStatModifier
    {
        public int numberOfAttacks;
        public IntModifier[] coneMinOffsets;
        public IntModifier[] coneMaxOffsets;

        public MultiConeSearchStatModifier(MultiConeSearchStat stat) : base(stat)
        {
            numberOfAttacks = stat.numberOfAttacks;

            coneMinOffsets = new IntModifier[stat.coneMinOffsets.Length];
            for(int i=0; i<stat.coneMinOffsets.Length; i++)
            {
                coneMinOffsets[i] = new IntModifier(stat.coneMinOffsets[i]);
            }

            coneMaxOffsets = new IntModifier[stat.coneMaxOffsets.Length];
            for (int i = 0; i < stat.coneMaxOffsets.Length; i++)
            {
                coneMaxOffsets[i] = new IntModifier(stat.coneMaxOffsets[i]);
            }
        }
    }
}
