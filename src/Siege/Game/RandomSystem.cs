namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The simulation's shared random numbers: a 32-bit Mersenne Twister (MT19937) seeded with the
    /// battle seed, so every peer and every replay draws the same sequence. Integer only.
    /// </summary>
    public class RandomSystem
    {
        private const int N = 624;
        private const int M = 397;
        private const uint MATRIX_A = 0x9908b0dfU;
        private const uint UPPER_MASK = 0x80000000U;
        private const uint LOWER_MASK = 0x7fffffffU;

        private readonly uint[] mt = new uint[N];
        private int mti = N + 1;

        public void init_genrand(uint s)
        {
            mt[0] = s;
            for (mti = 1; mti < N; mti++)
            {
                mt[mti] = 1812433253U * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
            }
        }

        /// <summary>
        /// The next number on [0, 0xffffffff].
        /// </summary>
        public uint genrand_int32()
        {
            uint y;
            if (mti >= N)
            {
                if (mti == N + 1)
                {
                    init_genrand(5489U);
                }
                int kk;
                for (kk = 0; kk < N - M; kk++)
                {
                    y = (mt[kk] & UPPER_MASK) | (mt[kk + 1] & LOWER_MASK);
                    mt[kk] = mt[kk + M] ^ (y >> 1) ^ ((y & 1U) != 0 ? MATRIX_A : 0U);
                }
                for (; kk < N - 1; kk++)
                {
                    y = (mt[kk] & UPPER_MASK) | (mt[kk + 1] & LOWER_MASK);
                    mt[kk] = mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1U) != 0 ? MATRIX_A : 0U);
                }
                y = (mt[N - 1] & UPPER_MASK) | (mt[0] & LOWER_MASK);
                mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1U) != 0 ? MATRIX_A : 0U);
                mti = 0;
            }

            y = mt[mti++];
            y ^= y >> 11;
            y ^= (y << 7) & 0x9d2c5680U;
            y ^= (y << 15) & 0xefc60000U;
            y ^= y >> 18;
            return y;
        }

        /// <summary>
        /// A number on [0, n); 0 when n is not positive.
        /// </summary>
        public int genrand_intToN(int n)
        {
            if (n <= 0)
            {
                return 0;
            }
            return (int)(((ulong)genrand_int32() * (ulong)n) >> 32);
        }

        /// <summary>
        /// A number on [a, b], both ends included; a when b is below a.
        /// </summary>
        public int genrand_intOnInterval(int a, int b)
        {
            if (b <= a)
            {
                return a;
            }
            return a + genrand_intToN(b - a + 1);
        }

        /// <summary>
        /// The state word the next draw starts from, without drawing; for the frame hash.
        /// </summary>
        public uint peek_state()
        {
            return mt[mti % N] ^ (uint)mti;
        }
    }
}
