/*
 * Scales an int base stat by a running per-mille multiplier that starts at 1000, and caches the
 * result for the implicit int conversion.
 */
namespace Dalvodor.Siege.Game
{
    public class IntModifier
    {
        private int baseStat;
        private int currentStat;
        private long currentMultiplier;

        public IntModifier(int stat)
        {
            baseStat = stat;
            currentStat = stat;
            currentMultiplier = 1000L;
        }

        public void AddMutiplier(long multiplier)
        {
            currentMultiplier += multiplier;
            // Stacking is additive: base 200 with +500 then +250 gives a multiplier of 1750 and
            // 200 * 1750 / 1000 = 350; the product is taken in long before truncating to int.
            currentStat = (int)(baseStat * currentMultiplier / 1000L);
        }

        /// <summary>
        /// A multiplier taken below zero gives a negative value here; LongModifier, by contrast,
        /// clamps at zero.
        /// </summary>
        public void SubtractMultiplier(long multiplier)
        {
            currentMultiplier -= multiplier;
            currentStat = (int)(baseStat * currentMultiplier / 1000L);
        }

        public void SetNewBaseStat(int baseStat)
        {
            this.baseStat = baseStat;
            currentStat = (int)(baseStat * currentMultiplier / 1000L);
        }

        public void ResetToBaseStat()
        {
            currentMultiplier = 1000L;
            currentStat = baseStat;
        }

        public int GetBaseStat()
        {
            return baseStat;
        }

        public long GetCurrentMultiplier()
        {
            return currentMultiplier;
        }

        public static implicit operator int(IntModifier modifier)
        {
            return modifier.currentStat;
        }
    }
}
