/*
 * Holds a unit's four damage values for one level. The UnitRule constructor looks up each stat key
 * and takes the entry at stats.level, while the other constructor takes the four numbers directly.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class DamageStat
    {
        public readonly long damage;
        public readonly long damageVsBuilding;
        public readonly long damageVsTitan;
        public readonly long splashRadius;

        public DamageStat(UnitRule rule, UnitStats stats)
        {
            // All four keys are read without a ContainsKey check, so any rule built into this
            // class or its subclasses must define every one of them.
            damage = rule.Stats["damage"][stats.level];
            damageVsBuilding = rule.Stats["damageVsBuilding"][stats.level];
            damageVsTitan = rule.Stats["damageVsTitan"][stats.level];
            splashRadius = rule.Stats["splashRadius"][stats.level];
        }

        public DamageStat(long damage, long damageVsBuilding, long damageVsTitan, long splashRadius)
        {
			this.damage = damage;
            this.damageVsBuilding = damageVsBuilding;
            this.damageVsTitan = damageVsTitan;
            this.splashRadius = splashRadius;
		}
    }
}
