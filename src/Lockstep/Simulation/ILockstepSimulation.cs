/*
 * Lets callers step the simulation one frame at a time and register simulants, frame handlers and
 * hash contributors. They can also read the running hash that peers compare. In
 * LockstepSimulation, removal waits for the frame's end, and SimulantPendingRemoval reports
 * simulants that are marked but still present.
 */
using System;

namespace Dalvodor.Lockstep.Simulation
{
    public interface ILockstepSimulation
    {
        int SimulationFramesPerSecond { get; set; }
        int NumberOfPlayers { get; set; }
        int LockStepTurnID { get; set; }
        long SimulationFrame { get; }
        ulong frameHashValue { get; }

        void SimulateOneFrame();
        void AddSimulant(ILockstepSimulant sim);
        void RemoveSimulant(ILockstepSimulant sim);
        void AddFrameHandler(ILockstepFrameHandler frameHandler);
        void RemoveFrameHandler(ILockstepFrameHandler frameHandler);
        void Process(Action<ILockstepSimulant> a);
        void ApplyHashContribution(IHashContributor hashContributor);
        void AddHashContributor(IHashContributor hashContributor);
        void RemoveHashContributor(IHashContributor hashContributor);
        bool SimulantPendingRemoval(ILockstepSimulant sim);
    }
}
