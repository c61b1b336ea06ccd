/*
 * Raises the damage a unit takes in steps that grow each tick, up to a cap. completedTicks is kept
 * so that the exact total can be taken off again on removal.
 */
using System;

namespace Dalvodor.Siege.Game
{
	public class IncreaseDamageTakenEffect : TimeLimitedEffect, IUnitSpellEffect
	{
		public IUnitEffectVisualizer visualizer;
		public long tickDuration;
		public long damageIncreasePerTick;
		public long maxDamageIncrease;

		private int completedTicks;
		private long accumulatedTickMilliseconds;

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			accumulatedTickMilliseconds += elapsedMilliseconds;
			// At most one step happens per update. Each step swaps the previous total for the next
			// one, capped at maxDamageIncrease: with 100 per tick and a cap of 250, the totals go
			// 100, 200, 250. Steps stop once the unit's multiplier reaches the cap.
			if (accumulatedTickMilliseconds >= tickDuration && unit.unitLife.currentDamageMultiplier < maxDamageIncrease)
			{
				completedTicks++;
				unit.unitLife.SubtractDamageMultiplier(Math.Min(maxDamageIncrease, (damageIncreasePerTick * (completedTicks - 1))));
				unit.unitLife.AddDamageMutiplier(Math.Min(maxDamageIncrease, damageIncreasePerTick * completedTicks));
				accumulatedTickMilliseconds -= tickDuration;
			}
			//get previous return
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded(Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.DamageTakenIncrease, unit);
			unit.unitLife.AddDamageMutiplier(Math.Min(maxDamageIncrease, damageIncreasePerTick));
			completedTicks = 1;

		}

		public override void EffectRemoved(Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
			unit.unitLife.SubtractDamageMultiplier(Math.Min(maxDamageIncrease, damageIncreasePerTick * completedTicks));
		}
	}
}
