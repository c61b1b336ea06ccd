/*
 * Collects the per-level explosion values attached to a DeathStat: damage for ordinary, titan and
 * building targets, a radius, knockback speed and duration, the target kinds it may hit, and
 * whether it counts as a spell. Every key except the spell flag is read unconditionally.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class ExplosionDeathStat : DeathStat
    {
        public readonly long explosionDamage;
        public readonly long explosionTitanDamage;
        public readonly long explosionDamageVsBuilding;
        public readonly long explosionRadius;
        public readonly int knockbackSpeed;
        public readonly int knockbackDuration;

        public readonly bool canTargetAir;
        public readonly bool canTargetBuildings;
        public readonly bool canTargetTitans;

        public readonly bool explosionIsSpell;

        public ExplosionDeathStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            explosionDamage = rule.Stats["explosionDamage"][stats.level];
            explosionTitanDamage = rule.Stats["explosionTitanDamage"][stats.level];
            explosionDamageVsBuilding = rule.Stats["explosionDamageVsBuilding"][stats.level];
            explosionRadius = rule.Stats["explosionRadius"][stats.level];
            knockbackSpeed = rule.Stats["knockbackSpeed"][stats.level];
            knockbackDuration = rule.Stats["knockbackDuration"][stats.level];
            // These flags read keys with an effectTargets prefix, not the field names. Any nonzero
            // entry, such as 1 or -1, gives true, and 0 gives false.
            canTargetAir = rule.Stats["effectTargetsAir"][stats.level] != 0 ? true : false;
            canTargetBuildings = rule.Stats["effectTargetsBuildings"][stats.level] != 0 ? true : false;
            canTargetTitans = rule.Stats["effectTargetsTitans"][stats.level] != 0 ? true : false;
            // explosionIsSpell is the only optional key here; a rule without it gets false.
            if(rule.Stats.ContainsKey("explosionIsSpell"))
                explosionIsSpell = rule.Stats["explosionIsSpell"][stats.level] != 0 ? true : false;
            else
                explosionIsSpell = false;
        }
    }
}
