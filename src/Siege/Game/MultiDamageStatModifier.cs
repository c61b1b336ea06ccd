/*
 * Adds a LongModifier for each secondary damage value and for the secondary splash radius to the
 * primary modifiers that the base builds. It serves as the base for the extra-splash and line
 * multi-damage modifiers.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class MultiDamageStatModifier : DamageStatModifier
    {
        public LongModifier secondaryDamage;
        public LongModifier secondaryDamageVsBuilding;
        public LongModifier secondaryDamageVsTitan;
        public LongModifier secondarySplashRadius;

        public MultiDamageStatModifier(MultiDamageStat stat) : base(stat)
        {
            secondaryDamage = new LongModifier(stat.secondaryDamage);
            secondaryDamageVsBuilding = new LongModifier(stat.secondaryDamageVsBuilding);
            secondaryDamageVsTitan = new LongModifier(stat.secondaryDamageVsTitan);
            secondarySplashRadius = new LongModifier(stat.secondarySplashRadius);
        }
    }
}
