/*
 * Mirrors ExtraSplashDamageStat. The base chain builds LongModifiers for the primary and secondary
 * values, and this constructor adds one for each of the four extra-splash values, giving twelve
 * modifiers from a single stat object.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class ExtraSplashDamageStatModifier : MultiDamageStatModifier
    {
        public LongModifier extraSplashDamage;
        public LongModifier extraSplashDamageVsBuilding;
        public LongModifier extraSplashDamageVsTitan;
        public LongModifier extraSplashRadius;

        public ExtraSplashDamageStatModifier(ExtraSplashDamageStat stat) : base(stat)
        {
            extraSplashDamage = new LongModifier(stat.extraSplashDamage);
            extraSplashDamageVsBuilding = new LongModifier(stat.extraSplashDamageVsBuilding);
            extraSplashDamageVsTitan = new LongModifier(stat.extraSplashDamageVsTitan);
            extraSplashRadius = new LongModifier(stat.extraSplashRadius);
        }
    }
}
