using System.Collections.Generic;
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A fixed circle on the ground that units steer around (also on the spatial WALL layer);
    /// it belongs to no team, so no search takes it for a target.
    /// </summary>
    public class NavigationBlocker : ILockstepSimulant, ISpatialObject
    {
        public Vector2Fixed spPosition { get; private set; }
        public long spRadius { get; private set; }
        public int objectFlags { get; private set; }
        /// <summary>
        /// Set when the blocker stands on a capture point.
        /// </summary>
        public bool isCapturePoint;

        public void Initialize(GameSimulationContext gameSimulationContext, Vector2Fixed position, long radius)
        {
            spPosition = position;
            spRadius = radius;
            objectFlags = (int)(SpatialFlags.GROUND | SpatialFlags.WALL);
            gameSimulationContext.lockstepSimulation.AddSimulant(this);
        }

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
