using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The unit's damage stat applied to its target, by target type (building, titan, other) and
    /// scaled by the unit's damage-dealt multiplier. Troops are knocked back when the unit has a
    /// knockback stat. With a splashRadius, every valid splash target that close to the target
    /// takes the same hit.
    /// </summary>
    public class SimpleDamage : IUnitDamage
    {
        private readonly Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();

        public void Initialize(Unit unit)
        {
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
            damageEffects[damageIndex] = damageEffect;
        }

        public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit)
        {
            IDamageEffect damageEffect;
            damageEffects.TryGetValue(damageIndex, out damageEffect);
            List<Unit> targets = SplashTargets(unit, toUnit, unit.unitStatsModifier.damageStat.splashRadius);
            for (int i = 0; i < targets.Count; i++)
            {
                HitWithKnockback(unit, targets[i], damageEffect);
            }
        }

        private static void HitWithKnockback(Unit unit, Unit toUnit, IDamageEffect damageEffect)
        {
            KnockbackStat knockbackStat = unit.unitStatsModifier.unitStats.knockbackStat;
            if (knockbackStat == null || knockbackStat.knockbackDuration <= 0 || toUnit.unitStatsModifier.lifeStat.isBuilding || toUnit.unitStatsModifier.lifeStat.isTitan)
            {
                ApplyDamageBasedOnTargetType(unit, toUnit);
            }
            else
            {
                ApplyDamageKnockbackBasedOnTargetType(unit, toUnit, (toUnit.Position - unit.Position).Normalized, knockbackStat.knockbackVelocity, knockbackStat.knockbackDuration);
            }
            if (damageEffect != null)
            {
                damageEffect.ApplyDamageEffect(unit, toUnit);
            }
        }

        /// <summary>
        /// Picks the value for the target's type: a building takes the building value, a titan the
        /// titan value, anything else the base value; then applies the dealer's multiplier.
        /// </summary>
        public static long GetDamageBasedOnTargetType(Unit unit, Unit toUnit, long damage, long damageVsBuilding, long damageVsTitan)
        {
            if (toUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                damage = damageVsBuilding;
            }
            else if (toUnit.unitStatsModifier.lifeStat.isTitan)
            {
                damage = damageVsTitan;
            }
            return unit.AdjustDamageDealt(damage);
        }

        public static void ApplyDamageBasedOnTargetType(Unit unit, Unit toUnit)
        {
            DamageStatModifier damageStat = unit.unitStatsModifier.damageStat;
            DealDamage(unit, toUnit, GetDamageBasedOnTargetType(unit, toUnit, damageStat.damage, damageStat.damageVsBuilding, damageStat.damageVsTitan));
        }

        public static void ApplyDamageKnockbackBasedOnTargetType(Unit unit, Unit toUnit, Vector2Fixed knockbackDirection, long knockbackSpeed, long knockbackDuration)
        {
            DamageStatModifier damageStat = unit.unitStatsModifier.damageStat;
            long damage = GetDamageBasedOnTargetType(unit, toUnit, damageStat.damage, damageStat.damageVsBuilding, damageStat.damageVsTitan);
            toUnit.currentAttacker = unit;
            toUnit.unitLife.TakeDamageAndKnockback(toUnit, damage, knockbackDirection, (int)knockbackSpeed, (int)knockbackDuration);
        }

        /// <summary>
        /// Deals damage already chosen for the target, recording the dealer so the kill is
        /// credited to it.
        /// </summary>
        public static void DealDamage(Unit unit, Unit toUnit, long damage)
        {
            toUnit.currentAttacker = unit;
            toUnit.unitLife.TakeDamage(toUnit, damage);
        }

        /// <summary>
        /// Deals the typed damage to the target and to every valid splash target within
        /// splashRadius of it (the target alone when splashRadius is 0), with the damage effect on
        /// each one hit.
        /// </summary>
        public static void ApplySplashDamage(Unit unit, Unit toUnit, long damage, long damageVsBuilding, long damageVsTitan, long splashRadius, IDamageEffect damageEffect)
        {
            List<Unit> targets = SplashTargets(unit, toUnit, splashRadius);
            for (int i = 0; i < targets.Count; i++)
            {
                DealDamage(unit, targets[i], GetDamageBasedOnTargetType(unit, targets[i], damage, damageVsBuilding, damageVsTitan));
                if (damageEffect != null)
                {
                    damageEffect.ApplyDamageEffect(unit, targets[i]);
                }
            }
        }

        /// <summary>
        /// The target, then every valid splash target within splashRadius of it (none when
        /// splashRadius is 0).
        /// </summary>
        private static List<Unit> SplashTargets(Unit unit, Unit toUnit, long splashRadius)
        {
            List<Unit> targets = new List<Unit>();
            targets.Add(toUnit);
            if (splashRadius > 0)
            {
                OverlapCircle circle = new OverlapCircle();
                circle.centerPoint = toUnit.Position;
                circle.shapeRadius = splashRadius;
                foreach (ISpatialObject spatialObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(circle, unit.unitStatsModifier.targetSearchStat.splashTargetPredicate))
                {
                    Unit splashTarget = spatialObject as Unit;
                    if (splashTarget != null && splashTarget != toUnit)
                    {
                        targets.Add(splashTarget);
                    }
                }
            }
            return targets;
        }
    }
}
