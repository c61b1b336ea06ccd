using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Handles the Sniper unit's attack.
    /// </summary>
    public class SniperAttack : ProjectileAttack {
        private SniperStat sniperStat;
        private long retreatStopDistance;

        private OverlapCircle overlapCircle = new OverlapCircle();

        /// <summary>
        /// Called when the UnitBehaviour is first initialized.
        /// Should be overridden by sub-classes that need to initialize things
        /// when unit initialized (so after unit has been created).
        /// </summary>
        public override void Initialize(Unit unit) {
            sniperStat = unit.unitStatsModifier.unitStats.titanStat as SniperStat;
            retreatStopDistance = sniperStat.retreatStopDistance;
        }

        /// <summary>
        /// Called when a unit has been been found due to a target search.
        /// </summary>
        /// <param name="unit">The unit to search for a target</param>
        /// <param name="targetIndex">The index of the target search stat</param>
        /// <param name="targetUnit">The unit that has been found.</param>
        public override void TargetFound(Unit unit, int targetIndex, Unit targetUnit) {
            // With prioritization on, a radio operator in range replaces whatever the search
            // returned.
            if(sniperStat.prioritizeRadioOperator) {
                targetUnit = SearchForRadioOperator(unit, targetUnit);
            }
            base.TargetFound(unit, targetIndex, targetUnit);
        }

        /// <summary>
        /// Called when an optional unit has been found due to a target search.
        /// </summary>
        /// <param name="unit">The unit to search for a target</param>
        /// <param name="targetUnit">The unit that has been found.</param>
        public override void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit) {
            if (sniperStat.prioritizeRadioOperator) {
                targetUnit = SearchForRadioOperator(unit, targetUnit);
            }
            base.OptionalTargetFound(unit, targetIndex, targetUnit);
        }

        private Unit SearchForRadioOperator(Unit unit, Unit newTarget) {
            // Unit id 74 is the one treated as a radio operator here; a found target that already
            // matches is kept without a spatial query.
            if(newTarget != null && newTarget.unitStatsModifier.unitStats.unitId == 74) {
                return newTarget;
            }

            overlapCircle.centerPoint = unit.Position;
            overlapCircle.shapeRadius = (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackRange;
            // Starting at 0 with a strict greater-than picks the farthest radio operator in attack
            // range; one at distance 0 is never chosen.
            long squareDistanceToRadioOperator = 0;

            foreach(Unit targetUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle,
                unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {

                if(targetUnit.unitStatsModifier.unitStats.unitId == 74) {
                    long squareDistance = SpatialPartition.GetSquareDistanceBetweenObjects(unit, targetUnit);

                    if(squareDistance > squareDistanceToRadioOperator) {
                        newTarget = targetUnit;
                        squareDistanceToRadioOperator = squareDistance;
                    }
                }
            }

            // Returns the original target unchanged when no radio operator is in range, which may
            // be null.
            return newTarget;
        }

        /// <summary>
        /// Called when the attack finishes normally.
        /// </summary>
        protected override void AttackFinished(Unit unit) {
            base.AttackFinished(unit);

            CapturePointUnitEffect capturePointUnitEffect = unit.GetUnitEffect<CapturePointUnitEffect>();
            // A sniper holding a capture point never retreats; the effect is dereferenced without
            // a null check, so every sniper must carry it.
            if(capturePointUnitEffect.occupyingPoint) {
                return;
            }

            overlapCircle.centerPoint = unit.Position;
            // Any valid enemy within retreatStopDistance triggers the fear effect; the loop breaks
            // after the first, so the count of enemies does not matter.
            overlapCircle.shapeRadius = retreatStopDistance;

            foreach (Unit targetUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle,
                unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {

                // If a target is near use attack duration to fear us.
                DurationModifier attackingDuration = (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackDuration;
                FearEffect fearEffect = unit.GetUnitEffect<FearEffect>();

                if (fearEffect == null) {
                    fearEffect = new FearEffect();
                    fearEffect.unitEffectId = GameConstants.UnitEffectId.None;
                    // Fear lasts one attack duration; an existing fear is only extended, never
                    // shortened.
                    fearEffect.millisecondsTillEffectExpires = attackingDuration;
                    unit.AddEffect(fearEffect);
                } else if(attackingDuration > fearEffect.millisecondsTillEffectExpires) {
                    fearEffect.millisecondsTillEffectExpires = attackingDuration;
                }
                break;
            }
        }
    }
}
