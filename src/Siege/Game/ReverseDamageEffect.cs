/*
 * Shows the unitEffectId visual and raises the unit's reverse damage multiplier by
 * reverseDamageMultiplier while active. It lowers the multiplier by the same amount on removal, so
 * that value must not change in between.
 */
namespace Dalvodor.Siege.Game
{
	public class ReverseDamageEffect : TimeLimitedEffect
	{
		public IUnitEffectVisualizer visualizer;

		public GameConstants.UnitEffectId unitEffectId;

		public int reverseDamageMultiplier;

		public override void EffectAdded(Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(unitEffectId, unit);
			unit.unitLife.IncreaseReverseDamageMultiplier(reverseDamageMultiplier);
		}

		public override void EffectRemoved(Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
			unit.unitLife.DecreaseReverseDamageMultiplier(reverseDamageMultiplier);
		}
	}
}
