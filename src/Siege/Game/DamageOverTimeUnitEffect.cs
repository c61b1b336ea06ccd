namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Applies damagePerTick once for every full tickDuration elapsed. Leftover time carries into
	/// the next update, so ticks do not drift with frame length.
	/// </summary>
	public class DamageOverTimeUnitEffect : TimeLimitedEffect
	{
		public GameConstants.UnitEffectId unitEffectId;
		public long tickDuration;
		public long damagePerTick;

		private IUnitEffectVisualizer visualizer;

		private long accumulatedTickMilliseconds;

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			accumulatedTickMilliseconds += elapsedMilliseconds;
			// A long update can fire several ticks at once. Example: tickDuration 500 and 1200 ms
			// elapsed gives two ticks with 200 ms left over. A tickDuration of zero or less fires
			// no ticks.
			while (tickDuration > 0 && accumulatedTickMilliseconds >= tickDuration)
			{
				unit.unitLife.TakeDamage(unit, damagePerTick);
				accumulatedTickMilliseconds -= tickDuration;
			}

			//get previous return
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded(Unit unit)
		{
			// NONE means damage with no visual, so visualizer stays null and EffectRemoved skips
			// it.
			if (unitEffectId != GameConstants.UnitEffectId.NONE)
			{
				visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(unitEffectId, unit);
			}
		}

		public override void EffectRemoved(Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
		}
	}
}
