/*
 * Integer helpers for the fixed-point math: maximum and clamp on plain integers, and an exact
 * integer square root that the fixed-point root scales into 1000 per unit.
 */
namespace Dalvodor.Lockstep.Math
{
    public static class IntExtensions
    {
        public static int Max(this int a, int b)
        {
            return a > b ? a : b;
        }

        public static long Max(this long a, long b)
        {
            return a > b ? a : b;
        }

        public static long Clamp(this long value, long min, long max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        /// <summary>
        /// The largest integer whose square is at most value; 0 for zero or negative values.
        /// </summary>
        public static long ISqrt(long value)
        {
            if (value <= 0)
            {
                return 0;
            }
            ulong remainder = (ulong)value;
            ulong result = 0;
            // Start from the highest even power of two a long can hold and shift down past the
            // value, so the digit-by-digit root only walks the bit pairs it needs.
            ulong bit = 1UL << 62;
            while (bit > remainder)
            {
                bit >>= 2;
            }
            while (bit != 0)
            {
                // Each round tries setting the next root bit, and halving result keeps it aligned
                // as bit shrinks. For 10, bit starts at 4 and the rounds leave result 4, then 3,
                // which is returned.
                if (remainder >= result + bit)
                {
                    remainder -= result + bit;
                    result = (result >> 1) + bit;
                }
                else
                {
                    result >>= 1;
                }
                bit >>= 2;
            }
            return (long)result;
        }

        /// <summary>
        /// Square root of a fixed-point value at 1000 per unit: ISqrtFixed(4000) is 2000.
        /// </summary>
        public static long ISqrtFixed(long value)
        {
            return ISqrt(value * 1000L);
        }
    }
}
