/*
 * Finds the nearest enemy titan or building within the search radius. When includeCapPoints is
 * set, it swaps in the nearest enemy capture point if that point's edge is closer. Initialize must
 * run before Find so that the filter passed to the search exists.
 */
namespace Dalvodor.Siege.Game
{
	public class FindNearestEnemyOnlyTitanOrBuilding : IFindTarget
	{
		public bool includeCapPoints = false;

		private System.Predicate<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> objectIsValid;

		public FindNearestEnemyOnlyTitanOrBuilding()
		{
		}

		public void Initialize(Unit unit)
		{
			objectIsValid = delegate (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject)
			{
				Unit otherUnit = spatialObject as Unit;
				if (otherUnit != null)
				{
					if (otherUnit.unitStatsModifier.lifeStat.isTitan)
					{
						return true;
					}
					if (otherUnit.unitStatsModifier.lifeStat.isBuilding)
					{
						return true;
					}
				}
				return false;
			};
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			Unit result = null;
			result = unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadius(unit.Position, unit.unitStatsModifier.targetSearchStat.targetSearchRadius, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate, objectIsValid) as Unit;
            if (this.includeCapPoints)
            {
				Unit capturePoint = unit.gameSimulationContext.GetNearestEnemyCapturePoint(unit);
				if (capturePoint != null)
                {
					// Both distances are measured to the object's edge by subtracting its
					// spRadius. Example: a capture point 5000 away with radius 1000 gives 4000,
					// and a target 4500 away with radius 300 gives 4200, so the capture point is
					// chosen.
					long distanceToCapPoint = (Dalvodor.Lockstep.SpatialSystem.SpatialPartition.GetDnDStyleDistance(unit.Position - capturePoint.Position) - capturePoint.spRadius);
					// With no regular target this is long.MaxValue, so any capture point is
					// chosen. On an exact tie the strict comparison keeps the regular target.
					long distanceToNearestTarget = result != null ? (Dalvodor.Lockstep.SpatialSystem.SpatialPartition.GetDnDStyleDistance(unit.Position - result.Position) - result.spRadius) : long.MaxValue;
					// 如果此单位距离据点更近，强制他攻击据点
					if (distanceToCapPoint < distanceToNearestTarget)
					{
						result = capturePoint;
					}
				}
            }
			return result;
		}
	}
}
