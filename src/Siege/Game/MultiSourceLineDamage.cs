/*
 * Applies line damage for one attack of a multi-attack unit. It finds the strip's start, sizes the
 * strip with LineDamage.GetLineSize, aims it from that start at the target, and passes the
 * rectangle to LineDamage.ApplyRectangleDamage with the unit's damage stats and the effect stored
 * for that attack index.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Line damage for a unit with several attack points: the strip for attack i starts at that
    /// attack's position offset and points at the target.
    /// </summary>
    public class MultiSourceLineDamage : IUnitDamage
    {
        /// <summary>
        /// Keyed by attack index. An index that was never set finds no entry, so the damage goes
        /// out with a null effect.
        /// </summary>
        private readonly Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();
        /// <summary>
        /// One search object serves every ApplyDamage call instead of allocating one per hit.
        /// </summary>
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
            Vector2Fixed source = unit.Position;
            MultipleAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
            // The unit's position is kept when its attack stat is not a multi-attack modifier, or
            // when the index is past the last offset.
            if (attackStat != null && damageIndex < attackStat.attackPositionOffsets.Length)
            {
                source = source + attackStat.attackPositionOffsets[damageIndex];
            }
            long lineLength;
            long lineWidth;
            LineDamage.GetLineSize(unit, out lineLength, out lineWidth);
            long heading = Vector2Fixed.Heading(source, toUnit.Position);
            // The centre is half a length ahead of the source, so the strip begins at the source.
            // For example, a length of 10 puts the centre 5 ahead along the heading.
            Vector2Fixed centerPoint = source + LineDamage.HeadingVector(heading) * (lineLength / 2L);
            DamageStatModifier damageStat = unit.unitStatsModifier.damageStat;
            LineDamage.ApplyRectangleDamage(unit, toUnit, rectangleSearch, centerPoint, lineLength, lineWidth, heading, damageStat.damage, damageStat.damageVsBuilding, damageStat.damageVsTitan, damageEffect);
        }
    }
}
