/*
 * Fixed-point 2D vector arithmetic kept in integers, so every peer computes identical values. A
 * product of two fixed values divides by 1000 once to return to scale, and a quotient multiplies
 * by 1000 first. Lengths go through the integer square root, and Heading goes through the integer
 * atan2.
 */
using System;

namespace Dalvodor.Lockstep.Math
{
    /// <summary>
    /// A 2D vector in decimal fixed point: 1000 is one unit. A long scalar in products and
    /// quotients is itself fixed point, so v * 2000 doubles v and v * 500 halves it.
    /// </summary>
    [Serializable]
    public struct Vector2Fixed
    {
        public long X;
        public long Y;

        public Vector2Fixed(long x, long y)
        {
            X = x;
            Y = y;
        }

        public static Vector2Fixed Zero
        {
            get { return new Vector2Fixed(0L, 0L); }
        }

        public static Vector2Fixed Up
        {
            get { return new Vector2Fixed(0L, 1000L); }
        }

        public static Vector2Fixed Down
        {
            get { return new Vector2Fixed(0L, -1000L); }
        }

        public long Length
        {
            // X*X+Y*Y is at a million per unit, so its plain integer root comes back at 1000 per
            // unit: (3000, 4000) gives 5000.
            get { return IntExtensions.ISqrt(X * X + Y * Y); }
        }

        public long LengthSquared
        {
            // Dividing once by 1000 keeps the result at 1000 per unit: (3000, 4000) gives 25000,
            // which is 25 units.
            get { return (X * X + Y * Y) / 1000L; }
        }

        /// <summary>
        /// Length 1000 in the same direction; the zero vector stays zero.
        /// </summary>
        public Vector2Fixed Normalized
        {
            get
            {
                long length = Length;
                if (length == 0)
                {
                    return Zero;
                }
                // Multiplying before dividing keeps precision: (3000, 4000) with length 5000 gives
                // (600, 800).
                return new Vector2Fixed(X * 1000L / length, Y * 1000L / length);
            }
        }

        /// <summary>
        /// Millidegrees in [0, 360000) from 'from' toward 'to', with 0 along +Y and 90000 along +X.
        /// </summary>
        public static long Heading(Vector2Fixed from, Vector2Fixed to)
        {
            // The X difference goes in as Atan2Deg's y and the Y difference as its x. The angle is
            // therefore measured from +Y toward +X, so a target along +X gives 90000.
            long heading = Trig.Atan2Deg(to.X - from.X, to.Y - from.Y);
            if (heading < 0)
            {
                // Adding a full turn moves negative angles into [0, 360000): a target along -X
                // gives -90000, which becomes 270000.
                heading += 360000L;
            }
            return heading;
        }

        public static long Distance(Vector2Fixed a, Vector2Fixed b)
        {
            return (a - b).Length;
        }

        public static Vector2Fixed operator +(Vector2Fixed a, Vector2Fixed b)
        {
            return new Vector2Fixed(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2Fixed operator -(Vector2Fixed a, Vector2Fixed b)
        {
            return new Vector2Fixed(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2Fixed operator -(Vector2Fixed a)
        {
            return new Vector2Fixed(-a.X, -a.Y);
        }

        public static Vector2Fixed operator *(Vector2Fixed a, long scalar)
        {
            return new Vector2Fixed(a.X * scalar / 1000L, a.Y * scalar / 1000L);
        }

        public static Vector2Fixed operator *(long scalar, Vector2Fixed a)
        {
            return a * scalar;
        }

        public static Vector2Fixed operator /(Vector2Fixed a, long scalar)
        {
            // The 1000 is applied first so the quotient stays fixed point: (3000, 0) / 2000 gives
            // (1500, 0). A zero scalar throws DivideByZeroException.
            return new Vector2Fixed(a.X * 1000L / scalar, a.Y * 1000L / scalar);
        }

        /// <summary>
        /// Dot product in fixed point.
        /// </summary>
        public static long operator *(Vector2Fixed a, Vector2Fixed b)
        {
            return (a.X * b.X + a.Y * b.Y) / 1000L;
        }

        public static bool operator ==(Vector2Fixed a, Vector2Fixed b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Vector2Fixed a, Vector2Fixed b)
        {
            return a.X != b.X || a.Y != b.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2Fixed && this == (Vector2Fixed)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() << 7);
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", X, Y);
        }
    }
}
