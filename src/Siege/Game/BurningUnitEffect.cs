/*
 * Deals fire damage on a fixed cadence while the effect is attached. Each update adds the elapsed
 * time to a counter and pays out one tick of damage for every full tickDuration in it, then hands
 * the update to the base class. EffectAdded creates the burning visual and EffectRemoved tears it
 * down.
 */
namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Fire on a unit: damagePerTick every tickDuration milliseconds until it expires. Leftover
    /// time carries over, so ticks do not drift with frame length.
    /// </summary>
    public class BurningUnitEffect : TimeLimitedEffect
    {
        public long tickDuration;
        public long damagePerTick;

        private IUnitEffectVisualizer visualizer;
        private long accumulatedTickMilliseconds;

        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            accumulatedTickMilliseconds += elapsedMilliseconds;
            // A tickDuration of zero or less would never drain the counter, so it deals no damage
            // at all. Example: tickDuration 500 with 1200 ms accumulated deals two ticks and keeps
            // 200 ms for the next update. The loop also stops once the unit dies, leaving the rest
            // of the time unspent.
            while (tickDuration > 0 && accumulatedTickMilliseconds >= tickDuration && unit.Alive)
            {
                unit.unitLife.TakeDamage(unit, damagePerTick);
                accumulatedTickMilliseconds -= tickDuration;
                if (visualizer != null)
                {
                    visualizer.TickEffect();
                }
            }
            return base.UpdateEffect(unit, elapsedMilliseconds);
        }

        public override void EffectAdded(Unit unit)
        {
            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Burning, unit);
        }

        public override void EffectRemoved(Unit unit)
        {
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
                visualizer = null;
            }
        }
    }
}
