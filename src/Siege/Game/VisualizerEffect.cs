namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// This effect renders a visual effect on the client side.  Default unit physics will not be affected.
	/// </summary>
	public class VisualizerEffect : TimeLimitedEffect
	{
		public IUnitEffectVisualizer visualizer;
		public GameConstants.UnitEffectId effectId;
		
		public VisualizerEffect() { }
		
		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}
		
		/// <summary>
		/// Creates the visual only; nothing about the unit's physics changes.
		/// </summary>
		public override void EffectAdded(Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(effectId, unit);
		}
		
		public override void EffectRemoved(Unit unit)
		{
			// The factory may return null, so removal checks before cleaning up.
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
		}
	}
}
