/*
 * Finds the nearest object within the target search radius that passes the verification predicate,
 * also passing minimumSearchRadius. targetSearchStat must be a MinRangeSearchStatModifier, or the
 * cast throws.
 */
namespace Dalvodor.Siege.Game
{
	public class FindNearestEnemyMin : IFindTarget
	{
		public FindNearestEnemyMin()
		{
		}

		public void Initialize(Unit unit)
		{
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadius(
				unit.Position,
				unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
				unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
				((MinRangeSearchStatModifier)unit.unitStatsModifier.targetSearchStat).minimumSearchRadius) as Unit;
		}
	}
}
