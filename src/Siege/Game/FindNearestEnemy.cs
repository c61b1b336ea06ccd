/*
 * Returns the nearest object within the unit's target search radius that passes its verification
 * predicate, or null when that object is not a Unit.
 */
namespace Dalvodor.Siege.Game
{
	public class FindNearestEnemy : IFindTarget
	{
		public FindNearestEnemy()
		{
		}

		public void Initialize(Unit unit)
		{
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadius(unit.Position, unit.unitStatsModifier.targetSearchStat.targetSearchRadius, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate) as Unit;
		}
	}
}
