/*
 * Scales a long base stat by an additive per-mille multiplier starting at 1000; the value is
 * worked out on each conversion, not cached.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class LongModifier
    {
        private long baseStat;
        private long currentMultiplier;

        public LongModifier(long stat)
        {
            baseStat = stat;
            currentMultiplier = 1000L;
        }

        public void AddMutiplier(long multiplier)
        {
            currentMultiplier += multiplier;
        }

        public void SubtractMultiplier(long multiplier)
        {
            currentMultiplier -= multiplier;
        }

        public void ResetToBaseStat()
        {
            currentMultiplier = 1000L;
        }

        public long BaseStat()
        {
            return baseStat;
        }

        public static implicit operator long(LongModifier modifier)
        {
            // Clamped at zero: base 500 with a multiplier of -200 gives 0 instead of -100.
            return IntExtensions.Max(0L, modifier.baseStat * modifier.currentMultiplier / 1000L);
        }
    }
}
