/*
 * Extends the damage stat with a decay-over-time and slowing effect: tick length, decay per tick
 * with a separate titan value, slow duration, and the move-speed decreases for ordinary units and
 * titans, all read for the unit's level.
 */
namespace Dalvodor.Siege.Game
{
    public class DamageAndDecayStat : DamageStat
    {
        public readonly long tickDuration;
        public readonly long decayPerTick;
        public readonly long decayPerTickTitan;
        public readonly long slowDuration;
        public readonly int moveSpeedMultiplierDecrease;
        public readonly int moveSpeedDecreaseTitan;

        public DamageAndDecayStat(SharedDataDefinitions.UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            tickDuration = rule.Stats["tickDuration"][stats.level];
            decayPerTick = rule.Stats["decayPerTick"][stats.level];
            decayPerTickTitan = rule.Stats["decayPerTickTitan"][stats.level];
            slowDuration = rule.Stats["slowDuration"][stats.level];
            moveSpeedMultiplierDecrease = rule.Stats["moveSpeedMultiplierDecrease"][stats.level];
            moveSpeedDecreaseTitan = rule.Stats["moveSpeedDecreaseTitan"][stats.level];
        }
    }
}
