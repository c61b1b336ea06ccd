/*
 * Reads five required per-level burn values: the effect and tick durations, and per-tick damage
 * for ordinary, titan and building targets. TitanStat's parameterless constructor runs before
 * these lookups, and FlameTankStat reads the same five keys.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class FlamethrowerStat : TitanStat
    {
        public readonly long burnEffectDuration;
        public readonly long burnTickDuration;
        public readonly long burnDamagePerTick;
        public readonly long burnDamagePerTickVsTitans;
        public readonly long burnDamagePerTickVsBuildings;

        public FlamethrowerStat(UnitRule rule, UnitStats stats)
        {
            burnEffectDuration = rule.Stats["burnEffectDuration"][stats.level];
            burnTickDuration = rule.Stats["burnTickDuration"][stats.level];
            burnDamagePerTick = rule.Stats["burnDamagePerTick"][stats.level];
            burnDamagePerTickVsTitans = rule.Stats["burnDamagePerTickVsTitans"][stats.level];
            burnDamagePerTickVsBuildings = rule.Stats["burnDamagePerTickVsBuildings"][stats.level];
        }
    }
}
