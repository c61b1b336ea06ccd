/*
 * Runs once, when the unit's death starts. A circle of explosionRadius around the dying unit is
 * queried with the unit's splash-target predicate, the results are filtered by the death stat's
 * flags, and each remaining target takes damage for its kind. All targets are collected before any
 * of them is damaged, so the query result is read in full first.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A unit that blows up as it dies: every valid splash target within explosionRadius takes the
    /// explosion damage for its type, and troops are knocked away from the blast. The death stat
    /// says which kinds of target (air, buildings, titans) it reaches; a spell explosion is not
    /// scaled by the unit's damage-dealt multiplier.
    /// </summary>
    public class ExplosionDeathHandler : DeathHandler
    {
        protected override void DeathStarted(Unit unit)
        {
            // The modifier holds the numbers for this unit (radius and damage values); the base
            // stat holds the flags (air, buildings, titans, spell, knockback).
            ExplosionDeathStatModifier deathStatModifier = unit.unitStatsModifier.deathStat as ExplosionDeathStatModifier;
            ExplosionDeathStat deathStat = unit.unitStatsModifier.unitStats.deathStat as ExplosionDeathStat;
            OverlapCircle blast = new OverlapCircle();
            blast.centerPoint = unit.Position;
            blast.shapeRadius = deathStatModifier.explosionRadius;
            List<Unit> targets = new List<Unit>();
            foreach (ISpatialObject spatialObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(blast, unit.unitStatsModifier.targetSearchStat.splashTargetPredicate))
            {
                Unit target = spatialObject as Unit;
                // Leaves out the dying unit itself and units that are already dead.
                if (target == null || target == unit || !target.Alive)
                {
                    continue;
                }
                // Air units are found by the IN_AIR bit of their object flags.
                if (!deathStat.canTargetAir && (target.objectFlags & (int)SpatialFlags.IN_AIR) != 0)
                {
                    continue;
                }
                if (!deathStat.canTargetBuildings && target.unitStatsModifier.lifeStat.isBuilding)
                {
                    continue;
                }
                if (!deathStat.canTargetTitans && target.unitStatsModifier.lifeStat.isTitan)
                {
                    continue;
                }
                targets.Add(target);
            }
            for (int i = 0; i < targets.Count; i++)
            {
                Unit target = targets[i];
                // Building damage is checked before titan damage, so a target flagged as both
                // takes the building value.
                long damage = deathStatModifier.explosionDamage;
                if (target.unitStatsModifier.lifeStat.isBuilding)
                {
                    damage = deathStatModifier.explosionDamageVsBuilding;
                }
                else if (target.unitStatsModifier.lifeStat.isTitan)
                {
                    damage = deathStatModifier.explosionTitanDamage;
                }
                if (!deathStat.explosionIsSpell)
                {
                    // The unit's outgoing damage adjustment applies to every non-spell explosion,
                    // whatever the kind of target.
                    damage = unit.AdjustDamageDealt(damage);
                }
                // Set before any damage is applied, so it is already in place while the target
                // takes the hit.
                target.currentAttacker = unit;
                // Only troops are knocked back, and only for a positive duration; they are pushed
                // along the line from the blast centre to their own position.
                if (deathStat.knockbackDuration > 0 && !target.unitStatsModifier.lifeStat.isBuilding && !target.unitStatsModifier.lifeStat.isTitan)
                {
                    target.unitLife.TakeDamageAndKnockback(target, damage, (target.Position - unit.Position).Normalized, deathStat.knockbackSpeed, deathStat.knockbackDuration);
                }
                else
                {
                    target.unitLife.TakeDamage(target, damage);
                }
            }
        }
    }
}
