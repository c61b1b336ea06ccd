/*
 * Keeps a base duration and a signed per-mille sum, and caches the scaled duration that the
 * implicit int conversion returns. Increases and decreases add into the one sum, so equal opposing
 * effects cancel exactly.
 */
namespace Dalvodor.Siege.Game
{
    public class DurationModifier
    {
        private int baseStat;
        private int currentStat;
        /// <summary>
        /// Zero means unmodified; a negative sum lengthens the duration and a positive sum shortens
        /// it.
        /// </summary>
        private long currentMultiplier;

        public DurationModifier(int stat)
        {
            baseStat = stat;
            currentStat = stat;
            currentMultiplier = 0;
        }

        /// <summary>
        /// Subtracting pushes the sum negative, which CalculateCurrentStat treats as a lengthening.
        /// </summary>
        public void IncreaseDurationWithMutiplier(long multiplier)
        {
            currentMultiplier -= multiplier;
            currentStat = CalculateCurrentStat();
        }

        private int CalculateCurrentStat()
        {
            if (currentMultiplier == 0)
            {
                return baseStat;
            }
            else if (currentMultiplier < 0)
            {
                // Lengthening is linear: base 2000 with sum -500 gives 2000 * 1500 / 1000 = 3000.
                return (int)(baseStat * (-currentMultiplier + 1000L) / 1000L);
            }
            else
            {
                // Shortening divides, so a positive sum never reaches zero: base 2000 with sum
                // 1000 gives 2000 * 1000 / 2000 = 1000.
                return (int)(baseStat * 1000L / (1000L + currentMultiplier));
            }
        }

        public void DecreaseDurationWithMultiplier(long multiplier)
        {
            currentMultiplier += multiplier;
            currentStat = CalculateCurrentStat();
        }

        public void SetNewBaseStat(int baseStat)
        {
            this.baseStat = baseStat;
            currentStat = CalculateCurrentStat();
        }

        public void ResetToBaseStat()
        {
            currentMultiplier = 0;
            currentStat = baseStat;
        }

        public int GetBaseStat()
        {
            return baseStat;
        }

        public static implicit operator int(DurationModifier modifier)
        {
            return modifier.currentStat;
        }
    }
}
