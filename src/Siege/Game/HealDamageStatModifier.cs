/*
 * Adds a LongModifier for each heal value and for the armor percentage on top of the four damage
 * modifiers built by the base. A rule without addArmorPercent still gets a modifier here, built
 * from 0.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class HealDamageStatModifier : DamageStatModifier
    {
        public LongModifier healDamage;
        public LongModifier healDamageVsBuilding;
        public LongModifier healDamageVsTitan;
        public LongModifier addArmorPercent;

        public HealDamageStatModifier(HealDamageStat stat) : base(stat)
        {
			healDamage = new LongModifier(stat.healDamage);
            healDamageVsBuilding = new LongModifier(stat.healDamageVsBuilding);
            healDamageVsTitan = new LongModifier(stat.healDamageVsTitan);
            addArmorPercent = new LongModifier(stat.addArmorPercent);
        }
    }
}
