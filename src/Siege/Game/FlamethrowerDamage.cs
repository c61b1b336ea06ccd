using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A jet of flame from the attacker at its target: everything in the line stat's strip (or,
    /// for a unit without one, within splashRadius of the target) takes the damage and is set
    /// alight by the damage effect.
    /// </summary>
    public class FlamethrowerDamage : IUnitDamage
    {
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
            DamageStatModifier damageStat = unit.unitStatsModifier.damageStat;
            if (damageStat is LineDamageStatModifier || damageStat is SplashLineDamageStatModifier || damageStat is LineMultiDamageStatModifier)
            {
                long lineLength;
                long lineWidth;
                LineDamage.GetLineSize(unit, out lineLength, out lineWidth);
                long heading = Vector2Fixed.Heading(unit.Position, toUnit.Position);
                Vector2Fixed centerPoint = unit.Position + LineDamage.HeadingVector(heading) * (lineLength / 2L);
                LineDamage.ApplyRectangleDamage(unit, toUnit, rectangleSearch, centerPoint, lineLength, lineWidth, heading, damageStat.damage, damageStat.damageVsBuilding, damageStat.damageVsTitan, damageEffect);
            }
            else
            {
                SimpleDamage.ApplySplashDamage(unit, toUnit, damageStat.damage, damageStat.damageVsBuilding, damageStat.damageVsTitan, damageStat.splashRadius, damageEffect);
            }
        }
    }
}
