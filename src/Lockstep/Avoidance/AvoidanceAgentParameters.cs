using System.Collections.Generic;

namespace Dalvodor.Lockstep.Avoidance
{
    /// <summary>
    /// Settings and scratch lists shared by every agent of one simulation. Agents compute their
    /// velocities one at a time, so they can share the lists.
    /// </summary>
    public class AvoidanceAgentParameters
    {
        /// <summary>
        /// The nearest neighbours of the agent being computed, keyed by squared centre distance.
        /// </summary>
        public List<KeyValuePair<long, AvoidanceAgent>> neighborList;
        public List<Line> orcaLines;
        public List<Line> program3Lines;
        public int maxNeighbors;
        /// <summary>
        /// How far ahead, in milliseconds, agents avoid collisions with each other.
        /// </summary>
        public long timeHorizonFixed;
        /// <summary>
        /// Another object is a neighbour when the squared gap between the edges, in fixed point
        /// like LengthSquared, is below this.
        /// </summary>
        public long neighborDistSquaredFixed;
        /// <summary>
        /// Per mille of the avoidance taken by the agent of lower, and of higher, avoidance
        /// priority; agents of equal priority take half each.
        /// </summary>
        public long lowerPriorityContribution;
        public long higherPriorityContribution;
    }
}
