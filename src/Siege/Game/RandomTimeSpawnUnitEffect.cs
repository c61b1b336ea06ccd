/*
 * Spawns units at intervals that alternate above and below the base spawn interval, and only while
 * the unit's life is high enough.
 */
namespace Dalvodor.Siege.Game
{
	public class RandomTimeSpawnUnitEffect : SpawnUnitEffect
	{
		public GameConstants.UnitEffectId unitEffectId;
		public long maxDurationOffsetPerSpawn;
		public long minHealthPercentToSpawn;

		private long currentSpawnDuration;
		private long prevDurationOffset = 0;
		private bool minHealthEffectTriggered;

		public IUnitEffectVisualizer visualizer;

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			if (visualizer == null && unitEffectId != GameConstants.UnitEffectId.NONE)
			{
				visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(unitEffectId, unit);
			}

			accumulatedMilliseconds += elapsedMilliseconds;
			// Below minHealthPercentToSpawn nothing spawns and the visual is ticked once. The
			// timer keeps running, so a unit that heals back may spawn on its next update. After a
			// spawn the timer resets to 0, which drops any overshoot.
			if (unit.unitLife.currentLifeFraction >= minHealthPercentToSpawn)
			{
				if (unit.Alive && accumulatedMilliseconds >= currentSpawnDuration)
				{
					SpawnUnits(unit);
					SetDurationOffset(unit);
					accumulatedMilliseconds = 0;
				}
			}
			else if (minHealthEffectTriggered == false)
			{
				minHealthEffectTriggered = true;
				if (visualizer != null)
				{
					visualizer.TickEffect();
				}
			}

			return true;
		}

		public override void EffectAdded(Unit unit)
		{
			SetDurationOffset(unit);
		}

		public override void EffectRemoved(Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
		}

		private void SetDurationOffset(Unit unit)
		{
			long offset = unit.gameSimulationContext.randomSystem.genrand_intOnInterval(1, (int)maxDurationOffsetPerSpawn);

			// A positive previous offset makes this one negative, so intervals alternate. With a
			// base of 5000 and offsets of 300 then 200, they run 5300, then 4800, then longer
			// again.
			if (prevDurationOffset > 0)
			{
				offset *= -1;
			}
			currentSpawnDuration = stat.spawnInMilliseconds + offset;
			prevDurationOffset = offset;
		}
	}
}
