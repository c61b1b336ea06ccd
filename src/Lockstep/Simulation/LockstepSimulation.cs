using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Lockstep.Simulation
{
    /// <summary>
    /// Runs the simulation one fixed step at a time. Simulants and frame handlers run in the
    /// order they were added, so every peer that adds the same things in the same order
    /// simulates the same frames. A frame runs FrameBegin on the handlers, the pre-update, update
    /// and post-update passes on the simulants, FrameEnd on the handlers, then the removals
    /// requested during the frame, and last folds the frame into the running hash.
    /// </summary>
    public class LockstepSimulation : ILockstepSimulation
    {
        private readonly List<ILockstepSimulant> simulants = new List<ILockstepSimulant>();
        private readonly HashSet<ILockstepSimulant> simulantSet = new HashSet<ILockstepSimulant>();
        private readonly List<ILockstepSimulant> pendingRemovals = new List<ILockstepSimulant>();
        private readonly HashSet<ILockstepSimulant> pendingRemovalSet = new HashSet<ILockstepSimulant>();
        private readonly List<ILockstepFrameHandler> frameHandlers = new List<ILockstepFrameHandler>();
        private readonly List<IHashContributor> hashContributors = new List<IHashContributor>();
        private ulong hashValue = FNVIncrementalHash.OffsetBasis;

        public LockstepSimulation()
        {
            SimulationFramesPerSecond = 20;
        }

        public int SimulationFramesPerSecond { get; set; }

        public int NumberOfPlayers { get; set; }

        public int LockStepTurnID { get; set; }

        /// <summary>
        /// The number of the frame being simulated, or of the last one completed between frames.
        /// The first frame is 1.
        /// </summary>
        public long SimulationFrame { get; private set; }

        /// <summary>
        /// The running hash: every frame and every one-shot contribution is folded into the
        /// value before it, so two peers agree only if their whole histories agree.
        /// </summary>
        public ulong frameHashValue
        {
            get { return hashValue; }
        }

        public void SimulateOneFrame()
        {
            long elapsedMilliseconds = 1000L / SimulationFramesPerSecond;
            SimulationFrame++;

            // Simulants added during this frame are appended beyond this count and join the
            // passes from the next frame on.
            int simulantCount = simulants.Count;

            ILockstepFrameHandler[] handlers = frameHandlers.ToArray();
            for (int i = 0; i < handlers.Length; i++)
            {
                if (frameHandlers.Contains(handlers[i]))
                {
                    handlers[i].FrameBegin();
                }
            }
            for (int i = 0; i < simulantCount; i++)
            {
                if (!pendingRemovalSet.Contains(simulants[i]))
                {
                    simulants[i].SimulationPreUpdate(elapsedMilliseconds);
                }
            }
            for (int i = 0; i < simulantCount; i++)
            {
                if (!pendingRemovalSet.Contains(simulants[i]))
                {
                    simulants[i].SimulationUpdate(elapsedMilliseconds);
                }
            }
            for (int i = 0; i < simulantCount; i++)
            {
                if (!pendingRemovalSet.Contains(simulants[i]))
                {
                    simulants[i].SimulationPostUpdate(elapsedMilliseconds);
                }
            }
            handlers = frameHandlers.ToArray();
            for (int i = 0; i < handlers.Length; i++)
            {
                if (frameHandlers.Contains(handlers[i]))
                {
                    handlers[i].FrameEnd();
                }
            }

            ProcessPendingRemovals();

            hashValue = FNVIncrementalHash.CalculateIncrementalHash(SimulationFrame, hashValue);
            for (int i = 0; i < hashContributors.Count; i++)
            {
                hashValue = hashContributors[i].ContributeToHash(hashValue);
            }
            for (int i = 0; i < simulants.Count; i++)
            {
                IHashContributor contributor = simulants[i] as IHashContributor;
                if (contributor != null)
                {
                    hashValue = contributor.ContributeToHash(hashValue);
                }
            }
        }

        private void ProcessPendingRemovals()
        {
            // Removing a simulant can ask for more removals; they are handled in the same round.
            while (pendingRemovals.Count > 0)
            {
                List<ILockstepSimulant> removed = new List<ILockstepSimulant>(pendingRemovals);
                pendingRemovals.Clear();
                pendingRemovalSet.Clear();
                for (int i = 0; i < removed.Count; i++)
                {
                    simulants.Remove(removed[i]);
                    simulantSet.Remove(removed[i]);
                }
                for (int i = 0; i < removed.Count; i++)
                {
                    removed[i].RemovedFromSimulation();
                }
                ILockstepSimulant[] remaining = simulants.ToArray();
                for (int i = 0; i < remaining.Length; i++)
                {
                    remaining[i].CleanupReferences(removed);
                }
            }
        }

        public void AddSimulant(ILockstepSimulant sim)
        {
            if (simulantSet.Add(sim))
            {
                simulants.Add(sim);
            }
        }

        /// <summary>
        /// The simulant stays in the simulation until the end of the current frame, or of the
        /// next frame when called between frames, and is skipped by the passes still to run.
        /// </summary>
        public void RemoveSimulant(ILockstepSimulant sim)
        {
            if (simulantSet.Contains(sim) && pendingRemovalSet.Add(sim))
            {
                pendingRemovals.Add(sim);
            }
        }

        public bool SimulantPendingRemoval(ILockstepSimulant sim)
        {
            return pendingRemovalSet.Contains(sim);
        }

        /// <summary>
        /// A handler added during a frame first runs in the next frame's FrameBegin; one removed
        /// during a frame runs no more, so a handler may remove itself in its own FrameEnd.
        /// </summary>
        public void AddFrameHandler(ILockstepFrameHandler frameHandler)
        {
            if (!frameHandlers.Contains(frameHandler))
            {
                frameHandlers.Add(frameHandler);
            }
        }

        public void RemoveFrameHandler(ILockstepFrameHandler frameHandler)
        {
            frameHandlers.Remove(frameHandler);
        }

        /// <summary>
        /// Calls the action on every simulant in simulation order, including those added or
        /// marked for removal during the current frame.
        /// </summary>
        public void Process(Action<ILockstepSimulant> a)
        {
            ILockstepSimulant[] current = simulants.ToArray();
            for (int i = 0; i < current.Length; i++)
            {
                a(current[i]);
            }
        }

        public void ApplyHashContribution(IHashContributor hashContributor)
        {
            hashValue = hashContributor.ContributeToHash(hashValue);
        }

        public void AddHashContributor(IHashContributor hashContributor)
        {
            if (!hashContributors.Contains(hashContributor))
            {
                hashContributors.Add(hashContributor);
            }
        }

        public void RemoveHashContributor(IHashContributor hashContributor)
        {
            hashContributors.Remove(hashContributor);
        }
    }
}
