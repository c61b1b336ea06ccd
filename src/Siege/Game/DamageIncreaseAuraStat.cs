/*
 * An aura that raises damage dealt and lowers damage taken for a set duration, with the three
 * values read per level on top of the base aura settings. Its target check adds nothing to the
 * rules in AuraStat.
 */
namespace Dalvodor.Siege.Game
{
    public class DamageIncreaseAuraStat : AuraStat
    {
        public readonly int damageMultiplierIncrease;
        public readonly int damageTakenMultiplierDecrease;
        public readonly int damageIncreaseEffectDuration;

        public DamageIncreaseAuraStat(SharedDataDefinitions.UnitRule rule, UnitStats stats)
            : base(rule, stats)
        {
            damageMultiplierIncrease = rule.Stats["damageMultiplierIncrease"][stats.level];
            damageTakenMultiplierDecrease = rule.Stats["damageTakenMultiplierDecrease"][stats.level];
            damageIncreaseEffectDuration = rule.Stats["damageIncreaseEffectDuration"][stats.level];
        }

        public override bool IsTargetUnitValidForEffect(Unit targetUnit)
        {
            if (!base.IsTargetUnitValidForEffect(targetUnit))
            {
                // check base rules
                return false;
            }

            // no further sibling checks
			return true;
        }
    }
}
