/*
 * Supplies interchangeable target pickers behind IFindTarget. Each one builds its filter and
 * priority delegates once in Initialize. Find then hands those delegates, along with radii read
 * from the unit's target-search stat modifier, to the spatial partition of the unit's simulation
 * context, and returns the result as-cast to Unit. Initialize has to run before Find, because the
 * search calls pass the delegate fields. Find casts the stat modifiers to concrete subclasses, so
 * a unit whose stats are another type throws InvalidCastException instead of returning null. Two
 * pickers may swap the spatial result for the nearest enemy capture point, and the cone picker
 * keeps shared cone state that each Find resets before searching.
 */
namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Searches for a target among the given predicate filters, based on queue.
	/// </summary>
	/// 
	public class FindNearestEnemyPrioritizeBuilding : IFindTarget
	{
		/// <summary>
		/// Accepts any spatial object that is a Unit; it is passed as an extra filter alongside the
		/// stat's own targetVerificationPredicate.
		/// </summary>
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> objectIsValid;
		/// <summary>
		/// Marks buildings as the preferred kind of target for the priority search.
		/// </summary>
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> isPriorityObject;

		/// <summary>
		/// The unit argument is not read; both delegates depend only on the object they are given.
		/// </summary>
		public void Initialize(Unit unit)
		{
			objectIsValid = delegate(Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;
				
				if (null == unitToCheck)
					return false;

				return true;
			};

			isPriorityObject = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				// Reads the building flag from the object's life stat after an as-cast to Unit.
				return unitToCheck.unitStatsModifier.lifeStat.isBuilding;
			};
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			// Both the search radius and the priority radius come from the unit's target search
			// stat, which must be a PriorityTargetSearchStatModifier for the cast to succeed.
			return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadiusPriority(
				unit.Position,
				unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
				unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
				objectIsValid,
				((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius,
				isPriorityObject
				) as Unit;
		}
	}


	/// <summary>
	/// Searches for a target among the given predicate filters, based on queue.
	/// </summary>
	public class FindNearestEnemyPrioritizeBuildingMin : IFindTarget
	{

		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> objectIsValid;
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> isPriorityObject;

		/// <summary>
		/// Set from outside, false by default. When true, Find may replace the spatial result with
		/// the nearest enemy capture point.
		/// </summary>
		public bool includeCapPoints = false;

		public void Initialize(Unit unit)
		{
			objectIsValid = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				if (null == unitToCheck)
					return false;

				return true;
			};

			isPriorityObject = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				return unitToCheck.unitStatsModifier.lifeStat.isBuilding;
			};
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			Unit findNearestEnemy = null;

			// Runs the same priority search as the plain building picker plus a minimum search
			// radius, so the stat must cast to both PriorityTargetSearchStatModifier and
			// PriorityMinimumSearchStatModifier.
			findNearestEnemy = unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadiusPriority(
				unit.Position,
				unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
				unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
				objectIsValid,
				((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius,
				isPriorityObject,
				((PriorityMinimumSearchStatModifier)unit.unitStatsModifier.targetSearchStat).minimumSearchRadius
				) as Unit;

			if (includeCapPoints)
			{
				Unit nearestCP = unit.gameSimulationContext.GetNearestEnemyCapturePoint(unit);

				if (nearestCP != null)
				{
					// Measures distance to the capture point's edge by subtracting its spRadius
					// from the centre distance. For example, a centre distance of 50 with spRadius
					// 10 gives 40.
					long cPdistance = Dalvodor.Lockstep.SpatialSystem.SpatialPartition.GetDnDStyleDistance(unit.Position - nearestCP.Position) - nearestCP.spRadius;

					// A capture point is considered only beyond the same minimum radius given to
					// the spatial search. With a minimum of 20, the 40 above passes, while 15
					// would keep the spatial result.
					if (cPdistance > ((PriorityMinimumSearchStatModifier)unit.unitStatsModifier.targetSearchStat).minimumSearchRadius)
					{
						// With no spatial target the compared distance is long.MaxValue, so a
						// capture point that passed the minimum check replaces the null result.
						long targetDistance = findNearestEnemy == null
							? long.MaxValue
							: Dalvodor.Lockstep.SpatialSystem.SpatialPartition.GetDnDStyleDistance(unit.Position - findNearestEnemy.Position) - findNearestEnemy.spRadius;

						// The comparison is strict, so a tie keeps the spatial target. Continuing
						// the example, a target at centre distance 60 with spRadius 5 gives 55,
						// and 40 < 55 selects the capture point.
						if (cPdistance < targetDistance)
						{
							//if cp is closer than nearest prio, prioritise the cp
							findNearestEnemy = nearestCP;

						}
					}
				}
			}

			return findNearestEnemy;
		}
	}


	/// <summary>
	/// Searches for a target among the given predicate filters, based on queue.
	/// </summary>
	public class FindNearestEnemyPrioritizeFlying : IFindTarget
	{
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> objectIsValid;
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> isPriorityObject;

		public void Initialize(Unit unit)
		{
			objectIsValid = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				if (null == unitToCheck)
					return false;

				return true;
			};

			isPriorityObject = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				// A target counts as priority when it avoids on the air layer, that is, it flies.
				return (unitToCheck.avoidanceSearchFlags & (int)Dalvodor.Lockstep.SpatialFlags.IN_AIR) != 0;
			};
		}

		/// <summary>
		/// Identical to the building picker except for the priority predicate.
		/// </summary>
		public Unit Find(Unit unit, int targetIndex)
		{
			return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadiusPriority(
				unit.Position,
				unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
				unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
				objectIsValid,
				((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius,
				isPriorityObject
				) as Unit;
		}
	}


	/// <summary>
	/// Searches for a target among the given predicate filters, based on queue.
	/// </summary>
	public class FindNearestEnemyPrioritizeHealth : IFindTarget
	{
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> objectIsValid;
		/// <summary>
		/// Yields a number per object instead of a yes/no flag, for use with
		/// GetPriorityValueObjectInRadius.
		/// </summary>
		private System.Func<Dalvodor.Lockstep.SpatialSystem.ISpatialObject, long> priorityValue;

		public void Initialize(Unit unit)
		{
			objectIsValid = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				if (null == unitToCheck)
					return false;

				return true;
			};

			priorityValue = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				// Ranks by the life stat's maxHealth, not by the unit's current life fraction.
				return unitToCheck.unitStatsModifier.lifeStat.maxHealth;
			};
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			// Passes the value function to GetPriorityValueObjectInRadius instead of a boolean
			// priority predicate to the nearest-priority search; the same stat cast rules apply.
			return unit.gameSimulationContext.spatialPartition.GetPriorityValueObjectInRadius(
				unit.Position,
				unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
				unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
				objectIsValid,
				((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius,
				priorityValue
				) as Unit;
		}
	}


    /// <summary>
    /// Searches for a target among the given predicate filters, based on queue.
    /// </summary>
    public class FindNearestEnemyPrioritizeTitan : IFindTarget
	{
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> objectIsValid;
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> isPriorityObject;

		public void Initialize(Unit unit)
		{
			objectIsValid = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				if (null == unitToCheck)
					return false;

				return true;
			};

			isPriorityObject = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				// Only titans count as preferred targets here.
				return unitToCheck.unitStatsModifier.lifeStat.isTitan;
			};
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadiusPriority(
				unit.Position,
				unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
				unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
				objectIsValid,
				((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius,
				isPriorityObject
				) as Unit;
		}
	}


	/// <summary>
	/// Searches for a target among the given predicate filters, based on queue.
	/// </summary>
	public class FindNearestEnemyPrioritizeTitanAndBuilding : IFindTarget
	{
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> objectIsValid;
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> isPriorityObject;
		/// <summary>
		/// Set from outside, false by default; when true, Find compares the spatial result with the
		/// nearest enemy capture point.
		/// </summary>
		public bool includeCapPoints = false;

		public void Initialize(Unit unit)
		{
			objectIsValid = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				if (null == unitToCheck)
					return false;

				return true;
			};

			isPriorityObject = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				// An object counts as preferred when it is a titan or a building.
				return unitToCheck.unitStatsModifier.lifeStat.isTitan || unitToCheck.unitStatsModifier.lifeStat.isBuilding;
			};
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			Unit nearestEnemy = null;

			nearestEnemy = unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadiusPriority(
				unit.Position,
				unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
				unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
				objectIsValid,
				((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius,
				isPriorityObject
				) as Unit;

			if (includeCapPoints)
			{
				Unit nearestCP = unit.gameSimulationContext.GetNearestEnemyCapturePoint(unit);

				if (nearestCP != null)
				{
					// Unlike the building Min picker, there is no minimum-radius gate. Any capture
					// point whose edge distance (centre distance minus spRadius) is smaller than
					// the spatial target's replaces it.
					long cPdistance = Dalvodor.Lockstep.SpatialSystem.SpatialPartition.GetDnDStyleDistance(unit.Position - nearestCP.Position) - nearestCP.spRadius;

					// With no spatial target the compared distance is long.MaxValue, so a found
					// capture point with a smaller distance is returned instead of null.
					long targetDistance = nearestEnemy == null
						? long.MaxValue
						: Dalvodor.Lockstep.SpatialSystem.SpatialPartition.GetDnDStyleDistance(unit.Position - nearestEnemy.Position) - nearestEnemy.spRadius;

					// The comparison is strict, so equal distances keep the spatial target.
					if (cPdistance < targetDistance)
					{
						//if cp is closer than nearest prio, prioritise the cp
						nearestEnemy = nearestCP;
					}
				}
			}

			return nearestEnemy;
		}
	}

	/// <summary>
	/// Searches for a target among the given predicate filters, based on queue.
	/// </summary>
	public class FindNearestEnemyPrioritizeTitanAndBuildingAlt : IFindTarget
	{
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> objectIsValid;
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> isPriorityObject;

		public void Initialize(Unit unit)
		{
			objectIsValid = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				if (null == unitToCheck)
					return false;

				return true;
			};

			isPriorityObject = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				return unitToCheck.unitStatsModifier.lifeStat.isTitan || unitToCheck.unitStatsModifier.lifeStat.isBuilding;
			};
		}

		/// <summary>
		/// targetIndex selects the attack slot. Slot 0 runs the titan-and-building priority search
		/// with the search stat's radii; every other slot runs a plain nearest search bounded by
		/// that slot's attack range.
		/// </summary>
		public Unit Find(Unit unit, int targetIndex)
		{
			if (targetIndex == 0)
			{
				return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadiusPriority(
				unit.Position,
				unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
				unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
				objectIsValid,
				((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius,
				isPriorityObject
				) as Unit;
			}
			else
			{
				// Requires the attack stat to be a MultipleAttackStatModifier with an attackRanges
				// entry at targetIndex. For example, index 2 needs at least three ranges. This
				// branch applies no preference for titans or buildings.
				return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadius(
					unit.Position,
					((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).attackRanges[targetIndex],
					unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
					objectIsValid
					) as Unit;
			}
		}
	}




	/// <summary>
	/// Searches for a target among the given predicate filters, based on queue.
	/// </summary>
	public class FindNearestEnemyPrioritizeTitanMin : IFindTarget
	{


		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> objectIsValid;
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> isPriorityObject;

		public void Initialize(Unit unit)
		{
			objectIsValid = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				if (null == unitToCheck)
					return false;

				return true;
			};


			isPriorityObject = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				return unitToCheck.unitStatsModifier.lifeStat.isTitan;
			};
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			// Adds the minimum search radius, so the stat must also be a
			// PriorityMinimumSearchStatModifier; unlike the building Min picker, there is no
			// capture point step.
			return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadiusPriority(
				unit.Position,
				unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
				unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
				objectIsValid,
				((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius,
				isPriorityObject,
				((PriorityMinimumSearchStatModifier)unit.unitStatsModifier.targetSearchStat).minimumSearchRadius
				) as Unit;
		}
	}


	public class FindNearestEnemyPriority : IFindTarget
	{


		/// <summary>
		/// Public so a caller can assign a custom filter before Initialize; Initialize fills it
		/// only while it is still null.
		/// </summary>
		public System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> objectIsValid;
		/// <summary>
		/// Public like the filter; when left null, Initialize installs a category-based priority
		/// built from GetObjectPriority.
		/// </summary>
		public System.Func<Dalvodor.Lockstep.SpatialSystem.ISpatialObject, long> objectPriority;

		public void Initialize(Unit unit)
		{

			if (objectIsValid == null)
				objectIsValid = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
				{
					return spatialObject is Unit;
				};

			if (objectPriority == null)
			{
				// Read from the unit's base unitStats rather than the modifier, and captured once
				// by the closure below. It must be a PriorityTargetSearchStat, because
				// GetObjectPriority reads its fields.
				PriorityTargetSearchStat searchStat = unit.unitStatsModifier.unitStats.targetSearchStat as PriorityTargetSearchStat;
				objectPriority = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
				{
					return GetObjectPriority(spatialObject, searchStat);
				};
			}

		}

		/// <summary>
		/// Maps a unit to the configured priority of its category; the int result is widened to
		/// long through the objectPriority delegate.
		/// </summary>
		public int GetObjectPriority(Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject, PriorityTargetSearchStat searchStat)
		{
			Unit unit = spatialObject as Unit;
			// Starting at -1 and taking Max makes -1 the floor. For example, titanPriority 3 gives
			// 3, while an infantryPriority of -5 gives -1.
			int priorityValue = -1;

			// Exactly one branch runs, and buildings are tested first, so a unit flagged as both
			// building and titan gets buildingPriority. Anything neither building nor titan gets
			// infantryPriority.
			if (unit.unitStatsModifier.lifeStat.isBuilding)
			{
				priorityValue = System.Math.Max(priorityValue, searchStat.buildingPriority);
			}
			else if (unit.unitStatsModifier.lifeStat.isTitan)
			{
				priorityValue = System.Math.Max(priorityValue, searchStat.titanPriority);
			}
			else
			{
				priorityValue = System.Math.Max(priorityValue, searchStat.infantryPriority);
			}

			return priorityValue;
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			Unit attackTarget = null;

			// Uses the value-based partition search with this picker's delegates, which are either
			// caller-supplied or the defaults set in Initialize.
			attackTarget = unit.gameSimulationContext.spatialPartition.GetPriorityValueObjectInRadius(
				unit.Position,
				unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
				unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
				objectIsValid,
				((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius,
				objectPriority
				) as Unit;

			return attackTarget;
		}
	}


	/// <summary>
	/// Searches for a target among the given predicate filters
	/// </summary>
	public class MechanicFindNearestAlly : IFindTarget
	{
		/// <summary>
		/// Filter for repair candidates. The closure captures the mechanic unit passed to
		/// Initialize for the limiter check.
		/// </summary>
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> healObjectVerificationPredicate;
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> isPriorityObject;

		public void Initialize(Unit unit)
		{
			healObjectVerificationPredicate = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				if (null == unitToCheck)
					return false;

				if (!unitToCheck.Alive)
					return false;

				// Only titans are candidates for this picker.
				if (!unitToCheck.unitStatsModifier.lifeStat.isTitan)
					return false;

				// Only titans whose currentLifeFraction is below 1000 pass.
				if (unitToCheck.unitLife.currentLifeFraction >= 1000L)
					return false;

				// A titan carrying a DeliverUnitsEffect is skipped while that effect reports
				// Returning; other delivery states, and titans without the effect, pass.
				var deliverEffect = unitToCheck.GetUnitEffect<DeliverUnitsEffect>();

				if (null != deliverEffect)
				{
					if (deliverEffect.currentDeliveryStatus == DeliverUnitsEffect.DeliveryStatus.Returning)
					{
						return false;
					}
				}

				// At a full limiter, only a mechanic the limiter already contains may keep
				// choosing that titan. A new mechanic is rejected, while one already counted still
				// passes.
				var mechanicLimiter = unitToCheck.GetUnitEffect<MechanicLimiterEffect>();

				if (null != mechanicLimiter)
				{
					if (mechanicLimiter.AtMaxCapacity() && !mechanicLimiter.ContainsMechanic(unit))
						return false;
				}

				return true;
			};

			isPriorityObject = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				// Uses the same below-1000 life threshold as the filter.
				return (unitToCheck.unitLife.currentLifeFraction < 1000L);
			};
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			// The base filter is the healer stat's allyVerificationPredicate rather than
			// targetVerificationPredicate, so the stat must cast to both HealerSearchStatModifier
			// and PriorityTargetSearchStatModifier.
			return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadiusPriority(
				unit.Position,
				unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
				((HealerSearchStatModifier)unit.unitStatsModifier.targetSearchStat).allyVerificationPredicate,
				healObjectVerificationPredicate,
				((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius,
				isPriorityObject
				) as Unit;
		}
	}


	/// <summary>
	/// Searches for a target among the given predicate filters
	/// </summary>
	public class MedicFindNearestAlly : IFindTarget
	{
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> healObjectVerificationPredicate;
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> isPriorityObject;

		public void Initialize(Unit unit)
		{
			healObjectVerificationPredicate = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				if (null == unitToCheck)
					return false;

				if (!unitToCheck.Alive)
					return false;

				// Buildings, titans and units with the HOLOBUNKER id are excluded, the reverse of
				// the mechanic filter, which accepts titans only.
				if (unitToCheck.unitStatsModifier.lifeStat.isBuilding)
					return false;

				if (unitToCheck.unitStatsModifier.lifeStat.isTitan)
					return false;

				if (unitToCheck.unitStatsModifier.unitStats.unitId == (int)UnitId.HOLOBUNKER)
					return false;

				// As with the mechanic, only a currentLifeFraction below 1000 passes.
				if (unitToCheck.unitLife.currentLifeFraction >= 1000L)
					return false;

				return true;
			};

			isPriorityObject = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit unitToCheck = spatialObject as Unit;

				return (unitToCheck.unitLife.currentLifeFraction < 1000L);
			};
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			// The search shape matches the mechanic picker; only the filter differs.
			return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadiusPriority(
				unit.Position,
				unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
				((HealerSearchStatModifier)unit.unitStatsModifier.targetSearchStat).allyVerificationPredicate,
				healObjectVerificationPredicate,
				((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius,
				isPriorityObject
				) as Unit;
		}
	}

    public class MultipleConeAttacksFindNearestEnemy : IFindTarget
	{
		/// <summary>
		/// Copied from the attack stat in Initialize, so later changes to that stat's flag are not
		/// seen.
		/// </summary>
		private bool multiAttackOneTarget;

		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> objectVerificationPredicate;
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> objectVerificationMultiAttackOneTarget;

		/// <summary>
		/// Shared cone state: Find writes the current slot's parameters, and both predicates read
		/// them during the partition query. Parameters must therefore be set before each search,
		/// and searches on one instance must not interleave.
		/// </summary>
		public ConeSearch coneSearch;

		public void Initialize(Unit unit)
		{
			coneSearch = new ConeSearch();

			multiAttackOneTarget = ((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).multiAttackOneTarget;

			// Shape-only check for the one-target mode; it skips the attack's own target
			// verification.
			objectVerificationMultiAttackOneTarget = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{

				return coneSearch.ObjectInShape(spatialObject);


            };


			// Checks the shape first, then the unit attack's VerifyTargetObject. The unit used is
			// the one given to Initialize, and its unitAttack must implement ITargetVerification.
			objectVerificationPredicate = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{

				//first verify if the object is in this attacks cone shape or not
				if (coneSearch.ObjectInShape(spatialObject))
				{

					return ((ITargetVerification)unit.unitAttack).VerifyTargetObject(spatialObject);
				}
				else
				{
					return false; 
				}

			};

		}

		public Unit Find(Unit unit, int targetIndex)
		{

			MultipleAttackStatModifier attackStatMod = ((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat);

			// The search centre is the unit position shifted by this slot's offset. The slot's
			// attack range sizes the cone, while the partition query below uses the general
			// targetSearchRadius.
			var searchPosition = unit.Position + attackStatMod.attackPositionOffsets[targetIndex];
			var searchRadius = attackStatMod.attackRanges[targetIndex];

			// Per-slot cone bounds come from a MultiConeSearchStatModifier. targetIndex must be
			// valid for the offsets, the ranges and both cone arrays.
			var minOffset = ((MultiConeSearchStatModifier)unit.unitStatsModifier.targetSearchStat).coneMinOffsets[targetIndex];
			var maxOffset = ((MultiConeSearchStatModifier)unit.unitStatsModifier.targetSearchStat).coneMaxOffsets[targetIndex];

			// Rotation is truncated to int before it reaches the cone.
			coneSearch.SetParameters(searchPosition, searchRadius, (int)unit.Rotation, minOffset, maxOffset);

			if (multiAttackOneTarget)
			{
				return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadius(searchPosition, unit.unitStatsModifier.targetSearchStat.targetSearchRadius, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate, objectVerificationMultiAttackOneTarget) as Unit;
			}
			else
			{
				return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadius(searchPosition, unit.unitStatsModifier.targetSearchStat.targetSearchRadius, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate, objectVerificationPredicate) as Unit;
			}

			
		}


	}


	public class MultipleRangedAttacksFindNearestEnemy : IFindTarget
	{
		private bool multiAttackOneTarget;
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> objectVerificationPredicate;

		public void Initialize(Unit unit)
		{
			// Copied once in Initialize; Find branches on this stored flag.
			multiAttackOneTarget = ((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).multiAttackOneTarget;

			// Binds VerifyTargetObject of the unitAttack present at Initialize as a method-group
			// delegate.
			objectVerificationPredicate = ((ITargetVerification)unit.unitAttack).VerifyTargetObject;



		}

		public Unit Find(Unit unit, int targetIndex)
		{
			if (multiAttackOneTarget)
			{
				// One-target mode passes only the stat's verification predicate, so
				// VerifyTargetObject is not consulted. Both modes centre the search at the slot's
				// offset position and use targetSearchRadius.
				return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadius(unit.Position + ((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).attackPositionOffsets[targetIndex], unit.unitStatsModifier.targetSearchStat.targetSearchRadius, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate) as Unit;

			}
			else
			{
				// Multi-target mode adds the bound VerifyTargetObject as the extra filter;
				// targetIndex must be valid for attackPositionOffsets.
				return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadius(unit.Position + ((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).attackPositionOffsets[targetIndex], unit.unitStatsModifier.targetSearchStat.targetSearchRadius, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate, objectVerificationPredicate) as Unit;


			}
		}


	}

}
