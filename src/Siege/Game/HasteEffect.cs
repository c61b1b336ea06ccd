/*
 * Speeds up a unit's attacks and movement, and undoes the same changes on removal. EffectAdded
 * shortens attack and time-to-damage durations by attackSpeedMultiplierIncrease, adds
 * moveSpeedMultiplierIncrease to movement speed and reports the change to the unit visualizer.
 * EffectRemoved makes the inverse calls with the same values and reports the negated amount. Both
 * fields must stay unchanged while the effect is on, or removal will not cancel what was added.
 */
namespace Dalvodor.Siege.Game
{
	public class HasteEffect : TimeLimitedEffect
	{
		public IUnitEffectVisualizer visualizer;

		public int attackSpeedMultiplierIncrease;
		public int moveSpeedMultiplierIncrease;

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded(Unit unit)
		{
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer( GameConstants.UnitEffectId.Haste, unit );

			// For a multi-attack stat, each entry in both duration arrays is shortened. Otherwise
			// only a single-attack stat is changed, and any other attack stat type keeps its
			// timings.
			MultipleAttackStatModifier multi = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
			if (multi != null)
			{
				for (int i = 0; i < multi.attackDurations.Length; i++)
				{
					multi.attackDurations[i].DecreaseDurationWithMultiplier(attackSpeedMultiplierIncrease);
				}
				for (int i = 0; i < multi.durationsUntilDamage.Length; i++)
				{
					multi.durationsUntilDamage[i].DecreaseDurationWithMultiplier(attackSpeedMultiplierIncrease);
				}
			}
			else
			{
				SingleAttackStatModifier single = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;
				if (single != null)
				{
					single.attackDuration.DecreaseDurationWithMultiplier(attackSpeedMultiplierIncrease);
					single.durationUntilDamage.DecreaseDurationWithMultiplier(attackSpeedMultiplierIncrease);
				}
			}

			if (unit.unitStatsModifier.movementStat != null)
			{
				unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(moveSpeedMultiplierIncrease);
			}

			if (unit.unitVisualizer != null)
			{
				unit.unitVisualizer.HandleAttackSpeedChange(attackSpeedMultiplierIncrease);
			}
		}

		public override void EffectRemoved(Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}

			// Mirrors EffectAdded branch for branch, so each shortened duration is lengthened back
			// by the same multiplier.
			MultipleAttackStatModifier multi = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
			if (multi != null)
			{
				for (int i = 0; i < multi.attackDurations.Length; i++)
				{
					multi.attackDurations[i].IncreaseDurationWithMutiplier(attackSpeedMultiplierIncrease);
				}
				for (int i = 0; i < multi.durationsUntilDamage.Length; i++)
				{
					multi.durationsUntilDamage[i].IncreaseDurationWithMutiplier(attackSpeedMultiplierIncrease);
				}
			}
			else
			{
				SingleAttackStatModifier single = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;
				if (single != null)
				{
					single.attackDuration.IncreaseDurationWithMutiplier(attackSpeedMultiplierIncrease);
					single.durationUntilDamage.IncreaseDurationWithMutiplier(attackSpeedMultiplierIncrease);
				}
			}

			if (unit.unitStatsModifier.movementStat != null)
			{
				unit.unitStatsModifier.movementStat.movementSpeed.SubtractMultiplier(moveSpeedMultiplierIncrease);
			}

			if (unit.unitVisualizer != null)
			{
				unit.unitVisualizer.HandleAttackSpeedChange(-attackSpeedMultiplierIncrease);
			}
		}
	}
}
