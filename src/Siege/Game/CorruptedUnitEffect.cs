/*
 * Timed effect that deals damagePerTick every tickDuration and reports a healing reduction through
 * IUnitHealDampenEffect.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class CorruptedUnitEffect : TimeLimitedEffect, IUnitHealDampenEffect
    {
        public long tickDuration;
        public long damagePerTick;
        public long millimultiplierHealingReduced;

        public IUnitEffectVisualizer visualizer;

        private long accumulatedTickMilliseconds;

        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            accumulatedTickMilliseconds += elapsedMilliseconds;
            // At most one tick fires per update and the leftover is kept: tickDuration 500 with
            // 1200 ms elapsed deals one hit and carries 700, which fires again on the next update.
            if (accumulatedTickMilliseconds >= tickDuration)
            {
                unit.unitLife.TakeDamage(unit, damagePerTick);
                accumulatedTickMilliseconds -= tickDuration;
            }
            return base.UpdateEffect(unit, elapsedMilliseconds);
        }

        public override void EffectAdded(Unit unit)
        {
            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Corrupted, unit);
        }

        public override void EffectRemoved(Unit unit)
        {
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }
        }


        public long GetPercentHealingReduced()
        {
            return millimultiplierHealingReduced;
        }
    }
}
