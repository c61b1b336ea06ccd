using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Kills the unit when there is a target that reaches a certain distance.
	/// </summary>
	public class TriggerDeathRadiusEffect : IUnitEffect
	{
		/// <summary>
		/// This is the initial timer before the initial detonation countdown.
		/// </summary>
		public long timerDuration;
		/// <summary>
		/// This is how often we need to update the effect.
		/// </summary>
		public long tickDuration;
		/// <summary>
		/// The minimum amount of time that will be spent counting down.
		/// </summary>
		public int countdownDurationMin;
		/// <summary>
		/// The maximum amount of time that will be spent counting down.
		/// </summary>
		public int countdownDurationMax;
		/// <summary>
		/// This is the radius that the unit needs to be near other units to trigger the death explosion.
		/// </summary>
		public long triggerRadius;
		/// <summary>
		/// Whether to trigger the mechanism when finding a target that is flying
		/// </summary>
		public bool triggeredByFlying;
		/// <summary>
		/// Whether to trigger the mechanism when finding a target that is a building
		/// </summary>
		public bool triggeredByBuildings;
		/// <summary>
		/// Whether to trigger the mechanism when finding a target that is a unit
		/// </summary>
		public bool triggeredByUnits;
		/// <summary>
		/// Whether to trigger the mechanism when finding a target that is a titan
		/// </summary>
		public bool triggeredByTitans;
		
		/// <summary>
		/// The actual amount of time we will spend counting down before exploding.
		/// </summary>
		private long countdownDuration;
		/// <summary>
		/// Once set it never resets; the effect then only counts down to death.
		/// </summary>
		private bool activated;
		private long accumulatedTickMilliseconds;
		private long accumulatedCountdownMilliseconds;
		/// <summary>
		/// Reused on every search to avoid allocating a new shape each tick.
		/// </summary>
		private OverlapCircle overlapCircle = new OverlapCircle();
		
		public TriggerDeathRadiusEffect() { }
		
		public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			if (activated) // is activated, start countdown
			{
				accumulatedCountdownMilliseconds += elapsedMilliseconds;
				
				// kill the unit if countdown elapsed
				if (accumulatedCountdownMilliseconds >= countdownDuration)
				{
					unit.unitDeath.HandleDeath(unit);
					return false;
				}
			}
			else // not yet activated, keep finding nearby targets
			{
				// timerDuration is consumed in place, so the configured value is lost after the
				// effect starts.
				timerDuration -= elapsedMilliseconds;
				// check if the initial timer has elapsed
				if (timerDuration <= 0)
				{
					// When the initial timer runs out the countdown starts even if no target was
					// found.
					Activate(unit);
					return true;
				}
				
				accumulatedTickMilliseconds += elapsedMilliseconds;
				
				// check if it is time to recalculate target
				if (accumulatedTickMilliseconds >= tickDuration)
				{
					// Subtracting keeps leftover time, so search ticks stay on schedule after a
					// long frame.
					accumulatedTickMilliseconds -= tickDuration;
					
					overlapCircle.centerPoint = unit.Position;
					overlapCircle.shapeRadius = triggerRadius;
					foreach (Unit target in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
					{
						// is this supposed to trigger the explosion for this unit?
						if (!triggeredByUnits && !(bool)target.unitStatsModifier.lifeStat.isBuilding && !(bool)target.unitStatsModifier.lifeStat.isTitan
						   || !triggeredByTitans && (bool)target.unitStatsModifier.lifeStat.isTitan
						   || !triggeredByBuildings && (bool)target.unitStatsModifier.lifeStat.isBuilding
						   || !triggeredByFlying && (target.avoidanceSearchFlags & 8) != 0)
						{
							continue;
						}
						
						Activate(unit);
						// One qualifying target is enough to start the countdown.
						break;
					}
				}
			}
			
			return true;
		}
		
		private void Activate(Unit unit)
		{
			activated = true;
			if (unit.unitVisualizer != null)
			{
				unit.unitVisualizer.SetAnimationMode(1);
			}
		}
		
		public void EffectAdded(Unit unit)
		{
			// The countdown is picked once per add from the deterministic random system, keeping
			// lockstep peers in agreement.
			countdownDuration = unit.gameSimulationContext.randomSystem.genrand_intOnInterval(countdownDurationMin, countdownDurationMax);
		}
		
		public void EffectRemoved(Unit unit)
		{
		}
	}
}
