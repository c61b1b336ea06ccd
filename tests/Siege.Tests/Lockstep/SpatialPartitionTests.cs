/*
 * Tests of SpatialPartition's distance helpers, its overlap shapes, and its nearest, farthest and
 * priority queries over Thing objects. Partition adds the things to a simulation and only then
 * initializes a partition over that simulation, so every query in these tests searches what was
 * added there. Queries filter candidates by objectFlags through a predicate, mostly IsBlue, and
 * some also take an object filter, a minimum radius or a priority rule. Distances are edge to
 * edge: the centre distance, measured the DnD way, minus the radii.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Xunit;

namespace Siege.Tests.Lockstep
{
    public class SpatialPartitionTests
    {
        /// <summary>
        /// RED_GROUND and BLUE_GROUND share bit 4 and BLUE_AIR carries 8 instead. IsBlue tests only
        /// bit 2, so it accepts both blue values and rejects RED_GROUND.
        /// </summary>
        private const int RED_GROUND = 1 | 4;
        private const int BLUE_GROUND = 2 | 4;
        private const int BLUE_AIR = 2 | 8;

        /// <summary>
        /// Positions and radii are in the partition's units; Partition's summary calls a
        /// boxDimension of 2000 a 2 m box.
        /// </summary>
        private static Thing At(string name, long x, long y, long radius, int flags)
        {
            return new Thing { name = name, spPosition = new Vector2Fixed(x, y), spRadius = radius, objectFlags = flags };
        }

        /// <summary>
        /// A partition of 10 by 80 boxes of 2 m over the simulation, its things added first.
        /// </summary>
        internal static SpatialPartition Partition(ILockstepSimulation simulation, params Thing[] things)
        {
            // The things go into the simulation before InitializePartition, so the partition is
            // initialized over a simulation that already holds them.
            foreach (Thing thing in things)
            {
                simulation.AddSimulant(thing);
            }
            // 10 boxes of 2000 span 20000 and 80 span 160000, and each offset is half of its span
            // (10000 and 80000). The last test places "corner" at (9500, 79500), near that far
            // edge, and "outside" at (-15000, -90000), beyond it.
            SpatialPartitionParameters parameters = new SpatialPartitionParameters
            {
                boxDimension = 2000,
                boxesPerRow = 10,
                boxesPerColumn = 80,
                xCoordinateOffset = 10000,
                yCoordinateOffset = 80000,
                maximumSmallObjectRadius = 1000,
                minimumHugeObjectRadius = 4000,
                doDistanceCheckForNeighbors = true
            };
            SpatialPartition partition = new SpatialPartition();
            partition.InitializePartition(parameters, simulation);
            return partition;
        }

        /// <summary>
        /// Used as the flag predicate: it passes any value with bit 2 set, whatever else is set.
        /// </summary>
        private static bool IsBlue(int flags)
        {
            return (flags & 2) != 0;
        }

        [Fact]
        public void DistanceIsDnDStyleLongerAxisPlusHalfTheShorter()
        {
            // The axes are taken as absolute values 3000 and 4000: the longer one, 4000, plus half
            // the shorter, 1500, gives 5500.
            Assert.Equal(5500, SpatialPartition.GetDnDStyleDistance(new Vector2Fixed(3000, -4000)));
            // The centres are 3000 apart on one axis (3000 + 0 / 2); subtracting both 500 radii
            // leaves 2000 between the edges.
            Assert.Equal(2000, SpatialPartition.GetDistanceBetweenObjects(At("a", 0, 0, 500, 0), At("b", 3000, 0, 500, 0)));
        }

        [Fact]
        public void AnObjectIsInARadiusWhenItsEdgeIs()
        {
            // The centre is 1500 away, so a radius of 500 puts the near edge exactly at 1000,
            // which counts as inside. With a radius of 400 the edge sits at 1100, which does not.
            Assert.True(SpatialPartition.ObjectInRadius(Vector2Fixed.Zero, 1000, At("a", 1500, 0, 500, 0)));
            Assert.False(SpatialPartition.ObjectInRadius(Vector2Fixed.Zero, 1000, At("a", 1500, 0, 400, 0)));
            // This is the same geometry as the inside case, but RED_GROUND fails IsBlue, so flags
            // are checked as well as distance.
            Assert.False(SpatialPartition.ValidObjectInRadius(Vector2Fixed.Zero, 1000, At("a", 1500, 0, 500, RED_GROUND), IsBlue));
        }

        [Fact]
        public void ARectangleHoldsObjectsThatReachInsideIt()
        {
            // If width and height are full extents, the rectangle covers x from -1000 to 3000 and
            // y from 0 to 2000.
            OverlapRect rect = new OverlapRect { centerPoint = new Vector2Fixed(1000, 1000), width = 4000, height = 2000 };

            // The point at x 2900 lies inside. At y 2500 the object is 500 above the top, and a
            // radius of 600 lets its edge reach back inside.
            Assert.True(rect.ObjectInShape(At("a", 2900, 1000, 0, 0)));
            Assert.False(rect.ObjectInShape(At("a", 1000, 2500, 0, 0)));
            Assert.True(rect.ObjectInShape(At("a", 1000, 2500, 600, 0)));
        }

        [Fact]
        public void OverlapListsTheObjectsInTheShapeWithMatchingFlags()
        {
            // "near" has its edge 700 from the centre, inside 2000. "red" is closer but fails
            // IsBlue. "far" has its edge at 8700, out of range.
            SpatialPartition partition = Partition(new LockstepSimulation(), At("near", 1000, 0, 300, BLUE_GROUND), At("red", 500, 0, 300, RED_GROUND), At("far", 9000, 0, 300, BLUE_GROUND));
            OverlapCircle circle = new OverlapCircle { centerPoint = Vector2Fixed.Zero, shapeRadius = 2000 };

            IEnumerable<ISpatialObject> found = partition.ListOverlappedObjects(circle, IsBlue);

            Assert.Equal(new[] { "near" }, found.Select(o => ((Thing)o).name));
        }

        [Fact]
        public void NearestTakesTheClosestEdgeWithMatchingFlags()
        {
            SpatialPartition partition = Partition(new LockstepSimulation(), At("red", 500, 0, 300, RED_GROUND), At("blue", 3000, 0, 300, BLUE_GROUND), At("big", 0, 5000, 2000, BLUE_GROUND));

            // From the origin, "blue" is at 3000 - 300 = 2700 and "big" at 5000 - 2000 = 3000, so
            // "blue" is nearer; "red" is filtered out.
            Assert.Equal("blue", ((Thing)partition.GetNearestObjectInRadius(Vector2Fixed.Zero, 6000, IsBlue)).name);
            // From (0, 2000), "blue" is at 3000 + 2000 / 2 - 300 = 3700 while "big" is at 3000 -
            // 2000 = 1000, so the large radius wins.
            Assert.Equal("big", ((Thing)partition.GetNearestObjectInRadius(new Vector2Fixed(0, 2000), 6000, IsBlue)).name);
            // Within 2000 of the origin, "blue" at 2700 and "big" at 3000 are both too far, and
            // "red" fails the flags, so the result is null.
            Assert.Null(partition.GetNearestObjectInRadius(Vector2Fixed.Zero, 2000, IsBlue));
        }

        [Fact]
        public void NearestHonoursTheObjectFilterAndTheMinimumRadius()
        {
            SpatialPartition partition = Partition(new LockstepSimulation(), At("close", 1000, 0, 0, BLUE_GROUND), At("air", 2000, 0, 0, BLUE_AIR), At("ground", 3000, 0, 0, BLUE_GROUND));

            // The filter drops the air object and "close", which leaves "ground" at 3000 even
            // though two nearer blue objects exist.
            Assert.Equal("ground", ((Thing)partition.GetNearestObjectInRadius(Vector2Fixed.Zero, 5000, IsBlue, o => o.objectFlags != BLUE_AIR && ((Thing)o).name != "close")).name);
            // The L suffix selects the minimum-radius overload. "close" at 1000 lies inside 1500
            // and is skipped, so "air" at 2000 is nearest.
            Assert.Equal("air", ((Thing)partition.GetNearestObjectInRadius(Vector2Fixed.Zero, 5000, IsBlue, 1500L)).name);
        }

        [Fact]
        public void PriorityObjectsInThePriorityRadiusComeFirst()
        {
            SpatialPartition partition = Partition(new LockstepSimulation(), At("troop", 1000, 0, 0, BLUE_GROUND), At("building", 4000, 0, 0, BLUE_GROUND));
            System.Predicate<ISpatialObject> isBuilding = o => ((Thing)o).name == "building";

            // A priority radius of 5000 reaches the building at 4000, so it is preferred over the
            // nearer troop.
            Assert.Equal("building", ((Thing)partition.GetNearestObjectInRadiusPriority(Vector2Fixed.Zero, 6000, IsBlue, null, 5000, isBuilding)).name);
            // A priority radius of 3000 does not reach the building, so the query falls back to
            // the nearest object, the troop.
            Assert.Equal("troop", ((Thing)partition.GetNearestObjectInRadiusPriority(Vector2Fixed.Zero, 6000, IsBlue, null, 3000, isBuilding)).name);
            // The troop is the only priority object within 5000, so it is returned even though the
            // building is farther away.
            Assert.Equal("troop", ((Thing)partition.GetFarthestObjectInRadiusPriority(Vector2Fixed.Zero, 6000, IsBlue, null, 5000, o => !isBuilding(o))).name);
        }

        [Fact]
        public void TheHighestPriorityValueInThePriorityRadiusWins()
        {
            SpatialPartition partition = Partition(new LockstepSimulation(), At("weak", 1000, 0, 0, BLUE_GROUND), At("strong", 4000, 0, 0, BLUE_GROUND), At("strongest", 9000, 0, 0, BLUE_GROUND));

            // The priority value is the x coordinate. Within the 5000 priority radius the
            // candidates are "weak" (1000) and "strong" (4000); "strongest" at 9000 is in the
            // search radius but outside the priority radius.
            ISpatialObject best = partition.GetPriorityValueObjectInRadius(Vector2Fixed.Zero, 10000, IsBlue, null, 5000, o => o.spPosition.X);

            Assert.Equal("strong", ((Thing)best).name);
        }

        [Fact]
        public void QueriesFindObjectsAnywhereOnTheFieldAndBeyondIt()
        {
            SpatialPartition partition = Partition(new LockstepSimulation(), At("corner", 9500, 79500, 0, BLUE_GROUND), At("outside", -15000, -90000, 0, BLUE_GROUND));

            // The offset from the query point is (500, 500), so the distance is 500 + 250 = 750,
            // inside 1000.
            Assert.Equal("corner", ((Thing)partition.GetNearestObjectInRadius(new Vector2Fixed(9000, 79000), 1000, IsBlue)).name);
            // The offset is (1000, 0), which is exactly the radius, and that counts as found, as
            // in the edge-inclusion test.
            Assert.Equal("outside", ((Thing)partition.GetNearestObjectInRadius(new Vector2Fixed(-14000, -90000), 1000, IsBlue)).name);
        }
    }
}
