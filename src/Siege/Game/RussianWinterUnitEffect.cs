/*
 * Slows a unit by subtracting moveSpeedMultiplierDecrease from its movement speed multiplier, the
 * inverse of HasteEffect's movement change, and adds it back on removal. Units without a movement
 * stat only get the visual, which is Slow by default.
 */
namespace Dalvodor.Siege.Game
{
	public class RussianWinterUnitEffect : TimeLimitedEffect
	{
		public GameConstants.UnitEffectId effectId = GameConstants.UnitEffectId.Slow;

		public IUnitEffectVisualizer visualizer;

		public int moveSpeedMultiplierDecrease;

		public override void EffectAdded(Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(effectId, unit);

			if (unit.unitStatsModifier.movementStat != null)
			{
				unit.unitStatsModifier.movementStat.movementSpeed.SubtractMultiplier(moveSpeedMultiplierDecrease);
			}
		}

		public override void EffectRemoved(Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}

			if (unit.unitStatsModifier.movementStat != null)
			{
				unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(moveSpeedMultiplierDecrease);
			}
		}
	}
}
