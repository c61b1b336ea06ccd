/*
 * Reads ground-fire and burn durations, per-tick burn damage for ordinary, titan and building
 * targets, and one optional flag for the unit's level. It shares the five burn keys with
 * FlamethrowerStat and adds groundFireDuration and the facing flag.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class FlameTankStat : TitanStat
    {
        public readonly bool faceTargetOnAttack;

        public readonly long groundFireDuration;
        public readonly long burnEffectDuration;
        public readonly long burnTickDuration;
        public readonly long burnDamagePerTick;
        public readonly long burnDamagePerTickVsTitans;
        public readonly long burnDamagePerTickVsBuildings;

        public FlameTankStat(UnitRule rule, UnitStats stats)
        {
            // faceTargetOnAttack is optional: a missing key gives false, and otherwise any nonzero
            // entry gives true. The six long values below have no such fallback.
            if (rule.Stats.ContainsKey("faceTargetOnAttack"))
                faceTargetOnAttack = rule.Stats["faceTargetOnAttack"][stats.level] != 0 ? true : false;
            else
                faceTargetOnAttack = false;

            groundFireDuration = rule.Stats["groundFireDuration"][stats.level];
            burnEffectDuration = rule.Stats["burnEffectDuration"][stats.level];
            burnTickDuration = rule.Stats["burnTickDuration"][stats.level];
            burnDamagePerTick = rule.Stats["burnDamagePerTick"][stats.level];
            burnDamagePerTickVsTitans = rule.Stats["burnDamagePerTickVsTitans"][stats.level];
            burnDamagePerTickVsBuildings = rule.Stats["burnDamagePerTickVsBuildings"][stats.level];
        }
    }
}
