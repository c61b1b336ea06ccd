/*
 * Deals the attacker's hit to the chosen target, then to every other nearby unit that lies inside
 * a forward arc around the attacker's facing. ApplyDamage hits the direct target first and runs
 * the effect set through SetDamageEffect. It then moves centerPoint to the attacker and queries
 * the spatial partition, which tests candidates through ObjectInShape against a circle of
 * shapeRadius. Initialize must run before ApplyDamage, or shapeRadius is still zero.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.Game;
using System;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Damages the target and every other unit in splash range that lies within
    /// the attacker's arc.
    /// </summary>
    public class ArcSplashDamage : IUnitDamage, IOverlapShape {

        /// <summary>
        /// Shared by the direct hit and each splash hit; null means no extra effect.
        /// SetDamageEffect ignores damageIndex, so a later call replaces the earlier effect.
        /// </summary>
        private IDamageEffect damageEffect;

        public Vector2Fixed centerPoint { get; private set; }
        public long shapeRadius { get; private set; }

        public void Initialize(Unit unit) {
            this.shapeRadius = unit.unitStatsModifier.damageStat.splashRadius;
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect) {
            this.damageEffect = damageEffect;
        }

        public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit) {
            // Buildings, titans and attackers with no positive knockback duration take plain
            // damage; all other targets are pushed.
            if (toUnit.unitStatsModifier.lifeStat.isBuilding || toUnit.unitStatsModifier.lifeStat.isTitan ||
                unit.unitStatsModifier.unitStats.knockbackStat.knockbackDuration <= 0) {
                SimpleDamage.ApplyDamageBasedOnTargetType(unit, toUnit);
            } else {
                // The knockback direction is the unit vector from attacker to target, so the
                // target is pushed directly away.
                SimpleDamage.ApplyDamageKnockbackBasedOnTargetType(unit, toUnit, (toUnit.Position - unit.Position).Normalized,
                    unit.unitStatsModifier.unitStats.knockbackStat.knockbackVelocity,
                    unit.unitStatsModifier.unitStats.knockbackStat.knockbackDuration);
            }
            if (damageEffect != null) {
                damageEffect.ApplyDamageEffect(unit, toUnit);
            }

            // ObjectInShape reads centerPoint during the overlap query, so it must be set before
            // the query runs.
            centerPoint = unit.Position;
            foreach (Unit targetUnit2 in unit.gameSimulationContext.spatialPartition
                .ListOverlappedObjects(this, unit.unitStatsModifier.targetSearchStat.splashTargetPredicate)) {
                // Skipping the direct target keeps it from being hit twice.
                if (targetUnit2 != null && toUnit != targetUnit2) {
                    long angle = Vector2Fixed.Heading(unit.Position, targetUnit2.Position);
                    // Rotation and heading are compared in millidegrees and the difference is
                    // wrapped to the shorter way round the circle; e.g. rotation 30000 and
                    // heading 10000 give 20000, and rotation 1000 and heading 359000 give 2000.
                    long angleChange = System.Math.Abs(unit.Rotation - angle) % 360000;
                    if (angleChange > 180000) {
                        angleChange = 360000 - angleChange;
                    }
                    // The arc is a half-width measured on each side of the facing, so a value of
                    // 45000 covers a 90-degree cone in total.
                    if (angleChange <= (unit.unitStatsModifier.damageStat as ArcSplashDamageStatModifier).arcSplashMillidegrees) {
                        if (targetUnit2.unitStatsModifier.lifeStat.isBuilding || targetUnit2.unitStatsModifier.lifeStat.isTitan ||
                            unit.unitStatsModifier.unitStats.knockbackStat.knockbackDuration <= 0) {
                            SimpleDamage.ApplyDamageBasedOnTargetType(unit, targetUnit2);
                        } else {
                            SimpleDamage.ApplyDamageKnockbackBasedOnTargetType(unit, targetUnit2, (targetUnit2.Position - unit.Position).Normalized,
                                unit.unitStatsModifier.unitStats.knockbackStat.knockbackVelocity,
                                unit.unitStatsModifier.unitStats.knockbackStat.knockbackDuration);
                        }
                        if (damageEffect != null) {
                            damageEffect.ApplyDamageEffect(unit, targetUnit2);
                        }
                    }
                }
            }
        }

        public bool ObjectInShape(ISpatialObject spatialObject) {
            return SpatialPartition.ObjectInRadius(centerPoint, shapeRadius, spatialObject);
        }
    }
}
