/*
 * A do-nothing simulant for the partition tests: it holds the position, radius and flags the
 * partition reads, plus a name the assertions compare, and its simulation and cleanup hooks are
 * all empty.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;

namespace Siege.Tests.Lockstep
{
    /// <summary>
    /// A simulant that only takes up room in the partition.
    /// </summary>
    public class Thing : ILockstepSimulant, ISpatialObject
    {
        /// <summary>
        /// Exists only so tests can tell query results apart by casting them back to Thing.
        /// </summary>
        public string name;
        /// <summary>
        /// The setters let At fill these in through an object initializer.
        /// </summary>
        public Vector2Fixed spPosition { get; set; }
        public long spRadius { get; set; }
        public int objectFlags { get; set; }

        public void SimulationPreUpdate(long elapsedMilliseconds)
        {
        }

        public void SimulationUpdate(long elapsedMilliseconds)
        {
        }

        public void SimulationPostUpdate(long elapsedMilliseconds)
        {
        }

        public void RemovedFromSimulation()
        {
        }

        public void CleanupReferences(IList<ILockstepSimulant> others)
        {
        }
    }
}
