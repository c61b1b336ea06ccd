/*
 * Tracks an int bit mask against its base flags; bits can be set, cleared, or put back to their
 * base state selectively or all at once.
 */
namespace Dalvodor.Siege.Game
{
    public class ObjectFlagModifier
    {
        private int flagStat;
        private int currentFlags;

        public ObjectFlagModifier(int stat)
        {
            flagStat = stat;
            currentFlags = flagStat;
        }

        public void SetFlags(int flags)
        {
            currentFlags = currentFlags | flags;
        }

        public void ClearFlags(int flags)
        {
            currentFlags = currentFlags & ~flags;
        }

        public void ResetFlagsToBase(int flags)
        {
            // Only the bits in flags are touched: base 0101, current 0011 and flags 0110 give 0001
            // OR 0100 = 0101.
            currentFlags = (currentFlags & ~flags) | (flagStat & flags);
        }

        public void ResetToBaseStat()
        {
            currentFlags = flagStat;
        }

        public static implicit operator int(ObjectFlagModifier modifier)
        {
            return modifier.currentFlags;
        }
    }
}
