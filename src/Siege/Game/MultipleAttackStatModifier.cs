/*
 * Builds the adjustable counterpart of MultipleAttackStat: a BoolModifier for the one-target flag,
 * a plain copy of numberOfAttacks, and one modifier per attack for offsets, ranges and both
 * durations, with the durations as DurationModifiers.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class MultipleAttackStatModifier : SingleAttackStatModifier
    {
        public BoolModifier multiAttackOneTarget;
        public int numberOfAttacks;
        public Vector2FixedModifier[] attackPositionOffsets;
        public IntModifier[] attackRanges;
        public DurationModifier[] attackDurations;
        public DurationModifier[] durationsUntilDamage;

        public MultipleAttackStatModifier(MultipleAttackStat stat) : base(stat)
        {
            multiAttackOneTarget = new BoolModifier(stat.multiAttackOneTarget);
            numberOfAttacks = stat.numberOfAttacks;
            attackPositionOffsets = new Vector2FixedModifier[stat.numberOfAttacks];
            // In the stat, attackRanges has numberOfAttacks entries, the same length as this
            // array, so the loop covers every offset.
            for(int i = 0; i < stat.attackRanges.Length; i++){
                attackPositionOffsets[i] = new Vector2FixedModifier(stat.attackPositionOffsets[i]);
            }
            attackRanges = new IntModifier[stat.attackRanges.Length];
            for (int i = 0; i < stat.attackRanges.Length; i++)
            {
                attackRanges[i] = new IntModifier(stat.attackRanges[i]);
            }
            // Durations get DurationModifiers rather than IntModifiers, built from the int values
            // the stat resolved, including any base fallbacks.
            attackDurations = new DurationModifier[stat.attackDurations.Length];
            for (int i = 0; i < stat.attackDurations.Length; i++)
            {
                attackDurations[i] = new DurationModifier(stat.attackDurations[i]);
            }
            durationsUntilDamage = new DurationModifier[stat.durationsUntilDamage.Length];
            for (int i = 0; i < stat.durationsUntilDamage.Length; i++)
            {
                durationsUntilDamage[i] = new DurationModifier(stat.durationsUntilDamage[i]);
            }
        }
    }
}
