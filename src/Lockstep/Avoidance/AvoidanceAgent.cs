using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Lockstep.Avoidance
{
    /// <summary>
    /// A disc that steers around its neighbours with optimal reciprocal collision avoidance
    /// (ORCA): each neighbour rules out the velocities that would collide with it within the time
    /// horizon, and the agent takes the permitted velocity nearest the one it prefers. Positions
    /// are fixed point at 1000 per unit, velocities at 1000 per unit per second, times in
    /// milliseconds; everything is integer arithmetic so every peer steers the same way.
    /// </summary>
    public class AvoidanceAgent
    {
        public Vector2Fixed Position;
        public bool doAvoidance = true;
        protected AvoidanceAgentParameters avoidanceAgentParameters;

        public AvoidanceAgent(AvoidanceAgentParameters avoidanceAgentParameters)
        {
            this.avoidanceAgentParameters = avoidanceAgentParameters;
        }

        public Vector2Fixed Velocity { get; set; }

        public int MaxVelocityFixed { get; set; }

        public long RadiusFixed { get; set; }

        /// <summary>
        /// Of two agents that meet, the one of higher priority keeps more of its course.
        /// </summary>
        public int AvoidancePriority { get; set; }

        /// <summary>
        /// Adds another agent to the neighbour list, which stays sorted nearest first and holds
        /// at most maxNeighbors agents.
        /// </summary>
        protected void InsertNeighbor(AvoidanceAgent agent, long distanceSquared)
        {
            List<KeyValuePair<long, AvoidanceAgent>> neighborList = avoidanceAgentParameters.neighborList;
            if (neighborList.Count >= avoidanceAgentParameters.maxNeighbors)
            {
                if (neighborList.Count == 0 || distanceSquared >= neighborList[neighborList.Count - 1].Key)
                {
                    return;
                }
                neighborList.RemoveAt(neighborList.Count - 1);
            }
            int index = neighborList.Count;
            while (index > 0 && neighborList[index - 1].Key > distanceSquared)
            {
                index--;
            }
            neighborList.Insert(index, new KeyValuePair<long, AvoidanceAgent>(distanceSquared, agent));
        }

        /// <summary>
        /// The velocity nearest preferredVelocity, no faster than MaxVelocityFixed, that avoids the
        /// agents in the neighbour list and the fixed obstacles. Obstacles never move out of the
        /// way; they are kept clear first, and the agents as far as the rest allows.
        /// </summary>
        protected Vector2Fixed ComputeAvoidanceVelocity(Vector2Fixed preferredVelocity, List<ISpatialObject> obstacles, long timeStepMilliseconds)
        {
            List<Line> orcaLines = avoidanceAgentParameters.orcaLines;
            orcaLines.Clear();
            for (int i = 0; i < obstacles.Count; i++)
            {
                orcaLines.Add(OrcaLine(obstacles[i].spPosition, Vector2Fixed.Zero, obstacles[i].spRadius, 1000L, timeStepMilliseconds));
            }
            int obstacleLineCount = orcaLines.Count;
            List<KeyValuePair<long, AvoidanceAgent>> neighborList = avoidanceAgentParameters.neighborList;
            for (int i = 0; i < neighborList.Count; i++)
            {
                AvoidanceAgent other = neighborList[i].Value;
                orcaLines.Add(OrcaLine(other.Position, other.Velocity, other.RadiusFixed, GetAvoidanceShare(other), timeStepMilliseconds));
            }

            long maxSpeed = MaxVelocityFixed;
            Vector2Fixed newVelocity = Vector2Fixed.Zero;
            int lineFail = LinearProgram2(orcaLines, maxSpeed, preferredVelocity, false, ref newVelocity);
            if (lineFail < orcaLines.Count)
            {
                LinearProgram3(orcaLines, obstacleLineCount, lineFail, maxSpeed, ref newVelocity);
            }
            return newVelocity;
        }

        /// <summary>
        /// Per mille of the avoidance between this agent and the other that this agent takes on.
        /// An agent that does not avoid or cannot move leaves all of it to this one.
        /// </summary>
        private long GetAvoidanceShare(AvoidanceAgent other)
        {
            if (!other.doAvoidance || other.MaxVelocityFixed <= 0)
            {
                return 1000L;
            }
            if (AvoidancePriority < other.AvoidancePriority)
            {
                return avoidanceAgentParameters.lowerPriorityContribution;
            }
            if (AvoidancePriority > other.AvoidancePriority)
            {
                return avoidanceAgentParameters.higherPriorityContribution;
            }
            return 500L;
        }

        private Line OrcaLine(Vector2Fixed otherPosition, Vector2Fixed otherVelocity, long otherRadius, long shareMille, long timeStepMilliseconds)
        {
            long timeHorizon = avoidanceAgentParameters.timeHorizonFixed > 0 ? avoidanceAgentParameters.timeHorizonFixed : timeStepMilliseconds;
            long timeStep = timeStepMilliseconds > 0 ? timeStepMilliseconds : 1L;
            Vector2Fixed relativePosition = otherPosition - Position;
            Vector2Fixed relativeVelocity = Velocity - otherVelocity;
            long distSq = relativePosition.X * relativePosition.X + relativePosition.Y * relativePosition.Y;
            long combinedRadius = RadiusFixed + otherRadius;
            long combinedRadiusSq = combinedRadius * combinedRadius;

            Line line;
            Vector2Fixed u;
            if (distSq > combinedRadiusSq)
            {
                // No collision yet. w runs from the centre of the cut-off circle of the velocity
                // obstacle to the relative velocity.
                Vector2Fixed w = relativeVelocity - new Vector2Fixed(relativePosition.X * 1000L / timeHorizon, relativePosition.Y * 1000L / timeHorizon);
                long wLengthSq = w.X * w.X + w.Y * w.Y;
                long dotProduct1 = w.X * relativePosition.X + w.Y * relativePosition.Y;
                long scaledDot = dotProduct1 / 1000L;
                if (dotProduct1 < 0 && scaledDot * scaledDot > (combinedRadiusSq / 1000L) * (wLengthSq / 1000L))
                {
                    // Project on the cut-off circle.
                    long wLength = IntExtensions.ISqrt(wLengthSq);
                    Vector2Fixed unitW = UnitVector(w, wLength);
                    line.direction = new Vector2Fixed(unitW.Y, -unitW.X);
                    u = unitW * (combinedRadius * 1000L / timeHorizon - wLength);
                }
                else
                {
                    // Project on the nearer leg.
                    long leg = IntExtensions.ISqrt(distSq - combinedRadiusSq);
                    if (relativePosition.X * w.Y - relativePosition.Y * w.X > 0)
                    {
                        line.direction = new Vector2Fixed(
                            (relativePosition.X * leg - relativePosition.Y * combinedRadius) * 1000L / distSq,
                            (relativePosition.X * combinedRadius + relativePosition.Y * leg) * 1000L / distSq);
                    }
                    else
                    {
                        line.direction = -new Vector2Fixed(
                            (relativePosition.X * leg + relativePosition.Y * combinedRadius) * 1000L / distSq,
                            (-relativePosition.X * combinedRadius + relativePosition.Y * leg) * 1000L / distSq);
                    }
                    long dotProduct2 = relativeVelocity * line.direction;
                    u = line.direction * dotProduct2 - relativeVelocity;
                }
            }
            else
            {
                // Already overlapping: get apart within one time step.
                Vector2Fixed w = relativeVelocity - new Vector2Fixed(relativePosition.X * 1000L / timeStep, relativePosition.Y * 1000L / timeStep);
                long wLength = w.Length;
                Vector2Fixed unitW = wLength == 0 ? new Vector2Fixed(1000L, 0L) : UnitVector(w, wLength);
                line.direction = new Vector2Fixed(unitW.Y, -unitW.X);
                u = unitW * (combinedRadius * 1000L / timeStep - wLength);
            }
            line.point = Velocity + u * shareMille;
            return line;
        }

        private static Vector2Fixed UnitVector(Vector2Fixed v, long length)
        {
            if (length == 0)
            {
                return Vector2Fixed.Zero;
            }
            return new Vector2Fixed(v.X * 1000L / length, v.Y * 1000L / length);
        }

        /// <summary>
        /// The cross product of a and b in fixed point.
        /// </summary>
        private static long Det(Vector2Fixed a, Vector2Fixed b)
        {
            return Cross(a, b) / 1000L;
        }

        /// <summary>
        /// The cross product of a and b at a million per unit, for ratios that need the precision.
        /// </summary>
        private static long Cross(Vector2Fixed a, Vector2Fixed b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// Finds the best velocity on line lineNo within the speed circle that keeps to the lines
        /// before it; false when there is none.
        /// </summary>
        private static bool LinearProgram1(List<Line> lines, int lineNo, long radius, Vector2Fixed optVelocity, bool directionOpt, ref Vector2Fixed result)
        {
            Line line = lines[lineNo];
            long dotProduct = line.point * line.direction;
            long discriminant = dotProduct * dotProduct + radius * radius - (line.point.X * line.point.X + line.point.Y * line.point.Y);
            if (discriminant < 0)
            {
                // The speed circle misses the line entirely.
                return false;
            }
            long sqrtDiscriminant = IntExtensions.ISqrt(discriminant);
            long tLeft = -dotProduct - sqrtDiscriminant;
            long tRight = -dotProduct + sqrtDiscriminant;

            for (int i = 0; i < lineNo; i++)
            {
                long denominator = Cross(line.direction, lines[i].direction);
                long numerator = Cross(lines[i].direction, line.point - lines[i].point);
                if (denominator == 0)
                {
                    // Parallel lines: either this one lies wholly outside line i, or line i
                    // adds nothing.
                    if (numerator < 0)
                    {
                        return false;
                    }
                    continue;
                }
                long t = numerator * 1000L / denominator;
                if (denominator > 0)
                {
                    tRight = System.Math.Min(tRight, t);
                }
                else
                {
                    tLeft = System.Math.Max(tLeft, t);
                }
                if (tLeft > tRight)
                {
                    return false;
                }
            }

            if (directionOpt)
            {
                result = line.point + line.direction * (optVelocity * line.direction > 0 ? tRight : tLeft);
            }
            else
            {
                long t = line.direction * (optVelocity - line.point);
                t = System.Math.Max(tLeft, System.Math.Min(tRight, t));
                result = line.point + line.direction * t;
            }
            return true;
        }

        /// <summary>
        /// The velocity within the speed circle nearest optVelocity (or farthest along it, with
        /// directionOpt) that keeps to every line. Returns lines.Count on success, else the index
        /// of the line that could not be kept; result then holds the best velocity before it.
        /// </summary>
        private static int LinearProgram2(List<Line> lines, long radius, Vector2Fixed optVelocity, bool directionOpt, ref Vector2Fixed result)
        {
            if (directionOpt)
            {
                result = optVelocity * radius;
            }
            else if (optVelocity.X * optVelocity.X + optVelocity.Y * optVelocity.Y > radius * radius)
            {
                result = optVelocity.Normalized * radius;
            }
            else
            {
                result = optVelocity;
            }

            for (int i = 0; i < lines.Count; i++)
            {
                if (Det(lines[i].direction, lines[i].point - result) > 0)
                {
                    Vector2Fixed tempResult = result;
                    if (!LinearProgram1(lines, i, radius, optVelocity, directionOpt, ref result))
                    {
                        result = tempResult;
                        return i;
                    }
                }
            }
            return lines.Count;
        }

        /// <summary>
        /// When the lines leave no velocity, the one that breaks the agent lines least; the
        /// first obstacleLineCount lines are kept as they are.
        /// </summary>
        private void LinearProgram3(List<Line> lines, int obstacleLineCount, int beginLine, long radius, ref Vector2Fixed result)
        {
            List<Line> projectedLines = avoidanceAgentParameters.program3Lines;
            long distance = 0;
            for (int i = beginLine; i < lines.Count; i++)
            {
                if (Det(lines[i].direction, lines[i].point - result) <= distance)
                {
                    continue;
                }
                projectedLines.Clear();
                for (int j = 0; j < obstacleLineCount; j++)
                {
                    projectedLines.Add(lines[j]);
                }
                for (int j = obstacleLineCount; j < i; j++)
                {
                    Line line;
                    long determinant = Cross(lines[i].direction, lines[j].direction);
                    if (determinant == 0)
                    {
                        if (lines[i].direction * lines[j].direction > 0)
                        {
                            // Same direction: line j adds nothing.
                            continue;
                        }
                        line.point = new Vector2Fixed((lines[i].point.X + lines[j].point.X) / 2, (lines[i].point.Y + lines[j].point.Y) / 2);
                    }
                    else
                    {
                        long t = Cross(lines[j].direction, lines[i].point - lines[j].point) * 1000L / determinant;
                        line.point = lines[i].point + lines[i].direction * t;
                    }
                    line.direction = (lines[j].direction - lines[i].direction).Normalized;
                    projectedLines.Add(line);
                }

                Vector2Fixed tempResult = result;
                if (LinearProgram2(projectedLines, radius, new Vector2Fixed(-lines[i].direction.Y, lines[i].direction.X), true, ref result) < projectedLines.Count)
                {
                    // Only rounding can get here: the result is already optimal, so keep it.
                    result = tempResult;
                }
                distance = Det(lines[i].direction, lines[i].point - result);
            }
        }
    }
}
