/*
 * Reads five per-level capture-point and range values from the rule, with no ContainsKey fallback,
 * so all five keys must be present.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class DestructibleStat : TitanStat
    {
        public int capturePointMaxOccupants;
        public int capturePointDefenseMin;
        public int capturePointDefenseMax;
        public int rangeIncreaseMultiplier;
        public long capturePointMaxHealth;

        /// <summary>
        /// TitanStat's parameterless constructor runs first. Unlike most stat classes here, these
        /// fields are not readonly, so code holding the stat can overwrite them after construction.
        /// </summary>
        public DestructibleStat(UnitRule rule, UnitStats stats)
        {
            capturePointMaxOccupants = rule.Stats["capturePointMaxOccupants"][stats.level];
            capturePointDefenseMin = rule.Stats["capturePointDefenseMin"][stats.level];
            capturePointDefenseMax = rule.Stats["capturePointDefenseMax"][stats.level];
            rangeIncreaseMultiplier = rule.Stats["rangeIncreaseMultiplier"][stats.level];
            capturePointMaxHealth = rule.Stats["capturePointMaxHealth"][stats.level];
        }
    }
}
