namespace Dalvodor.Lockstep.Math
{
    /// <summary>
    /// 64-bit FNV-1a folded one byte at a time, so a hash can be built up value by value. Wider
    /// values are folded low byte first.
    /// </summary>
    public static class FNVIncrementalHash
    {
        public const ulong OffsetBasis = 14695981039346656037UL;
        private const ulong Prime = 1099511628211UL;

        public static ulong CalculateIncrementalHash(byte value, ulong hash)
        {
            hash ^= value;
            hash *= Prime;
            return hash;
        }

        public static ulong CalculateIncrementalHash(int value, ulong hash)
        {
            uint bits = (uint)value;
            for (int i = 0; i < 4; i++)
            {
                hash = CalculateIncrementalHash((byte)(bits >> (8 * i)), hash);
            }
            return hash;
        }

        public static ulong CalculateIncrementalHash(long value, ulong hash)
        {
            ulong bits = (ulong)value;
            for (int i = 0; i < 8; i++)
            {
                hash = CalculateIncrementalHash((byte)(bits >> (8 * i)), hash);
            }
            return hash;
        }
    }
}
