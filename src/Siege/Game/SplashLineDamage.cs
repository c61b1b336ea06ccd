/*
 * Deals a line hit for each attack. ApplyDamage looks up the effect registered for the damage
 * index, sizes the line from the attacker, and passes a rectangle with the unit's three damage
 * values to LineDamage.ApplyRectangleDamage.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A piercing hit: the target and everything in a strip lineLength long and lineWidth wide
    /// that runs on past the target, away from the attacker.
    /// </summary>
    public class SplashLineDamage : IUnitDamage
    {
        private readonly Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();
        /// <summary>
        /// One search object is kept and reused for every hit by this instance.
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
            // An unregistered index leaves damageEffect null.
            damageEffects.TryGetValue(damageIndex, out damageEffect);
            long lineLength;
            long lineWidth;
            LineDamage.GetLineSize(unit, out lineLength, out lineWidth);
            long heading = Vector2Fixed.Heading(unit.Position, toUnit.Position);
            // The centre sits lineLength/2 along the heading beyond the target. For example, a
            // length of 8 gives an offset of HeadingVector(heading) * 4.
            Vector2Fixed centerPoint = toUnit.Position + LineDamage.HeadingVector(heading) * (lineLength / 2L);
            DamageStatModifier damageStat = unit.unitStatsModifier.damageStat;
            LineDamage.ApplyRectangleDamage(unit, toUnit, rectangleSearch, centerPoint, lineLength, lineWidth, heading, damageStat.damage, damageStat.damageVsBuilding, damageStat.damageVsTitan, damageEffect);
        }
    }
}
