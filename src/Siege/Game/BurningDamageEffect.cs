namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Enacts a BurningUnitEffect on the target unit when a shot hits.
    /// </summary>
    public class BurningDamageEffect : IDamageEffect {
        /// <summary>
        /// The amount of effect to apply milliseconds. 0 = no effect.
        /// </summary>
        public long effectDuration;

        /// <summary>
        /// The time between damage ticks in milliseconds.
        /// </summary>
        public long tickDuration;

        /// <summary>
        /// The damage over time to deal during the tick per second duration.
        /// </summary>
        public long damagePerTick;

        /// <summary>
        /// The damage over time to deal during the tick per second duration vs
        /// titans.
        /// </summary>
        public long damagePerTickVsTitans;

        /// <summary>
        /// The damage over time to deal during the tick per second duration vs
        /// buildings.
        /// </summary>
        public long damagePerTickVsBuildings;

        public void ApplyDamageEffect(Unit fromUnit, Unit toUnit) {
            if(!toUnit.Alive) {
                return;
            }

            long finalDamagePerTick = damagePerTick;

            // Buildings and titans burn only when their own per-tick damage is set; 0 means they
            // are immune, not that the base value applies.
            if(toUnit.unitStatsModifier.lifeStat.isBuilding) {
                if(damagePerTickVsBuildings > 0) {
                    finalDamagePerTick = damagePerTickVsBuildings;
                } else {
                    return;
                }
            }

            // A unit that is both building and titan ends with the titan value, and needs both
            // values set to burn.
            if(toUnit.unitStatsModifier.lifeStat.isTitan) {
                if(damagePerTickVsTitans > 0) {
                    finalDamagePerTick = damagePerTickVsTitans;
                } else {
                    return;
                }
            }

            BurningUnitEffect burningUnitEffect = toUnit.GetUnitEffect<BurningUnitEffect>();
            if(burningUnitEffect == null) {
                burningUnitEffect = new BurningUnitEffect();
                burningUnitEffect.millisecondsTillEffectExpires = effectDuration;
                burningUnitEffect.tickDuration = tickDuration;
                burningUnitEffect.damagePerTick = finalDamagePerTick;
                toUnit.AddEffect(burningUnitEffect);
            } else {
                // Reapplying never stacks a second burn; it extends the duration and raises the
                // per-tick damage only if the new values are larger.
                if(effectDuration > burningUnitEffect.millisecondsTillEffectExpires) {
                    burningUnitEffect.millisecondsTillEffectExpires = effectDuration;
                }

                if(finalDamagePerTick > burningUnitEffect.damagePerTick) {
                    burningUnitEffect.damagePerTick = finalDamagePerTick;
                }
            }
        }
    }
}
