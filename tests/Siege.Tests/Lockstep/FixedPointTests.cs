using Dalvodor.Lockstep.Math;
using Xunit;

namespace Siege.Tests.Lockstep
{
    public class FixedPointTests
    {
        [Fact]
        public void One_unit_is_1000()
        {
            Vector2Fixed v = new Vector2Fixed(3000, 4000);

            Assert.Equal(5000, v.Length);
            Assert.Equal(25000, v.LengthSquared);
            Assert.Equal(5000, Vector2Fixed.Distance(v, Vector2Fixed.Zero));
        }

        [Fact]
        public void A_long_scalar_is_itself_fixed_point()
        {
            Vector2Fixed v = new Vector2Fixed(3000, -4000);

            Assert.Equal(new Vector2Fixed(6000, -8000), v * 2000L);
            Assert.Equal(new Vector2Fixed(1500, -2000), 500L * v);
            Assert.Equal(new Vector2Fixed(1500, -2000), v / 2000L);
            Assert.Equal(new Vector2Fixed(0, 5000), Vector2Fixed.Up * 100 * 50000L);
        }

        [Fact]
        public void Vector_times_vector_is_the_dot_product()
        {
            Vector2Fixed moved = new Vector2Fixed(3000, 4000);

            Assert.Equal(3000, moved * new Vector2Fixed(1000, 0));
            Assert.Equal(4000, moved * Vector2Fixed.Up);
        }

        [Fact]
        public void Normalized_has_length_1000_and_zero_stays_zero()
        {
            Assert.Equal(new Vector2Fixed(600, 800), new Vector2Fixed(3000, 4000).Normalized);
            Assert.Equal(Vector2Fixed.Zero, Vector2Fixed.Zero.Normalized);
        }

        [Fact]
        public void Sin_and_Cos_take_degrees_and_scale_by_1000()
        {
            Assert.Equal(0, Trig.Sin(0));
            Assert.Equal(500, Trig.Sin(30));
            Assert.Equal(1000, Trig.Sin(90));
            Assert.Equal(1000, Trig.Cos(0));
            Assert.Equal(-1000, Trig.Cos(180));
            Assert.Equal(-1000, Trig.Sin(-90));
            Assert.Equal(1000, Trig.Sin(450));
            Assert.Equal(-707, Trig.Sin(225));
        }

        [Fact]
        public void Heading_agrees_with_Sin_for_X_and_Cos_for_Y()
        {
            for (int degrees = 0; degrees < 360; degrees += 7)
            {
                Vector2Fixed direction = new Vector2Fixed(Trig.Sin(degrees), Trig.Cos(degrees));

                long heading = Vector2Fixed.Heading(Vector2Fixed.Zero, direction);

                Assert.InRange(heading, degrees * 1000L - 1000, degrees * 1000L + 1000);
            }
        }

        [Fact]
        public void Atan2Deg_gives_millidegrees_from_plus_X()
        {
            Assert.Equal(0, Trig.Atan2Deg(0, 5000));
            Assert.Equal(90000, Trig.Atan2Deg(5000, 0));
            Assert.Equal(180000, Trig.Atan2Deg(0, -5000));
            Assert.Equal(-90000, Trig.Atan2Deg(-5000, 0));
            Assert.InRange(Trig.Atan2Deg(1000, 1000), 44999, 45001);
            Assert.InRange(Trig.Atan2Deg(1000, -1732), 149999, 150001);
        }

        [Fact]
        public void ISqrtFixed_is_the_square_root_in_fixed_point()
        {
            Assert.Equal(2000, IntExtensions.ISqrtFixed(4000));
            Assert.Equal(2500, IntExtensions.ISqrtFixed(6250));
            Assert.Equal(3, IntExtensions.ISqrt(15));
            Assert.Equal(0, IntExtensions.ISqrtFixed(-5));
        }

        [Fact]
        public void Clamp_and_Max_work_as_long_extensions()
        {
            Assert.Equal(0, (-5L).Clamp(0, 10));
            Assert.Equal(10, 50L.Clamp(0, 10));
            Assert.Equal(7, 3L.Max(7));
            Assert.Equal(7, IntExtensions.Max(7, 3));
        }

        [Fact]
        public void FNV_hash_folds_bytes_as_FNV_1a()
        {
            ulong hash = FNVIncrementalHash.CalculateIncrementalHash((byte)'a', FNVIncrementalHash.OffsetBasis);

            Assert.Equal(0xaf63dc4c8601ec8cUL, hash);
        }
    }
}
