/*
 * Applies a unit's second attack as splash damage around the target. It uses the secondary fields
 * of the unit's MultiDamageStatModifier, plus any effect registered for the damage index.
 * Initialize does nothing, so effects come only from SetDamageEffect.
 */
using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A unit's second attack: the secondary values of its MultiDamageStatModifier, splashing over
    /// secondarySplashRadius around the target.
    /// </summary>
    public class SecondaryDamage : IUnitDamage
    {
        private readonly Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();

        public void Initialize(Unit unit)
        {
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
            damageEffects[damageIndex] = damageEffect;
        }

        public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit)
        {
            IDamageEffect damageEffect;
            // An unregistered index leaves damageEffect null, and it is passed on as null.
            damageEffects.TryGetValue(damageIndex, out damageEffect);
            // The unit's damage stat must be a MultiDamageStatModifier for the secondary fields to
            // exist.
            MultiDamageStatModifier damageStat = unit.unitStatsModifier.damageStat as MultiDamageStatModifier;
            SimpleDamage.ApplySplashDamage(unit, toUnit, damageStat.secondaryDamage, damageStat.secondaryDamageVsBuilding, damageStat.secondaryDamageVsTitan, damageStat.secondarySplashRadius, damageEffect);
        }
    }
}
