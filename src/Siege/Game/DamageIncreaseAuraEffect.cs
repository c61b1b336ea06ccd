/*
 * Aura that gives each unit entering its radius a DamageIncreaseFromAuraEffect and, when the unit
 * leaves, either lets that effect run out after effectDuration or removes it at once.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class DamageIncreaseAuraEffect : AuraEffect
    {
        public int damageMultiplierIncrease;
        public int damageTakenMultiplierDecrease;
        public int effectDuration;
        public int damageMultiplierType = -1;

        protected override void TargetAddedToRadius(Unit target)
        {
            DamageIncreaseAdded(target);
        }

        protected override void TargetRemovedFromRadius(Unit target)
        {
            DamageIncreaseRemoved(target);
        }

        public void DamageIncreaseAdded(Unit unit)
        {
            DamageIncreaseFromAuraEffect effect = new DamageIncreaseFromAuraEffect();
            // The bonus does not expire while the unit stays in range; the leave handler shortens
            // or removes it.
            effect.millisecondsTillEffectExpires = long.MaxValue;
            effect.damageMultiplierIncrease = this.damageMultiplierIncrease;
            effect.damageTakenMultiplierDecrease = this.damageTakenMultiplierDecrease;
            effect.damageMultiplierType = this.damageMultiplierType;

            unit.AddIntrinsicEffect(effect);
        }

        public void DamageIncreaseRemoved(Unit unit)
        {
            //stat change handled by effect

            DamageIncreaseFromAuraEffect effect = unit.GetUnitEffect<DamageIncreaseFromAuraEffect>();
            if (effect != null)
            {
                // A positive effectDuration lets the bonus linger after the unit leaves; zero or
                // less removes it immediately.
                if (effectDuration > 0)
                {
                    effect.millisecondsTillEffectExpires = effectDuration;
                }
                else
                {
                    unit.RemoveEffect(effect);
                }
            }
        }

        public override void EffectRemoved(Unit unit)
        {
            // Units the base class last recorded in range get the same leave handling when the
            // aura ends, before the base cleanup runs.
            foreach (Unit outRangeTarget in previousTickTargets)
            {
                DamageIncreaseRemoved(outRangeTarget);
            }

            base.EffectRemoved(unit);
        }
    }
}
