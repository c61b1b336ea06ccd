/*
 * Reduces the damage a unit takes by adding one damage divisor chosen by the unit's category, and
 * subtracting that same divisor on removal.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public class ProtectionUnitEffect : TimeLimitedEffect
	{
		public IUnitEffectVisualizer visualizer;

		public int damageTakenByBuildingsMultiplierDecrease;
		public int damageTakenByTitansMultiplierDecrease;
		public int damageTakenMultiplierDecrease;
		public GameConstants.UnitEffectId effectId;

		public override void EffectAdded(Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(effectId, unit);
			// Building takes precedence over titan, and everything else uses
			// damageTakenMultiplierDecrease. Removal repeats the same checks, so the category and
			// these values must not change while the effect is on, or a different divisor is taken
			// off.
			if (unit.unitStatsModifier.lifeStat.isBuilding)
			{
				unit.unitLife.AddDamageDivisor(damageTakenByBuildingsMultiplierDecrease);
			}
			else if (unit.unitStatsModifier.lifeStat.isTitan)
			{
				unit.unitLife.AddDamageDivisor(damageTakenByTitansMultiplierDecrease);
			}
			else
			{
				unit.unitLife.AddDamageDivisor(damageTakenMultiplierDecrease);
			}
		}

		public override void EffectRemoved(Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
			if (unit.unitStatsModifier.lifeStat.isBuilding)
			{
				unit.unitLife.SubtractDamageDivisor(damageTakenByBuildingsMultiplierDecrease);
			}
			else if (unit.unitStatsModifier.lifeStat.isTitan)
			{
				unit.unitLife.SubtractDamageDivisor(damageTakenByTitansMultiplierDecrease);
			}
			else
			{
				unit.unitLife.SubtractDamageDivisor(damageTakenMultiplierDecrease);
			}
		}
	}
}
