/*
 * Makes only the three explosion damage values and the radius adjustable, each as a LongModifier
 * built from the stat. The knockback numbers, targeting flags and spell flag of ExplosionDeathStat
 * get no modifier, so code that needs them must read the stat.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class ExplosionDeathStatModifier : DeathStatModifier
    {
        public LongModifier explosionDamage;
        public LongModifier explosionTitanDamage;
        public LongModifier explosionDamageVsBuilding;
        public LongModifier explosionRadius;

        public ExplosionDeathStatModifier(ExplosionDeathStat stat) : base(stat)
        {
            explosionDamage = new LongModifier(stat.explosionDamage);
            explosionTitanDamage = new LongModifier(stat.explosionTitanDamage);
            explosionDamageVsBuilding = new LongModifier(stat.explosionDamageVsBuilding);
            explosionRadius = new LongModifier(stat.explosionRadius);
        }
    }
}
