using System.Collections.Generic;

namespace Dalvodor.Lockstep.Simulation
{
    /// <summary>
    /// An object the lockstep simulation updates in three passes each frame.
    /// </summary>
    public interface ILockstepSimulant
    {
        void SimulationPreUpdate(long elapsedMilliseconds);
        void SimulationUpdate(long elapsedMilliseconds);
        void SimulationPostUpdate(long elapsedMilliseconds);

        /// <summary>
        /// Called once the simulant has left the simulation.
        /// </summary>
        void RemovedFromSimulation();

        /// <summary>
        /// Called on every remaining simulant with the simulants removed at the end of a frame,
        /// so it can drop its references to them.
        /// </summary>
        void CleanupReferences(IList<ILockstepSimulant> others);
    }
}
