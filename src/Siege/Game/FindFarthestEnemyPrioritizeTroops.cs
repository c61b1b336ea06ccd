/*
 * Picks a target for a unit in two passes. The first asks GetFarthestObjectInRadiusPriority within
 * the priority search radius. If that yields no Unit, the second takes the nearest object within
 * the normal search radius. Both passes use the filters built in Initialize, so Initialize must
 * run before Find.
 */
namespace Dalvodor.Siege.Game
{
	public class FindFarthestEnemyPrioritizeTroops : IFindTarget
	{
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> objectIsValid;
		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> isPriorityObject;

		public FindFarthestEnemyPrioritizeTroops()
		{
		}

		public void Initialize(Unit unit)
		{
			// Accepts any Unit except a building that is not also a titan, so titans pass even
			// when they are flagged as buildings.
			objectIsValid = ((Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject) =>
			{
				Unit otherUnit = spatialObject as Unit;
				return otherUnit != null && !(otherUnit.unitStatsModifier.lifeStat.isBuilding && !otherUnit.unitStatsModifier.lifeStat.isTitan);
			});
			// Marks troops: units that are neither buildings nor titans.
			isPriorityObject = ((Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject) =>
			{
				Unit otherUnit = spatialObject as Unit;
				return !otherUnit.unitStatsModifier.lifeStat.isBuilding && !otherUnit.unitStatsModifier.lifeStat.isTitan;
			});
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			// The unit's targetSearchStat must be a PriorityTargetSearchStatModifier, otherwise
			// the cast throws InvalidCastException.
			Unit firstTarget = unit.gameSimulationContext.spatialPartition.GetFarthestObjectInRadiusPriority(
				unit.Position,
				((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius,
				unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
				objectIsValid,
				((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius,
				isPriorityObject) as Unit;
			if (firstTarget == null)
			{
				firstTarget = unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadius(unit.Position, unit.unitStatsModifier.targetSearchStat.targetSearchRadius, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate, objectIsValid) as Unit;
			}
			return firstTarget;
		}
	}
}
