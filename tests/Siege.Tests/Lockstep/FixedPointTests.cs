/*
 * Checks the conventions of the lockstep fixed-point math, where 1000 stands for one unit,
 * products and quotients are rescaled by 1000, and Atan2Deg and Heading answer in millidegrees.
 * Each test compares hand-computed values against vector length, scaling, dot product and
 * normalization, the degree-based trig and heading functions, the integer square roots, the long
 * Clamp and Max extensions, and one step of the FNV hash.
 */
using Dalvodor.Lockstep.Math;
using Xunit;

namespace Siege.Tests.Lockstep
{
    public class FixedPointTests
    {
        [Fact]
        public void OneUnitIs1000()
        {
            Vector2Fixed v = new Vector2Fixed(3000, 4000);

            // (3, 4) has length 5, and LengthSquared is rescaled too: 3000·3000/1000 +
            // 4000·4000/1000 = 25000.
            Assert.Equal(5000, v.Length);
            Assert.Equal(25000, v.LengthSquared);
            Assert.Equal(5000, Vector2Fixed.Distance(v, Vector2Fixed.Zero));
        }

        [Fact]
        public void ALongScalarIsItselfFixedPoint()
        {
            Vector2Fixed v = new Vector2Fixed(3000, -4000);

            // A scalar of 2000 means 2.0, so 3000·2000/1000 = 6000; dividing by 2000 gives
            // 3000·1000/2000 = 1500.
            Assert.Equal(new Vector2Fixed(6000, -8000), v * 2000L);
            Assert.Equal(new Vector2Fixed(1500, -2000), 500L * v);
            Assert.Equal(new Vector2Fixed(1500, -2000), v / 2000L);
            // The expected value fits both steps rescaling by 1000: (0, 1000)·100 gives (0, 100),
            // and then ·50000 gives (0, 5000).
            Assert.Equal(new Vector2Fixed(0, 5000), Vector2Fixed.Up * 100 * 50000L);
        }

        [Fact]
        public void VectorTimesVectorIsTheDotProduct()
        {
            Vector2Fixed moved = new Vector2Fixed(3000, 4000);

            // The dot product is rescaled as well: 3000·1000/1000 + 4000·0 = 3000.
            Assert.Equal(3000, moved * new Vector2Fixed(1000, 0));
            Assert.Equal(4000, moved * Vector2Fixed.Up);
        }

        [Fact]
        public void NormalizedHasLength1000AndZeroStaysZero()
        {
            // (3, 4) divided by its length 5 gives (0.6, 0.8); the zero vector has no direction
            // and comes back as zero.
            Assert.Equal(new Vector2Fixed(600, 800), new Vector2Fixed(3000, 4000).Normalized);
            Assert.Equal(Vector2Fixed.Zero, Vector2Fixed.Zero.Normalized);
        }

        [Fact]
        public void SinAndCosTakeDegreesAndScaleBy1000()
        {
            Assert.Equal(0, Trig.Sin(0));
            Assert.Equal(500, Trig.Sin(30));
            Assert.Equal(1000, Trig.Sin(90));
            Assert.Equal(1000, Trig.Cos(0));
            Assert.Equal(-1000, Trig.Cos(180));
            Assert.Equal(-1000, Trig.Sin(-90));
            Assert.Equal(1000, Trig.Sin(450));
            // Inputs outside 0 to 360 wrap, so 450 matches 90, and sin 225° ≈ -0.7071 comes out as
            // -707.
            Assert.Equal(-707, Trig.Sin(225));
        }

        [Fact]
        public void HeadingAgreesWithSinForXAndCosForY()
        {
            for (int degrees = 0; degrees < 360; degrees += 7)
            {
                // The direction (sin, cos) points at the heading measured from +Y toward +X, so
                // Heading must return about degrees·1000, within one degree either side.
                Vector2Fixed direction = new Vector2Fixed(Trig.Sin(degrees), Trig.Cos(degrees));

                long heading = Vector2Fixed.Heading(Vector2Fixed.Zero, direction);

                Assert.InRange(heading, degrees * 1000L - 1000, degrees * 1000L + 1000);
            }
        }

        [Fact]
        public void Atan2DegGivesMillidegreesFromPlusX()
        {
            Assert.Equal(0, Trig.Atan2Deg(0, 5000));
            Assert.Equal(90000, Trig.Atan2Deg(5000, 0));
            Assert.Equal(180000, Trig.Atan2Deg(0, -5000));
            Assert.Equal(-90000, Trig.Atan2Deg(-5000, 0));
            Assert.InRange(Trig.Atan2Deg(1000, 1000), 44999, 45001);
            // Atan2Deg takes y first; (1000, -1732) lies about 150° from +X, and one millidegree
            // of error is allowed either way.
            Assert.InRange(Trig.Atan2Deg(1000, -1732), 149999, 150001);
        }

        [Fact]
        public void ISqrtFixedIsTheSquareRootInFixedPoint()
        {
            // ISqrtFixed keeps the 1000 scale, so √4.0 = 2.0 and √6.25 = 2.5; plain ISqrt(15)
            // floors to 3, and a negative input gives 0.
            Assert.Equal(2000, IntExtensions.ISqrtFixed(4000));
            Assert.Equal(2500, IntExtensions.ISqrtFixed(6250));
            Assert.Equal(3, IntExtensions.ISqrt(15));
            Assert.Equal(0, IntExtensions.ISqrtFixed(-5));
        }

        [Fact]
        public void ClampAndMaxWorkAsLongExtensions()
        {
            Assert.Equal(0, (-5L).Clamp(0, 10));
            Assert.Equal(10, 50L.Clamp(0, 10));
            Assert.Equal(7, 3L.Max(7));
            Assert.Equal(7, IntExtensions.Max(7, 3));
        }

        [Fact]
        public void FNVHashFoldsBytesAsFNV1a()
        {
            ulong hash = FNVIncrementalHash.CalculateIncrementalHash((byte)'a', FNVIncrementalHash.OffsetBasis);

            // One step folds a single byte into the offset basis, and the result must equal a
            // fixed expected value.
            Assert.Equal(0xaf63dc4c8601ec8cUL, hash);
        }
    }
}
