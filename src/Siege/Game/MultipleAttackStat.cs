/*
 * Extends SingleAttackStat with per-attack arrays sized by numberOfAttacks, holding a position
 * offset, range, attack duration and time until damage for each attack. Keys are numbered from 1,
 * so index 0 reads attackPositionOffsetsX1. When a numbered duration or range key is missing, the
 * entry falls back to the single-attack value inherited from the base, whose constructor has
 * already run.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class MultipleAttackStat : SingleAttackStat
    {
        public readonly bool multiAttackOneTarget;
        public readonly int numberOfAttacks;
        public readonly Vector2Fixed[] attackPositionOffsets;
        public readonly int[] attackRanges;
        public readonly int[] attackDurations;
        public readonly int[] durationsUntilDamage;

        public MultipleAttackStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            // A rule without multiAttackOneTarget gets true, not false as with most optional flags
            // in these classes.
            if (rule.Stats.ContainsKey("multiAttackOneTarget"))
            {
                multiAttackOneTarget = (rule.Stats["multiAttackOneTarget"][stats.level] == 0) ? false : true;
            }
            else
            {
                multiAttackOneTarget = true;
            }

            numberOfAttacks = rule.Stats["numberOfAttacks"][stats.level];

            attackPositionOffsets = new Vector2Fixed[numberOfAttacks];
            attackRanges = new int[numberOfAttacks];
            attackDurations = new int[numberOfAttacks];
            durationsUntilDamage = new int[numberOfAttacks];
            for (int i = 0; i < numberOfAttacks; i++){
                string posXStatsString = "attackPositionOffsetsX" + ((int)(i + 1)).ToString();
                string posYStatsString = "attackPositionOffsetsY" + ((int)(i + 1)).ToString();
                if(rule.Stats.ContainsKey(posXStatsString) && rule.Stats.ContainsKey(posYStatsString)){
                    int posX = rule.Stats[posXStatsString][stats.level];
                    int posY = rule.Stats[posYStatsString][stats.level];
                    // Player 0 keeps the table offsets and every other player gets both components
                    // negated, so X 100, Y 200 becomes (-100, -200). A missing X or Y key leaves
                    // entry i at the array default.
                    if (stats.playerIndex == 0)
                    {
                        attackPositionOffsets[i] = new Vector2Fixed(posX, posY);
                    }
                    else
                    {
                        attackPositionOffsets[i] = new Vector2Fixed(-posX, -posY);
					}
                }
                string attDurStatsString = "attackDuration" + ((int)(i + 1)).ToString();
				string durUntilDmgStatsString = "durationUntilDamage" + ((int)(i + 1)).ToString();
                // The duration and time-until-damage keys are taken as a pair. Both must exist, or
                // both entries fall back to the base values even if one of the two keys is
                // defined.
                if(rule.Stats.ContainsKey(attDurStatsString) && rule.Stats.ContainsKey(durUntilDmgStatsString)){
					attackDurations[i] = rule.Stats[attDurStatsString][stats.level];
					durationsUntilDamage[i] = rule.Stats[durUntilDmgStatsString][stats.level];
				} else {
					attackDurations[i] = attackDuration;
					durationsUntilDamage[i] = durationUntilDamage;
				}
                string attackRangeStatsString = "attackRange" + ((int)(i + 1)).ToString();
                if (rule.Stats.ContainsKey(attackRangeStatsString))
                {
                    attackRanges[i] = rule.Stats[attackRangeStatsString][stats.level];
                }
                else
                {
                    attackRanges[i] = attackRange;
                }
            }

        }
    }
}
