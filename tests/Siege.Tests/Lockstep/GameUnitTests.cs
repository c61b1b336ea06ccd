/*
 * Runs GameUnit movement, seeking, avoidance and rotation inside a bare lockstep simulation that
 * has only a spatial partition. Each test-class instance owns its own SimulationContext. Tests
 * that need a second, clean world create another GameUnitTests and use its Spawn and Run. Spawn
 * adds a ground unit with avoidance on, radius 500 and top speed 2000 per second to this
 * instance's simulation. Run steps whole frames, which last 50 ms at the simulation's default
 * rate, so a full-speed unit covers 100 per frame.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Avoidance;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Unit;
using Xunit;

namespace Siege.Tests.Lockstep
{
    public class GameUnitTests
    {
        private readonly SimulationContext context = new SimulationContext();
        /// <summary>
        /// Avoidance settings, including the neighbour and line lists, shared by every GameUnit
        /// this instance creates.
        /// </summary>
        private readonly AvoidanceAgentParameters avoidance = new AvoidanceAgentParameters
        {
            neighborList = new List<KeyValuePair<long, AvoidanceAgent>>(),
            orcaLines = new List<Line>(),
            program3Lines = new List<Line>(),
            maxNeighbors = 10,
            timeHorizonFixed = 10000,
            neighborDistSquaredFixed = 1000,
            lowerPriorityContribution = 900,
            higherPriorityContribution = 100
        };

        public GameUnitTests()
        {
            context.lockstepSimulation = new LockstepSimulation();
            // The partition comes from SpatialPartitionTests and is bound to this instance's
            // simulation.
            context.spatialPartition = SpatialPartitionTests.Partition(context.lockstepSimulation);
        }

        private GameUnit Spawn(long x, long y, int team)
        {
            GameUnit unit = new GameUnit(avoidance);
            unit.Position = new Vector2Fixed(x, y);
            unit.RadiusFixed = 500;
            unit.MaxVelocityFixed = 2000;
            // The object flags combine the team number with the GROUND layer, and avoidance looks
            // only at GROUND objects.
            unit.gameUnitObjectFlags = team | (int)SpatialFlags.GROUND;
            unit.avoidanceSearchFlags = (int)SpatialFlags.GROUND;
            unit.requiredSearchFlags = SpatialFlags.GROUND | SpatialFlags.IN_AIR;
            unit.doAvoidance = true;
            unit.AddToSimulation(context);
            return unit;
        }

        private void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                context.lockstepSimulation.SimulateOneFrame();
            }
        }

        [Fact]
        public void AUnitSeekingAPointReachesItAndStops()
        {
            GameUnit unit = Spawn(0, -5000, 1);
            unit.SetSeekPoint(new Vector2Fixed(3000, 5000), 0);

            // The distance from (0, -5000) to (3000, 5000) is about 10440, or roughly 105 frames
            // at 100 per frame, so 150 frames give time to arrive and stop.
            Run(150);

            Assert.Equal(new Vector2Fixed(3000, 5000), unit.Position);
            Assert.Equal(0, unit.distToDestination);
            Assert.Equal(Vector2Fixed.Zero, unit.Velocity);
        }

        [Fact]
        public void AUnitMovesNoFasterThanItsMaximumVelocity()
        {
            GameUnit unit = Spawn(0, 0, 1);
            unit.SetSeekPoint(new Vector2Fixed(0, 20000), 0);

            Run(20);

            // Top speed 2000 per second over 20 frames of 50 ms is one second, so the unit covers
            // exactly 2000 and no more.
            Assert.Equal(new Vector2Fixed(0, 2000), unit.Position);
        }

        [Fact]
        public void AUnitSeekingAnotherStopsAtItsEdge()
        {
            GameUnit target = Spawn(0, 6000, 2);
            // The target cannot move and the seeker has no avoidance, so nothing steers the seeker
            // off its straight approach.
            target.MaxVelocityFixed = 0;
            GameUnit seeker = Spawn(0, 0, 1);
            seeker.doAvoidance = false;
            seeker.SetSeekOther(target, 100);

            Run(100);

            // The centres start 6000 apart with radii of 500 each, and the seeker must end with
            // the distance between the objects at 0 to 100.
            Assert.InRange(SpatialPartition.GetDistanceBetweenObjects(seeker, target), 0, 100);
        }

        [Fact]
        public void TwoUnitsThatMeetHeadOnAvoidEachOther()
        {
            GameUnit a = Spawn(0, -6000, 1);
            GameUnit b = Spawn(0, 6000, 2);
            a.SetSeekPoint(new Vector2Fixed(0, 6000), 0);
            b.SetSeekPoint(new Vector2Fixed(0, -6000), 0);
            long closest = long.MaxValue;

            for (int i = 0; i < 300; i++)
            {
                Run(1);
                closest = System.Math.Min(closest, (a.Position - b.Position).Length);
            }

            // Two radii of 500 touch at 1000, so 950 allows 50 of overlap at the closest point;
            // each unit must still end within 100 of its goal.
            Assert.True(closest >= 950, "closest approach " + closest);
            Assert.True(Vector2Fixed.Distance(a.Position, new Vector2Fixed(0, 6000)) <= 100, "a ended at " + a.Position);
            Assert.True(Vector2Fixed.Distance(b.Position, new Vector2Fixed(0, -6000)) <= 100, "b ended at " + b.Position);
        }

        [Fact]
        public void AUnitWalksAroundOneThatStandsStill()
        {
            GameUnit walker = Spawn(0, -5000, 1);
            // The post is on the walker's own team and cannot move, so the walker alone must steer
            // around it.
            GameUnit post = Spawn(0, 0, 1);
            post.MaxVelocityFixed = 0;
            walker.SetSeekPoint(new Vector2Fixed(0, 5000), 0);
            long closest = long.MaxValue;

            for (int i = 0; i < 300; i++)
            {
                Run(1);
                closest = System.Math.Min(closest, (walker.Position - post.Position).Length);
            }

            Assert.True(closest >= 950, "closest approach " + closest);
            Assert.True(walker.Position.Y > 3000, "walker ended at " + walker.Position);
        }

        private long ClosestApproachWalkingPast(int blockerFlags)
        {
            // A plain simulant of radius 1000 at the origin, carrying the given flags; it never
            // moves.
            Thing blocker = new Thing { spPosition = Vector2Fixed.Zero, spRadius = 1000, objectFlags = blockerFlags };
            context.lockstepSimulation.AddSimulant(blocker);
            GameUnit walker = Spawn(0, -5000, 1);
            walker.SetSeekPoint(new Vector2Fixed(0, 5000), 0);
            long closest = long.MaxValue;
            for (int i = 0; i < 300; i++)
            {
                Run(1);
                // The position's length is the distance to the blocker's centre at the origin.
                closest = System.Math.Min(closest, walker.Position.Length);
            }
            Assert.True(walker.Position.Y > 3000, "walker ended at " + walker.Position);
            return closest;
        }

        [Fact]
        public void AUnitWalksAroundAnObstacleOnItsLayer()
        {
            // The blocker's radius of 1000 plus the walker's 500 is 1500, so 1450 allows 50 of
            // overlap.
            Assert.True(ClosestApproachWalkingPast((int)SpatialFlags.GROUND) >= 1450);
        }

        [Fact]
        public void AUnitWalksThroughWhatIsOffItsLayers()
        {
            // The walker avoids only GROUND, so it walks straight through an IN_AIR blocker or a
            // WALL blocker combined with 3, passing within 100 of the centre.
            Assert.True(ClosestApproachWalkingPast((int)SpatialFlags.IN_AIR) < 100);
            // A fresh instance is needed here, because the first blocker stays in this instance's
            // simulation.
            Assert.True(new GameUnitTests().ClosestApproachWalkingPast((int)SpatialFlags.WALL | 3) < 100);
        }

        [Fact]
        public void TwoIdenticalBattlesHashAlike()
        {
            // Two fresh instances give two separate simulations, which are fed the same spawns and
            // seek orders.
            GameUnitTests first = new GameUnitTests();
            GameUnitTests second = new GameUnitTests();
            foreach (GameUnitTests run in new[] { first, second })
            {
                run.Spawn(0, -6000, 1).SetSeekPoint(new Vector2Fixed(500, 6000), 0);
                run.Spawn(0, 6000, 2).SetSeekPoint(new Vector2Fixed(0, -6000), 0);
                run.Run(100);
            }

            // Identical inputs must produce identical frame hashes after 100 frames.
            Assert.Equal(first.context.lockstepSimulation.frameHashValue, second.context.lockstepSimulation.frameHashValue);
        }

        [Fact]
        public void RotationTurnsTowardTheHeadingAtTheTurnSpeed()
        {
            GameUnit unit = new GameUnit(avoidance);
            Vector2Fixed east = new Vector2Fixed(1000, 0);

            // East is heading 90000, so the expected 45000 is halfway; with the fourth argument
            // quadrupled, the turn reaches 90000 without overshooting. West is heading 270000,
            // which is nearer going down from 0 through 360000, so that turn lands on 315000. A
            // start 300 short of the heading comes back unchanged.
            Assert.Equal(45000, unit.GetRotationTowardHeading(0, east, 90000, 500, 500));
            Assert.Equal(90000, unit.GetRotationTowardHeading(0, east, 90000, 2000, 500));
            Assert.Equal(315000, unit.GetRotationTowardHeading(0, new Vector2Fixed(-1000, 0), 90000, 500, 500));
            Assert.Equal(89700, unit.GetRotationTowardHeading(89700, east, 90000, 50, 500));
        }

        [Fact]
        public void AUnitToldToSeekNobodyKeepsItsCourse()
        {
            GameUnit unit = Spawn(0, 0, 1);
            unit.SetSeekPoint(new Vector2Fixed(0, 20000), 0);
            Run(4);

            // Seeking null does not stop the unit: after 8 frames of 100 it has moved 800 and
            // keeps a steady velocity of 2000.
            unit.SetSeekOther(null, 100);
            Run(4);

            Assert.Equal(new Vector2Fixed(0, 2000), unit.Velocity);
            Assert.Equal(new Vector2Fixed(0, 800), unit.Position);
        }

        [Fact]
        public void AUnitStopsSeekingAUnitThatLeftTheSimulation()
        {
            GameUnit target = Spawn(0, 6000, 2);
            GameUnit seeker = Spawn(0, 0, 1);
            seeker.SetSeekOther(target, 100);

            // Removal completes only at the end of a frame, so one frame must run before the
            // seeker drops its target.
            target.RemoveFromSimulation();
            Run(1);

            Assert.Equal(GameUnit.SeekBehaviors.None, seeker.SeekBehavior);
            Assert.Null(seeker.SeekOther);
        }
    }
}
