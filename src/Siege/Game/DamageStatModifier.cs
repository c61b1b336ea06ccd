/*
 * Wraps each of the four DamageStat values in its own LongModifier built from that value. This
 * gives an adjustable counterpart to the readonly stat, and each modifier subclass adds fields to
 * match its stat class.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class DamageStatModifier
    {
        public LongModifier damage;
        public LongModifier damageVsBuilding;
        public LongModifier damageVsTitan;
        public LongModifier splashRadius;

        public DamageStatModifier(DamageStat stat)
        {
            damage = new LongModifier(stat.damage);
            damageVsBuilding = new LongModifier(stat.damageVsBuilding);
            damageVsTitan = new LongModifier(stat.damageVsTitan);
            splashRadius = new LongModifier(stat.splashRadius);
        }
    }
}
