/*
 * Aura that damages every unit in its radius each tick and keeps a corrupt-damage visual on it.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class CorruptRadiusEffect : AuraEffect
    {
        public long damagePerTick;

        protected override void TargetTickUpdateInRadius(Unit targetUnit)
        {
            targetUnit.unitLife.TakeDamage(targetUnit, damagePerTick);

            VisualizerEffect visualizerEffect = targetUnit.GetVisualizerEffect(GameConstants.UnitEffectId.CorruptDamage);

            if (visualizerEffect == null)
            {
                visualizerEffect = new VisualizerEffect();
                // The visual lasts two ticks and is refreshed on each hit, so it stays while the
                // unit remains in range and runs out about two ticks after it leaves.
                visualizerEffect.millisecondsTillEffectExpires = tickDuration * 2;
                visualizerEffect.effectId = GameConstants.UnitEffectId.CorruptDamage;
                targetUnit.AddEffect(visualizerEffect);
            }
            else
            {
                visualizerEffect.millisecondsTillEffectExpires = tickDuration * 2;
                visualizerEffect.visualizer.TickEffect();
            }

        }
    }
}
