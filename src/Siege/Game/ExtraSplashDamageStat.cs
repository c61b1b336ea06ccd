/*
 * Adds a third tier of damage data. The base chain reads the four primary DamageStat keys and then
 * the four secondary keys, and this constructor adds four extra-splash keys, so a rule for this
 * class must define all twelve.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class ExtraSplashDamageStat : MultiDamageStat
    {
        public readonly long extraSplashDamage;
        public readonly long extraSplashDamageVsBuilding;
        public readonly long extraSplashDamageVsTitan;
        public readonly long extraSplashRadius;

        public ExtraSplashDamageStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
			extraSplashDamage = rule.Stats["extraSplashDamage"][stats.level];
            extraSplashDamageVsBuilding = rule.Stats["extraSplashDamageVsBuilding"][stats.level];
            extraSplashDamageVsTitan = rule.Stats["extraSplashDamageVsTitan"][stats.level];
            extraSplashRadius = rule.Stats["extraSplashRadius"][stats.level];
        }
    }
}
