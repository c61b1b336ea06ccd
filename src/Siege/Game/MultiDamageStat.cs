/*
 * Adds four required secondary values, damage for ordinary, building and titan targets and a
 * splash radius, after the base constructor has read the four primary keys. ExtraSplashDamageStat
 * and LineMultiDamageStat build on this class.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class MultiDamageStat : DamageStat
    {
        public readonly long secondaryDamage;
        public readonly long secondaryDamageVsBuilding;
        public readonly long secondaryDamageVsTitan;
        public readonly long secondarySplashRadius;

        public MultiDamageStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            secondaryDamage = rule.Stats["secondaryDamage"][stats.level];
            secondaryDamageVsBuilding = rule.Stats["secondaryDamageVsBuilding"][stats.level];
            secondaryDamageVsTitan = rule.Stats["secondaryDamageVsTitan"][stats.level];
            secondarySplashRadius = rule.Stats["secondarySplashRadius"][stats.level];
        }
    }
}
