/*
 * A delayed charge attached to a target unit. Initialize copies the damage values, the radius and
 * the predicates from the source unit. It records where the charge sits relative to the target's
 * facing and registers with the lockstep simulation. Each FrameEnd shortens the fuse by 50
 * milliseconds, or detonates at once if the target has died. Explode centers the blast on the
 * target's rim, damages each live unit that matches the splash predicate inside the circle, and
 * unregisters the handler.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using System;

namespace Dalvodor.Siege.Game {
    public class ExplosivesFrameHandler : OverlapCircle, ILockstepFrameHandler {
        private GameSimulationContext gameSimulationContext;

        private Predicate<int> validTargetPredicate;
        private Predicate<int> splashTargetPredicate;

        private Unit parentUnit;
        private long angleOffset;

        /// <summary>
        /// In milliseconds. For example, a 1000 ms fuse reaches zero on the 20th FrameEnd.
        /// </summary>
        private long fuseDurationRemaining;
        private long damage;
        private long damageVsBuilding;
        private long damageVsTitan;

        public ExplosivesFrameHandler() {
        }

        public void Initialize(Unit sourceUnit, Unit targetUnit) {
            gameSimulationContext = sourceUnit.gameSimulationContext;

            CommandoStat commandoStat = (sourceUnit.unitAttack as CommandoAttack).commandoStat;
            LineMultiDamageStatModifier lineMultiDamageStat = sourceUnit.unitStatsModifier.damageStat as LineMultiDamageStatModifier;
            // The damage is adjusted once, at attach time, so later changes to the source unit do
            // not alter the blast.
            damage = sourceUnit.AdjustDamageDealt(lineMultiDamageStat.secondaryDamage);
            damageVsBuilding = sourceUnit.AdjustDamageDealt(lineMultiDamageStat.secondaryDamageVsBuilding);
            damageVsTitan = sourceUnit.AdjustDamageDealt(lineMultiDamageStat.secondaryDamageVsTitan);

            parentUnit = targetUnit;
            // The offset is the target's rotation minus the heading from the target to the source.
            // For example, rotation 90000 and heading 30000 give 60000. If the target later turns
            // to 120000, Explode uses a heading of 60000, so the charge turns with the target.
            long parentHeading = Vector2Fixed.Heading(targetUnit.Position, sourceUnit.Position);
            angleOffset = targetUnit.Rotation - parentHeading;

            centerPoint = targetUnit.Position;
            shapeRadius = lineMultiDamageStat.secondarySplashRadius;

            validTargetPredicate = sourceUnit.unitStatsModifier.targetSearchStat.targetVerificationPredicate;
            splashTargetPredicate = sourceUnit.unitStatsModifier.targetSearchStat.splashTargetPredicate;

            fuseDurationRemaining = commandoStat.explosiveFuseDuration;

            gameSimulationContext.lockstepSimulation.AddFrameHandler(this);
        }

        public void FrameBegin() {
            // Nothing to do here.
        }

        public void FrameEnd() {
            if (!parentUnit.Alive) {
                Explode();
                return;
            }

            fuseDurationRemaining -= 50;
            if(fuseDurationRemaining <= 0) {
                Explode();
            }
        }

        private void Explode() {
            // This updates centerPoint to position being bombarded.
            // Position Offset relative to unit rotation.
            long heading = parentUnit.Rotation - angleOffset;
            // Converts millidegrees to whole degrees for Trig. Sin feeds X and Cos feeds Y, so
            // heading 0 points along +Y. The result is then scaled by the target's radius to reach
            // its edge.
            int sinHeading = (int)(heading / 1000);
            centerPoint = parentUnit.Position + (new Vector2Fixed(Trig.Sin(sinHeading), Trig.Cos(sinHeading)) * parentUnit.spRadius);

            foreach (Unit splashTargetUnit in gameSimulationContext.spatialPartition.ListOverlappedObjects(this, splashTargetPredicate)) {
                if(!splashTargetUnit.Alive) {
                    // Unit died...
                    continue;
                }

                // Max means a building or titan value lower than the base damage never reduces it.
                // A unit that is both a building and a titan takes the largest of the three
                // values.
                long finalDamage = damage;
                if(splashTargetUnit.unitStatsModifier.lifeStat.isBuilding) {
                    finalDamage = Math.Max(finalDamage, damageVsBuilding);
                }
                if(splashTargetUnit.unitStatsModifier.lifeStat.isTitan) {
                    finalDamage = Math.Max(finalDamage, damageVsTitan);
                }
                splashTargetUnit.unitLife.TakeDamage(splashTargetUnit, finalDamage);
            }

            // Removed after the damage loop, so each handler explodes only once.
            gameSimulationContext.lockstepSimulation.RemoveFrameHandler(this);
        }
    }
}
