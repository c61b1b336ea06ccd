using System;

namespace Dalvodor.Lockstep.Simulation
{
    /// <summary>
    /// The input of one lockstep turn, processed between turns in the same order on every peer.
    /// </summary>
    [Serializable]
    public abstract class LockstepCommand
    {
        public abstract void Process(SimulationContext simulationContext);
    }
}
