/*
 * Implements a unit's damage step as healing. ApplyDamage reads the source's
 * HealDamageStatModifier, restores health by the amount for the target's type and adds armour when
 * that value is positive. It then runs any extra effect registered under the same attack index
 * through SetDamageEffect.
 */
using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The healer's "hit": the target regains healDamage (by target type) and gains armour worth
    /// addArmorPercent (per mille) of its maximum health.
    /// </summary>
    public class HealDamage : IUnitDamage
    {
        private readonly Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();

        public void Initialize(Unit unit)
        {
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
            // Assigning through the indexer replaces any effect already set for this index instead
            // of throwing.
            damageEffects[damageIndex] = damageEffect;
        }

        public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit)
        {
            if (!toUnit.Alive)
            {
                return;
            }
            // The source's damage stat must be a HealDamageStatModifier, because the cast result
            // is read without a check.
            HealDamageStatModifier healStat = unit.unitStatsModifier.damageStat as HealDamageStatModifier;
            long heal = healStat.healDamage;
            // Building is checked before titan, so a unit flagged as both gets the building
            // amount.
            if (toUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                heal = healStat.healDamageVsBuilding;
            }
            else if (toUnit.unitStatsModifier.lifeStat.isTitan)
            {
                heal = healStat.healDamageVsTitan;
            }
            toUnit.unitLife.HealDamage(toUnit, heal);
            long addArmorPercent = healStat.addArmorPercent;
            if (addArmorPercent > 0)
            {
                toUnit.unitLife.AddArmorPercent(addArmorPercent);
            }
            IDamageEffect damageEffect;
            // An index with no effect, or with a null one, skips this step.
            if (damageEffects.TryGetValue(damageIndex, out damageEffect) && damageEffect != null)
            {
                damageEffect.ApplyDamageEffect(unit, toUnit);
            }
        }
    }
}
