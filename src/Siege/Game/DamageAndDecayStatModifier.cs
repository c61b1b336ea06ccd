/*
 * Mirrors DamageAndDecayStat field by field, wrapping each value in a modifier that starts at the
 * base stat: the long timings and decay amounts in LongModifier, the int speed decreases in
 * IntModifier. Effects then scale each field on its own.
 */
namespace Dalvodor.Siege.Game
{
    public class DamageAndDecayStatModifier : DamageStatModifier
    {
        public LongModifier tickDuration;
        public LongModifier decayPerTick;
        public LongModifier decayPerTickTitan;
        public LongModifier slowDuration;
        public IntModifier moveSpeedMultiplierDecrease;
        public IntModifier moveSpeedDecreaseTitan;

        public DamageAndDecayStatModifier(DamageAndDecayStat stat) : base(stat)
        {
            tickDuration = new LongModifier(stat.tickDuration);
            decayPerTick = new LongModifier(stat.decayPerTick);
            decayPerTickTitan = new LongModifier(stat.decayPerTickTitan);
            slowDuration = new LongModifier(stat.slowDuration);
            moveSpeedMultiplierDecrease = new IntModifier(stat.moveSpeedMultiplierDecrease);
            moveSpeedDecreaseTitan = new IntModifier(stat.moveSpeedDecreaseTitan);
        }
    }
}
