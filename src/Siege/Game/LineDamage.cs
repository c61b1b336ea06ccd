/*
 * Builds a fixed-point rectangle that starts at the attacker and reaches lineLength along a
 * heading, gathers the units inside it that pass the unit's splash-target predicate, and damages
 * each one. GetLineSize, HeadingVector and ApplyRectangleDamage are static, so FlamethrowerDamage
 * builds its own strips with them and passes in its own RectangleSearch. Damage is chosen per
 * target by type, and the stored damage effect for the attack's index follows each hit.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Damages everything in a strip lineLength long and lineWidth wide that starts at the
    /// attacker and points along its facing, or at the target when useUnitRotation is off. The
    /// target itself is always hit.
    /// </summary>
    public class LineDamage : IUnitDamage
    {
        /// <summary>
        /// When false, the strip points from the attacker toward the target instead of along the
        /// attacker's rotation.
        /// </summary>
        public bool useUnitRotation = true;

        /// <summary>
        /// Keyed by damageIndex; an index with no entry gives a null effect, so that attack deals
        /// damage only.
        /// </summary>
        private readonly Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();
        private readonly RectangleSearch rectangleSearch = new RectangleSearch();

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
            long lineLength;
            long lineWidth;
            GetLineSize(unit, out lineLength, out lineWidth);
            long heading = useUnitRotation ? unit.Rotation : Vector2Fixed.Heading(unit.Position, toUnit.Position);
            // The centre lies half a length out along the heading, so the rectangle's near edge
            // sits on the attacker.
            Vector2Fixed centerPoint = unit.Position + HeadingVector(heading) * (lineLength / 2L);
            DamageStatModifier damageStat = unit.unitStatsModifier.damageStat;
            ApplyRectangleDamage(unit, toUnit, rectangleSearch, centerPoint, lineLength, lineWidth, heading, damageStat.damage, damageStat.damageVsBuilding, damageStat.damageVsTitan, damageEffect);
        }

        /// <summary>
        /// The strip size from a LineDamageStatModifier, SplashLineDamageStatModifier or
        /// LineMultiDamageStatModifier.
        /// </summary>
        public static void GetLineSize(Unit unit, out long lineLength, out long lineWidth)
        {
            DamageStatModifier damageStat = unit.unitStatsModifier.damageStat;
            LineDamageStatModifier lineStat = damageStat as LineDamageStatModifier;
            SplashLineDamageStatModifier splashLineStat = damageStat as SplashLineDamageStatModifier;
            LineMultiDamageStatModifier lineMultiStat = damageStat as LineMultiDamageStatModifier;
            // Callers must pass a unit whose damage stat is one of the three line types; the final
            // branch reads lineMultiStat without a check.
            if (lineStat != null)
            {
                lineLength = lineStat.lineLength;
                lineWidth = lineStat.lineWidth;
            }
            else if (splashLineStat != null)
            {
                lineLength = splashLineStat.lineLength;
                lineWidth = splashLineStat.lineWidth;
            }
            else
            {
                lineLength = lineMultiStat.lineLength;
                lineWidth = lineMultiStat.lineWidth;
            }
        }

        /// <summary>
        /// A vector 1000 long along a heading in millidegrees (0 is +Y).
        /// </summary>
        public static Vector2Fixed HeadingVector(long heading)
        {
            // Millidegrees are cut down to whole degrees for Trig; for example, 45999 becomes 45.
            // Sin gives x and Cos gives y, so heading 0 points along +Y and 90 degrees along +X.
            int degrees = (int)(heading / 1000L);
            return new Vector2Fixed(Trig.Sin(degrees), Trig.Cos(degrees));
        }

        /// <summary>
        /// Deals the typed damage to the target and to every valid splash target inside the
        /// rectangle, with the damage effect on each one hit.
        /// </summary>
        public static void ApplyRectangleDamage(Unit unit, Unit toUnit, RectangleSearch rectangleSearch, Vector2Fixed centerPoint, long length, long width, long heading, long damage, long damageVsBuilding, long damageVsTitan, IDamageEffect damageEffect)
        {
            List<Unit> targets = new List<Unit>();
            // The target goes in first, so it is hit even when it lies outside the strip or the
            // size is zero.
            targets.Add(toUnit);
            // A zero or negative length or width skips the search, leaving only the target.
            if (length > 0 && width > 0)
            {
                rectangleSearch.SetParameters(centerPoint, length, width, heading);
                foreach (ISpatialObject spatialObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(rectangleSearch, unit.unitStatsModifier.targetSearchStat.splashTargetPredicate))
                {
                    Unit target = spatialObject as Unit;
                    // Spatial objects that are not units are dropped, and the target is skipped
                    // here so it is not hit twice.
                    if (target != null && target != toUnit)
                    {
                        targets.Add(target);
                    }
                }
            }
            for (int i = 0; i < targets.Count; i++)
            {
                // Each target's damage is picked by its type, from the plain, building or titan
                // value.
                SimpleDamage.DealDamage(unit, targets[i], SimpleDamage.GetDamageBasedOnTargetType(unit, targets[i], damage, damageVsBuilding, damageVsTitan));
                if (damageEffect != null)
                {
                    damageEffect.ApplyDamageEffect(unit, targets[i]);
                }
            }
        }
    }
}
