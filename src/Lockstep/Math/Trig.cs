namespace Dalvodor.Lockstep.Math
{
    /// <summary>
    /// Integer trigonometry for the simulation. Sin and Cos take whole degrees and return values
    /// scaled by 1000; with Sin as X and Cos as Y, heading 0 points along +Y.
    /// </summary>
    public static class Trig
    {
        private static readonly int[] sinTable =
        {
            0, 17, 35, 52, 70, 87, 105, 122, 139, 156, 174, 191, 208, 225, 242, 259, 276, 292, 309, 326,
            342, 358, 375, 391, 407, 423, 438, 454, 469, 485, 500, 515, 530, 545, 559, 574, 588, 602, 616, 629,
            643, 656, 669, 682, 695, 707, 719, 731, 743, 755, 766, 777, 788, 799, 809, 819, 829, 839, 848, 857,
            866, 875, 883, 891, 899, 906, 914, 921, 927, 934, 940, 946, 951, 956, 961, 966, 970, 974, 978, 982,
            985, 988, 990, 993, 995, 996, 998, 999, 999, 1000, 1000
        };

        // atan(2^-i) in microdegrees, for the CORDIC steps of Atan2Deg.
        private static readonly long[] atanTable =
        {
            45000000, 26565051, 14036243, 7125016, 3576334, 1789911, 895174, 447614, 223811, 111906,
            55953, 27976, 13988, 6994, 3497, 1749, 874, 437, 219, 109, 55, 27, 14, 7, 3, 2, 1
        };

        public static int Sin(int degrees)
        {
            int d = degrees % 360;
            if (d < 0)
            {
                d += 360;
            }
            if (d <= 90)
            {
                return sinTable[d];
            }
            if (d <= 180)
            {
                return sinTable[180 - d];
            }
            if (d <= 270)
            {
                return -sinTable[d - 180];
            }
            return -sinTable[360 - d];
        }

        public static int Cos(int degrees)
        {
            return Sin(degrees + 90);
        }

        /// <summary>
        /// The angle of (x, y) from +X toward +Y in millidegrees, in (-180000, 180000]; 0 for the
        /// zero vector.
        /// </summary>
        public static long Atan2Deg(long y, long x)
        {
            if (x == 0 && y == 0)
            {
                return 0;
            }
            long baseAngle = 0;
            if (x < 0)
            {
                // Turn the vector half way round so it lies in the right half plane, where the
                // CORDIC steps converge, and add the half turn back at the end.
                x = -x;
                y = -y;
                baseAngle = 180000000L;
            }
            while (x > (1L << 32) || y > (1L << 32) || y < -(1L << 32))
            {
                x >>= 1;
                y >>= 1;
            }
            while (x < (1L << 30) && y < (1L << 30) && y > -(1L << 30))
            {
                x <<= 1;
                y <<= 1;
            }
            long angle = 0;
            for (int i = 0; i < atanTable.Length; i++)
            {
                long nx;
                if (y > 0)
                {
                    nx = x + (y >> i);
                    y = y - (x >> i);
                    angle += atanTable[i];
                }
                else
                {
                    nx = x - (y >> i);
                    y = y + (x >> i);
                    angle -= atanTable[i];
                }
                x = nx;
            }
            long micro = baseAngle + angle;
            long result = micro >= 0 ? (micro + 500) / 1000 : -((-micro + 500) / 1000);
            if (result <= -180000L)
            {
                result += 360000L;
            }
            else if (result > 180000L)
            {
                result -= 360000L;
            }
            return result;
        }
    }
}
