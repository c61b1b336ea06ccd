/*
 * Keeps one damage effect per damage index and, on each hit, hands the attacker's extra-splash
 * values to SimpleDamage.ApplySplashDamage around the target.
 */
using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A unit's third attack: the extra-splash values of its ExtraSplashDamageStatModifier, over
    /// extraSplashRadius around the target.
    /// </summary>
    public class ExtraSplashDamage : IUnitDamage
    {
        private readonly Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();

        public void Initialize(Unit unit)
        {
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
            // Setting an index again replaces its earlier effect.
            damageEffects[damageIndex] = damageEffect;
        }

        public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit)
        {
            IDamageEffect damageEffect;
            // An index with no effect leaves damageEffect null, and the splash is applied without
            // one.
            damageEffects.TryGetValue(damageIndex, out damageEffect);
            ExtraSplashDamageStatModifier damageStat = unit.unitStatsModifier.damageStat as ExtraSplashDamageStatModifier;
            SimpleDamage.ApplySplashDamage(unit, toUnit, damageStat.extraSplashDamage, damageStat.extraSplashDamageVsBuilding, damageStat.extraSplashDamageVsTitan, damageStat.extraSplashRadius, damageEffect);
        }
    }
}
