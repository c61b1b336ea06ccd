using System.Collections.Generic;
using Dalvodor.Lockstep.Avoidance;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Lockstep.Unit
{
    /// <summary>
    /// A moving simulant that can be found in the spatial partition and steers around others.
    /// It seeks a point or another unit at up to MaxVelocityFixed: SimulationUpdate chooses the
    /// velocity (with avoidance once doAvoidance is set), SimulationPostUpdate moves by it. Rotation
    /// is in millidegrees in [0, 360000), 0 facing +Y and 90000 facing +X; the unit only turns
    /// when told to, through GetRotationTowardHeading.
    /// </summary>
    public class GameUnit : AvoidanceAgent, ILockstepSimulant, ISpatialObject, IHashContributor
    {
        public enum SeekBehaviors
        {
            None,
            Move,
            SeekOther,
            SeekPoint
        }

        public int gameUnitObjectFlags;
        /// <summary>
        /// This unit steers around objects that have one of these flags and one of
        /// requiredSearchFlags: with GROUND it avoids the ground layer, with WALL alone only what
        /// is also on a movement layer (castles and towers), so it walks over the rest.
        /// </summary>
        public int avoidanceSearchFlags;
        public SpatialFlags requiredSearchFlags;
        /// <summary>
        /// Set while an outside force moves the unit: the velocity set from outside is kept as is.
        /// </summary>
        public bool isForcedMovement;
        /// <summary>
        /// The distance left to the seek point, or to the edge of the unit sought.
        /// </summary>
        public long distToDestination;
        public bool isCapturePoint;
        public bool isDestructibleObject;

        private SimulationContext simulationContext;
        private long rotation;
        private long seekArrivalDistance;
        private long lastSteeringFrame;
        private readonly List<ISpatialObject> obstacles = new List<ISpatialObject>();

        public GameUnit(AvoidanceAgentParameters avoidanceAgentParameters) : base(avoidanceAgentParameters)
        {
            Alive = true;
        }

        public bool Alive { get; set; }

        public long Rotation
        {
            get { return rotation; }
            set { rotation = NormalizeRotation(value); }
        }

        public int TurnSpeed { get; set; }

        public SeekBehaviors SeekBehavior { get; private set; }

        public GameUnit SeekOther { get; private set; }

        public Vector2Fixed SeekPoint { get; private set; }

        public Vector2Fixed spPosition
        {
            get { return Position; }
        }

        public long spRadius
        {
            get { return RadiusFixed; }
        }

        public int objectFlags
        {
            get { return gameUnitObjectFlags; }
        }

        public void AddToSimulation(SimulationContext simulationContext)
        {
            this.simulationContext = simulationContext;
            simulationContext.lockstepSimulation.AddSimulant(this);
        }

        /// <summary>
        /// The unit leaves at the end of the current frame.
        /// </summary>
        public void RemoveFromSimulation()
        {
            if (simulationContext != null)
            {
                simulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public void StopSeeking()
        {
            SeekBehavior = SeekBehaviors.None;
            SeekOther = null;
            distToDestination = 0;
        }

        /// <summary>
        /// Walks to the point and stops within arrivalDistance of it.
        /// </summary>
        public void SetSeekPoint(Vector2Fixed point, int arrivalDistance)
        {
            SeekBehavior = SeekBehaviors.SeekPoint;
            SeekPoint = point;
            SeekOther = null;
            seekArrivalDistance = arrivalDistance;
            UpdateDistanceToDestination();
        }

        /// <summary>
        /// Follows the other unit and stops when the gap between their edges is at most
        /// arrivalDistance. Without a unit, the current course is kept.
        /// </summary>
        public void SetSeekOther(GameUnit other, int arrivalDistance)
        {
            SeekBehavior = SeekBehaviors.SeekOther;
            SeekOther = other;
            seekArrivalDistance = arrivalDistance;
            UpdateDistanceToDestination();
        }

        /// <summary>
        /// The velocity is set from outside and the unit keeps it.
        /// </summary>
        public void SetMove()
        {
            SeekBehavior = SeekBehaviors.Move;
            SeekOther = null;
        }

        /// <summary>
        /// Turns rotation toward the heading of direction by at most turnSpeed millidegrees per
        /// second over elapsedMilliseconds, reaching it rather than passing it. Within slop
        /// millidegrees of the heading, or with no direction, the rotation stays as it is.
        /// </summary>
        public long GetRotationTowardHeading(long rotation, Vector2Fixed direction, int turnSpeed, long elapsedMilliseconds, int slop)
        {
            if (direction == Vector2Fixed.Zero)
            {
                return rotation;
            }
            long heading = Vector2Fixed.Heading(Vector2Fixed.Zero, direction);
            long difference = NormalizeRotation(heading - rotation);
            if (difference > 180000L)
            {
                difference -= 360000L;
            }
            if (System.Math.Abs(difference) <= slop)
            {
                return rotation;
            }
            long maximumTurn = (long)turnSpeed * elapsedMilliseconds / 1000L;
            if (System.Math.Abs(difference) <= maximumTurn)
            {
                return heading;
            }
            return NormalizeRotation(rotation + (difference > 0 ? maximumTurn : -maximumTurn));
        }

        private static long NormalizeRotation(long value)
        {
            value %= 360000L;
            return value < 0 ? value + 360000L : value;
        }

        private void UpdateDistanceToDestination()
        {
            switch (SeekBehavior)
            {
                case SeekBehaviors.SeekPoint:
                    distToDestination = (SeekPoint - Position).Length;
                    break;
                case SeekBehaviors.SeekOther:
                    if (SeekOther != null)
                    {
                        distToDestination = System.Math.Max(0L, (SeekOther.Position - Position).Length - RadiusFixed - SeekOther.RadiusFixed);
                    }
                    break;
            }
        }

        private Vector2Fixed GetPreferredVelocity(long steeringMilliseconds)
        {
            Vector2Fixed toDestination;
            switch (SeekBehavior)
            {
                case SeekBehaviors.Move:
                    return Velocity;
                case SeekBehaviors.SeekPoint:
                    toDestination = SeekPoint - Position;
                    break;
                case SeekBehaviors.SeekOther:
                    if (SeekOther == null)
                    {
                        // Told to seek nobody: keep the course until a unit is given.
                        return Velocity;
                    }
                    toDestination = SeekOther.Position - Position;
                    break;
                default:
                    return Vector2Fixed.Zero;
            }
            UpdateDistanceToDestination();
            if (distToDestination <= seekArrivalDistance)
            {
                return Vector2Fixed.Zero;
            }
            // No faster than covers the rest of the way before the next steering update.
            long speed = System.Math.Min(MaxVelocityFixed, distToDestination * 1000L / steeringMilliseconds);
            return toDestination.Normalized * speed;
        }

        /// <summary>
        /// Fills the neighbour list with the nearest units this unit avoids that can move out of
        /// its way, and the obstacle list with the other objects it avoids (navigation blockers,
        /// and units that cannot move), all within the neighbour distance.
        /// </summary>
        private void FindNeighbors()
        {
            avoidanceAgentParameters.neighborList.Clear();
            obstacles.Clear();
            long neighborGap = IntExtensions.ISqrtFixed(avoidanceAgentParameters.neighborDistSquaredFixed);
            List<ISpatialObject> nearby = simulationContext.spatialPartition.ListNeighbors(Position, RadiusFixed, neighborGap);
            for (int i = 0; i < nearby.Count; i++)
            {
                ISpatialObject other = nearby[i];
                if (other == this || (other.objectFlags & avoidanceSearchFlags) == 0)
                {
                    continue;
                }
                if (requiredSearchFlags != 0 && (other.objectFlags & (int)requiredSearchFlags) == 0)
                {
                    continue;
                }
                Vector2Fixed offset = other.spPosition - Position;
                long gap = offset.Length - RadiusFixed - other.spRadius;
                if (gap > 0 && gap * gap / 1000L >= avoidanceAgentParameters.neighborDistSquaredFixed)
                {
                    continue;
                }
                AvoidanceAgent agent = other as AvoidanceAgent;
                if (agent != null && agent.MaxVelocityFixed > 0)
                {
                    InsertNeighbor(agent, offset.X * offset.X + offset.Y * offset.Y);
                }
                else
                {
                    obstacles.Add(other);
                }
            }
        }

        public virtual void SimulationPreUpdate(long elapsedMilliseconds)
        {
            UpdateDistanceToDestination();
        }

        /// <summary>
        /// Chooses the velocity to move by until the next call: toward the destination, around
        /// the neighbours when doAvoidance is set. Under forced movement the velocity is left as
        /// set from outside.
        /// </summary>
        public virtual void SimulationUpdate(long elapsedMilliseconds)
        {
            long steeringMilliseconds = elapsedMilliseconds;
            if (simulationContext != null)
            {
                long frame = simulationContext.lockstepSimulation.SimulationFrame;
                if (lastSteeringFrame > 0 && frame > lastSteeringFrame)
                {
                    steeringMilliseconds = (frame - lastSteeringFrame) * elapsedMilliseconds;
                }
                lastSteeringFrame = frame;
            }
            if (isForcedMovement)
            {
                return;
            }
            if (MaxVelocityFixed <= 0)
            {
                Velocity = Vector2Fixed.Zero;
                return;
            }
            Vector2Fixed preferredVelocity = GetPreferredVelocity(System.Math.Max(1L, steeringMilliseconds));
            if (doAvoidance && simulationContext != null && simulationContext.spatialPartition != null)
            {
                FindNeighbors();
                Velocity = ComputeAvoidanceVelocity(preferredVelocity, obstacles, System.Math.Max(1L, steeringMilliseconds));
            }
            else
            {
                Velocity = preferredVelocity;
            }
        }

        /// <summary>
        /// Moves by the velocity, held to MaxVelocityFixed, and stops at the destination instead
        /// of passing it.
        /// </summary>
        public virtual void SimulationPostUpdate(long elapsedMilliseconds)
        {
            if (Velocity.Length > MaxVelocityFixed)
            {
                Velocity = MaxVelocityFixed > 0 ? Velocity.Normalized * MaxVelocityFixed : Vector2Fixed.Zero;
            }
            Vector2Fixed step = Velocity * elapsedMilliseconds;
            if (SeekBehavior == SeekBehaviors.SeekPoint || (SeekBehavior == SeekBehaviors.SeekOther && SeekOther != null))
            {
                UpdateDistanceToDestination();
                long stepLength = step.Length;
                if (stepLength > distToDestination)
                {
                    step = step.Normalized * distToDestination;
                }
            }
            Position = Position + step;
            UpdateDistanceToDestination();
        }

        public virtual void RemovedFromSimulation()
        {
            StopSeeking();
            Velocity = Vector2Fixed.Zero;
        }

        /// <summary>
        /// A unit whose quarry has left the simulation stops seeking it.
        /// </summary>
        public virtual void CleanupReferences(IList<ILockstepSimulant> others)
        {
            if (SeekOther != null && others.Contains(SeekOther))
            {
                StopSeeking();
            }
        }

        public virtual ulong ContributeToHash(ulong hashValue)
        {
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(Position.X, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(Position.Y, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(Velocity.X, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(Velocity.Y, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(rotation, hashValue);
            hashValue = FNVIncrementalHash.CalculateIncrementalHash(gameUnitObjectFlags, hashValue);
            return hashValue;
        }
    }
}
