/*
 * Timed buff that raises a unit's damage multiplier, for all damage or for one type, and
 * optionally adds a damage divisor, undoing both on removal.
 */
namespace Dalvodor.Siege.Game
{
    public class DamageIncreaseEffect : TimeLimitedEffect, IUnitSpellEffect
    {
        public IUnitEffectVisualizer visualizer;
        public int damageMultiplierIncrease;
        public int damageTakenMultiplierDecrease;
        /// <summary>
        /// Negative means the multiplier applies to all damage; otherwise it is the type passed to
        /// the type-specific calls.
        /// </summary>
        public int damageMultiplierType = -1;

        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            return base.UpdateEffect(unit, elapsedMilliseconds);
        }

        /// <summary>
        /// Effect must not already exist else it will add an additional damage multiplier
        /// </summary>
        public override void EffectAdded(Unit unit)
        {
            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.DamageIncrease, unit);

            if (damageMultiplierType < 0)
            {
                unit.AddDamageMultiplier(damageMultiplierIncrease);
            }
            else
            {
                unit.AddTypeSpecificDamageMultiplier(damageMultiplierIncrease, damageMultiplierType);
            }

            // A divisor is added only when positive, and removal applies the same test.
            if (damageTakenMultiplierDecrease > 0)
            {
                unit.unitLife.AddDamageDivisor(damageTakenMultiplierDecrease);
            }
        }


        public override void EffectRemoved(Unit unit)
        {
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }

            // Removal subtracts the same field values that were added, so these fields must not
            // change while the effect is active.
            if (damageMultiplierType < 0)
            {
                unit.SubtractDamageMultiplier(damageMultiplierIncrease);
            }
            else
            {
                unit.SubtractTypeSpecificDamageMultiplier(damageMultiplierIncrease, damageMultiplierType);
            }

            if (damageTakenMultiplierDecrease > 0)
            {
                unit.unitLife.SubtractDamageDivisor(damageTakenMultiplierDecrease);
            }
        }


    }
}
