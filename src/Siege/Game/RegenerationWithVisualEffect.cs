/*
 * Regeneration counted as a spell effect. It also shows the visual named by unitEffectId while it
 * lasts and removes it when the effect ends.
 */
namespace Dalvodor.Siege.Game
{
	public class RegenerationWithVisualEffect : RegenerationEffect, IUnitSpellEffect
	{
		public IUnitEffectVisualizer visualizer;

		public GameConstants.UnitEffectId unitEffectId;

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded(Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(unitEffectId, unit);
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
