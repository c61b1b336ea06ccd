using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using System;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Enacts a Damage Over Time effect on the target unit when a shot hits.
    /// </summary>
    public class DamageOverTimeEffect : IDamageEffect {
        /// <summary>
        /// The type of effect.
        /// </summary>
        public GameConstants.UnitEffectId unitEffectId;

        /// <summary>
        /// The amount of effect to apply in milliseconds
        /// </summary>
        public long millisecondsTillEffectExpires;

        /// <summary>
        /// The amount of per time in milliseonds to apply the damage.
        /// </summary>
        public long tickDuration;

        /// <summary>
        /// The damage over time to deal during the tick per second duration.
        /// </summary>
        public long damagePerTick;

        /// <summary>
        /// The damage over time to deal during the tick per second duration vs titans.
        /// </summary>
        public long damagePerTickVsTitan;

        /// <summary>
        /// The damage over time to deal during the tick per second duration vs buildings.
        /// </summary>
        public long damagePerTickVsBuilding;

        public void ApplyDamageEffect(Unit fromUnit, Unit toUnit) {
            long calcDamagePerTick = damagePerTick;
            // A target that is both building and titan takes the larger of the two values; a 0
            // here yields no per-tick damage rather than the base value.
            if (toUnit.unitStatsModifier.lifeStat.isBuilding && toUnit.unitStatsModifier.lifeStat.isTitan) {
                calcDamagePerTick = Math.Max(damagePerTickVsTitan, damagePerTickVsBuilding);
            } else if (toUnit.unitStatsModifier.lifeStat.isBuilding) {
                calcDamagePerTick = damagePerTickVsBuilding;
            } else if (toUnit.unitStatsModifier.lifeStat.isTitan) {
                calcDamagePerTick = damagePerTickVsTitan;
            }

            // A new effect is added on every hit; whether repeats stack or replace depends on
            // AddEffect.
            toUnit.AddEffect(new DamageOverTimeUnitEffect() {
                unitEffectId = this.unitEffectId,
                tickDuration = this.tickDuration,
                damagePerTick = calcDamagePerTick,
                millisecondsTillEffectExpires = this.millisecondsTillEffectExpires,
            });
        }
    }
}
