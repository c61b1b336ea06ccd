/*
 * Adds heal amounts for ordinary, building and titan targets and an armor percentage to the four
 * DamageStat values, which the base constructor reads first.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class HealDamageStat : DamageStat
    {
        public readonly long healDamage;
        public readonly long healDamageVsBuilding;
        public readonly long healDamageVsTitan;
        public readonly long addArmorPercent;

        public HealDamageStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
			healDamage = rule.Stats["healDamage"][stats.level];
            healDamageVsBuilding = rule.Stats["healDamageVsBuilding"][stats.level];
            healDamageVsTitan = rule.Stats["healDamageVsTitan"][stats.level];
            // addArmorPercent is optional and falls back to 0 when the rule lacks the key, while
            // the three heal keys are required.
            if(rule.Stats.ContainsKey("addArmorPercent"))
                addArmorPercent = rule.Stats["addArmorPercent"][stats.level];
            else
                addArmorPercent =0;
        }
    }
}
