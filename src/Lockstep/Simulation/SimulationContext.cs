using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Lockstep.Simulation
{
    /// <summary>
    /// The shared services of one simulation, handed to commands and simulants.
    /// </summary>
    public class SimulationContext
    {
        public ILockstepSimulation lockstepSimulation;
        public ISimulationManager simulationManager;
        public SpatialPartition spatialPartition;
        public INetworkMessenger networkMessenger;
        public ICommandQueue commandQueue;
        public ILog log;
    }
}
