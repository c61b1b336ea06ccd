using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Damage that grows while the unit keeps hitting the same target: each hit after the first
    /// adds damageMultiplierPerTick (per mille) to the multiplier, up to the max damage for the
    /// target's type. A new target starts again at the base damage.
    /// </summary>
    public class ScalingDamage : IUnitDamage
    {
        private readonly Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();
        private Unit lastTarget;
        private long currentMultiplier = GameConstants.statMultiplierScale;

        public void Initialize(Unit unit)
        {
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
            damageEffects[damageIndex] = damageEffect;
        }

        public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit)
        {
            ScalingDamageStatModifier damageStat = unit.unitStatsModifier.damageStat as ScalingDamageStatModifier;
            if (toUnit == lastTarget)
            {
                currentMultiplier += damageStat.damageMultiplierPerTick;
            }
            else
            {
                lastTarget = toUnit;
                currentMultiplier = GameConstants.statMultiplierScale;
            }
            long damage = damageStat.damage;
            long maxDamage = damageStat.maxDamage;
            if (toUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                damage = damageStat.damageVsBuilding;
                maxDamage = damageStat.maxDamageVsBuilding;
            }
            else if (toUnit.unitStatsModifier.lifeStat.isTitan)
            {
                damage = damageStat.damageVsTitan;
                maxDamage = damageStat.maxDamageVsTitan;
            }
            damage = damage * currentMultiplier / GameConstants.statMultiplierScale;
            if (damage > maxDamage)
            {
                damage = maxDamage;
            }
            SimpleDamage.DealDamage(unit, toUnit, unit.AdjustDamageDealt(damage));
            IDamageEffect damageEffect;
            if (damageEffects.TryGetValue(damageIndex, out damageEffect) && damageEffect != null)
            {
                damageEffect.ApplyDamageEffect(unit, toUnit);
            }
        }
    }
}
