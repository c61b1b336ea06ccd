using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// This effect will spawn units of type UnitConstants.${Spawn_Unit_Id}${Team} at the position of the unit.
	/// </summary>
	public class SpawnUnitEffect : IUnitEffect
	{
		/// <summary>
		/// Class containing information about time to spawn, amount of units to spawn per spawn, offset of spawn, and spawn unit angle offset.
		/// </summary>
		public SpawnUnitStat stat;
		/// <summary>
		/// Units spawn when this is greater than stat.spawnInMilliseconds.
		/// </summary>
		protected long accumulatedMilliseconds = 0;
		/// <summary>
		/// How far the unit moves
		/// </summary>
		protected Vector2Fixed moveToOffset;
		
		public SpawnUnitEffect() { }
		
		/// <summary>
		/// This is called every simulation update.
		/// </summary>
		/// <returns>
		/// Return true to keep this effect.  Return false to remove this effect.
		/// </returns>
		public virtual bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			accumulatedMilliseconds += elapsedMilliseconds;
			
			// The timer resets to zero rather than subtracting the period, so any overshoot is
			// dropped and the interval stretches slightly.
			if (accumulatedMilliseconds >= stat.spawnInMilliseconds && unit.Alive)
			{
				accumulatedMilliseconds = 0;
				SpawnUnits(unit);
			}
			
			return true;
		}
		
		public virtual void EffectAdded(Unit unit)
		{
		}
		
		public virtual void EffectRemoved(Unit unit)
		{
		}
		
		protected void SpawnUnits(Unit unit)
		{
			// Rotation is in thousandths of a degree; e.g. 350000 + 20000 = 370000 wraps to 10000,
			// i.e. 10 degrees.
			long spawnDirection = unit.Rotation + stat.unitMoveDirection;
			if (spawnDirection > 360000)
			{
				spawnDirection -= 360000;
			}
			int degreeSpawnDirection = (int) (spawnDirection / 1000);
			// Sin gives X and Cos gives Y, so zero degrees points along +Y.
			Vector2Fixed normalizeMoveDirection = new Vector2Fixed(Trig.Sin(degreeSpawnDirection), Trig.Cos(degreeSpawnDirection));
			// Every unit of one spawn batch shares this move offset, recomputed once per batch.
			moveToOffset = normalizeMoveDirection * 100000;
			
			for (int i = 0; i < stat.unitsPerSpawn; i++)
			{
				SpawnUnit(unit);
			}
		}
		
		protected void SpawnUnit(Unit unit)
		{
			Vector2Fixed generatedSpawnPoint = Vector2Fixed.Zero;
			// The random range call is guarded because a zero range would divide by zero.
			if (stat.spawnPositionOffset > 0)
			{
				int distanceOffset = unit.gameSimulationContext.randomSystem.genrand_intToN(stat.spawnPositionOffset) ; // Can not divide by zero!
				int randomDegrees = unit.gameSimulationContext.randomSystem.genrand_intToN(360);
				// Trig values are scaled by 1000, so dividing brings the offset back to world
				// units.
				generatedSpawnPoint.X += (distanceOffset * Trig.Cos(randomDegrees)) / 1000;
				generatedSpawnPoint.Y += (distanceOffset * Trig.Sin(randomDegrees)) / 1000;
			}
			
			Vector2Fixed finalSpawnPoint = unit.Position + generatedSpawnPoint;
			
			Unit spawnedUnit = unit.gameSimulationContext.unitFactory.SpawnUnitOnField(unit.playerIndex, stat.spawnedUnitStats, finalSpawnPoint);
			
			SpawnFromUnitEffect effect = new SpawnFromUnitEffect();
			// The spawned unit walks to its target without normal behaviour for
			// noAvoidanceForMilliseconds.
			effect.millisecondsTillEffectExpires = stat.noAvoidanceForMilliseconds;
			effect.moveToPoint = finalSpawnPoint + moveToOffset;
			
			spawnedUnit.AddIntrinsicEffect(effect);
			
			// This is needed to cancel any reload attack animation.  Causes any currently reloading unit's movement to stop.
			if (unit.unitVisualizer != null)
			{
				unit.unitVisualizer.HandleAttackSpeedChange(0);
			}
		}
	}
}
