namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// This effect will remove the unit that it is attached to and spawn units of type UnitConstants.${Spawn_Unit_Id}${Team} at the position of the unit.
	/// </summary>
	public class SpawnUnitAndDieEffect : IUnitEffect
	{
		/// <summary>
		/// Class containing information on what unit to spawn and at what time.
		/// </summary>
		public TitanUnitSpawnStat stat;
		/// <summary>
		/// The accumulated milliseconds before the unit spawns.
		/// </summary>
		private long accumulatedMilliseconds = 0;
		
		public IUnitEffectVisualizer visualizer = null;
		
		public SpawnUnitAndDieEffect() {}
		
		/// <summary>
		/// This is called every simulation update.
		/// </summary>
		/// <returns>
		/// Return true to keep this effect.  Return false to remove this effect.
		/// </returns>
		public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			// The visualizer is created lazily on the first update that has a unit visualizer, and
			// at most once.
			if (unit.unitVisualizer != null && visualizer == null)
			{
				visualizer = (IUnitEffectVisualizer) unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.SpawnAndDie, unit);
			}
			
			accumulatedMilliseconds += elapsedMilliseconds;
			
			// Spawning needs the timer reached and a living unit; the timer is never reset, so
			// later updates skip the visual update branch.
			if (accumulatedMilliseconds >= stat.spawnInMilliseconds && unit.Alive)
			{
				SpawnAndDie(unit);
			}
			
			else if (accumulatedMilliseconds <= stat.spawnInMilliseconds && visualizer != null)
			{
				visualizer.UpdateEffect(unit, accumulatedMilliseconds);
			}
			
			// Never asks for removal; the effect leaves only when the unit itself is removed.
			return true;
		}
		
		public void EffectAdded(Unit unit)
		{
			//do nothing
		}
		
		public void EffectRemoved(Unit unit)
		{
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
		}
		
		public virtual void SpawnAndDie(Unit unit)
		{
			// Spawns before killing, so the new unit takes this unit's player and position while
			// it still exists.
			unit.gameSimulationContext.unitFactory.SpawnUnitOnFieldUnrestricted(unit.playerIndex, stat.spawnUnitId, unit.Position);
			unit.unitDeath.HandleDeath(unit);
		}
	}
}
