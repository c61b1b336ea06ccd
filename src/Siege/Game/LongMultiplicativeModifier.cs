/*
 * Scales a long base stat by lists of per-mille multipliers and divisors applied in turn, so
 * effects compound instead of adding. Every add or remove rebuilds the multiplier from scratch and
 * caches the clamped result that the implicit conversion returns. Removal goes by value, so
 * callers remove exactly the amount they added.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class LongMultiplicativeModifier
    {
        private long baseStat;
        private long currentMultiplier;
        private long currentStat;
        private List<long> multipliers;
        private List<long> divisors;

        public LongMultiplicativeModifier(long stat)
        {
            baseStat = stat;
            currentMultiplier = 1000L;
            multipliers = new List<long>();
            divisors = new List<long>();
            CalculateCurrentMultiplier();
        }

        /// <summary>
        /// Multipliers are applied before divisors, each step truncating: two +500 multipliers and
        /// a 200 divisor give 1000 to 1500 to 2250 to 1800, so base 100 becomes 180.
        /// </summary>
        public void CalculateCurrentMultiplier()
        {
            currentMultiplier = 1000L;
            for (int i = 0; i < multipliers.Count; i++)
            {
                currentMultiplier = currentMultiplier * (multipliers[i] + 1000L) / 1000L;
            }
            for (int i = 0; i < divisors.Count; i++)
            {
                currentMultiplier = currentMultiplier * (1000L - divisors[i]) / 1000L;
            }
            currentStat = IntExtensions.Max(0L, baseStat * currentMultiplier / 1000L);
        }

        public void AddMultiplier(long multiplier)
        {
            // Negative amounts throw; reductions go through AddDivisor instead.
            if (multiplier >= 0)
            {
                multipliers.Add(multiplier);
                CalculateCurrentMultiplier();
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        public void SubtractMultiplier(long multiplier)
        {
            // Remove drops only the first matching entry, so duplicates need one call each; an
            // amount never added changes nothing but still triggers a recompute.
            if (multipliers.Contains(multiplier))
            {
                multipliers.Remove(multiplier);
            }
            CalculateCurrentMultiplier();
        }

        public void AddDivisor(long divisor)
        {
            // A divisor must lie between 0 and 1000 inclusive; 1000 drives the multiplier, and so
            // the stat, to zero.
            if (divisor > 1000L || divisor < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            divisors.Add(divisor);
            CalculateCurrentMultiplier();
        }

        public void SubtractDivisor(long divisor)
        {
            if (divisors.Contains(divisor))
            {
                divisors.Remove(divisor);
            }
            CalculateCurrentMultiplier();
        }

        public void ResetToBaseStat()
        {
            // currentStat is recalculated here, so the implicit conversion returns the base stat
            // at once.
            multipliers = new List<long>();
            divisors = new List<long>();
            CalculateCurrentMultiplier();
        }

        public long BaseStat()
        {
            return baseStat;
        }

        public static implicit operator long(LongMultiplicativeModifier modifier)
        {
            return modifier.currentStat;
        }
    }
}
