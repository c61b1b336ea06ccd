/*
 * Picks a target for one of a unit's several ranged attacks, giving priority to titans. Initialize
 * caches the unit's multiAttackOneTarget flag and builds the object filters and a titan test. Find
 * is called with an attack's index and searches the unit's spatial partition around the unit's
 * position shifted by that attack's offset. It passes the search and priority radii, the stat's
 * own verification predicate, one of two filters chosen by the cached flag, and the titan test.
 * Initialize must run before Find.
 */
using System;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
  public class MultipleRangedAttacksPrioritizeTitan : IFindTarget
  {
    /// <summary>
    /// Read once in Initialize; when true, Find lets any Unit through without the attack's own
    /// target verification.
    /// </summary>
    private bool multiAttackOneTarget;
    private Predicate<ISpatialObject> objectVerificationPredicate;
    private Predicate<ISpatialObject> objectVerificationMultiAttackOneTarget;
    private Predicate<ISpatialObject> isPriorityObject;

    /// <summary>
    /// The unit's attackStat must be a MultipleAttackStatModifier, and for Find its
    /// targetSearchStat a PriorityTargetSearchStatModifier, or the casts throw
    /// InvalidCastException.
    /// </summary>
    public void Initialize(Unit unit)
    {
      multiAttackOneTarget = (bool)((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).multiAttackOneTarget;
      objectVerificationPredicate = ((ITargetVerification)unit.unitAttack).VerifyTargetObject;
      // Used only when multiAttackOneTarget is set: any Unit passes, whatever the attack's
      // verification would say.
      objectVerificationMultiAttackOneTarget = delegate (ISpatialObject spatialObject)
      {
        Unit spatialUnit = spatialObject as Unit;
        return (null != spatialUnit);
      };
      // Requires a Unit that also passes VerifyTargetObject; unit.unitAttack is read each time the
      // delegate runs, so an attack swapped in by OverwriteAttackVerb does the verifying.
      objectVerificationPredicate = delegate (ISpatialObject spatialObject)
      {
        Unit spatialUnit = spatialObject as Unit;
        return (null != spatialUnit) && ((ITargetVerification)unit.unitAttack).VerifyTargetObject(spatialObject);
      };
      isPriorityObject = delegate (ISpatialObject spatialObject)
      {
        Unit spatialUnit = spatialObject as Unit;
        return (bool)spatialUnit.unitStatsModifier.lifeStat.isTitan;
      };
    }

    /// <summary>
    /// targetIndex must be a valid index into attackPositionOffsets; the as cast yields null
    /// whenever the search returns null or a non-Unit object.
    /// </summary>
    public Unit Find(Unit unit, int targetIndex)
    {
      if (multiAttackOneTarget)
      {
        return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadiusPriority(unit.Position + (Vector2Fixed)((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).attackPositionOffsets[targetIndex], (long)unit.unitStatsModifier.targetSearchStat.targetSearchRadius, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate, objectVerificationMultiAttackOneTarget, (long)((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius, isPriorityObject) as Unit;
      }
      return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadiusPriority(unit.Position + (Vector2Fixed)((MultipleAttackStatModifier)unit.unitStatsModifier.attackStat).attackPositionOffsets[targetIndex], (long)unit.unitStatsModifier.targetSearchStat.targetSearchRadius, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate, objectVerificationPredicate, (long)((PriorityTargetSearchStatModifier)unit.unitStatsModifier.targetSearchStat).prioritySearchRadius, isPriorityObject) as Unit;
    }
  }
}
