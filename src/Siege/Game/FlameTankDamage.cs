using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Damage over the strip of ground the flame tank has just set alight: FlameTankAttack sets
    /// the strip before each hit, and the target and everything in the strip take the damage and
    /// the damage effect.
    /// </summary>
    public class FlameTankDamage : IUnitDamage
    {
        private readonly Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();
        private readonly RectangleSearch rectangleSearch = new RectangleSearch();
        private Vector2Fixed centerPoint;
        private long length;
        private long width;
        private long heading;

        public void Initialize(Unit unit)
        {
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
            damageEffects[damageIndex] = damageEffect;
        }

        public void SetRectangleSearchParameters(Vector2Fixed centerPoint, long length, long width, long heading)
        {
            this.centerPoint = centerPoint;
            this.length = length;
            this.width = width;
            this.heading = heading;
        }

        public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit)
        {
            IDamageEffect damageEffect;
            damageEffects.TryGetValue(damageIndex, out damageEffect);
            DamageStatModifier damageStat = unit.unitStatsModifier.damageStat;
            LineDamage.ApplyRectangleDamage(unit, toUnit, rectangleSearch, centerPoint, length, width, heading, damageStat.damage, damageStat.damageVsBuilding, damageStat.damageVsTitan, damageEffect);
        }
    }
}
