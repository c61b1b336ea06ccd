/*
 * Pins down the frame order, timing, membership changes and hashing of LockstepSimulation using
 * test doubles. RecordingSimulant and RecordingHandler write each call into a shared log list, so
 * a test can compare the exact sequence of passes. Their onUpdate and onFrameEnd hooks let a test
 * add or remove members in the middle of a frame. RecordingSimulant also adds up the elapsed time
 * it receives and folds that total into the hash, so the hash depends on how many frames it has
 * run.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Xunit;

namespace Siege.Tests.Lockstep
{
    public class LockstepSimulationTests
    {
        /// <summary>
        /// Logs each pass as its name plus the pass, and keeps what removal and cleanup give it for
        /// later checks.
        /// </summary>
        private class RecordingSimulant : ILockstepSimulant, IHashContributor
        {
            public string name;
            public List<string> log;
            public long value;
            public Action<RecordingSimulant> onUpdate;
            public List<ILockstepSimulant> cleanedUp = new List<ILockstepSimulant>();
            public bool removed;

            public void SimulationPreUpdate(long elapsedMilliseconds)
            {
                log.Add(name + ".pre");
            }

            public void SimulationUpdate(long elapsedMilliseconds)
            {
                log.Add(name + ".update " + elapsedMilliseconds);
                // Accumulated elapsed time, which ContributeToHash folds in, so both the starting
                // value and the frame count change the hash.
                value += elapsedMilliseconds;
                if (onUpdate != null)
                {
                    onUpdate(this);
                }
            }

            public void SimulationPostUpdate(long elapsedMilliseconds)
            {
                log.Add(name + ".post");
            }

            public void RemovedFromSimulation()
            {
                removed = true;
            }

            /// <summary>
            /// Records the removed simulants the simulation hands over, in the order given.
            /// </summary>
            public void CleanupReferences(IList<ILockstepSimulant> others)
            {
                cleanedUp.AddRange(others);
            }

            public ulong ContributeToHash(ulong hashValue)
            {
                return FNVIncrementalHash.CalculateIncrementalHash(value, hashValue);
            }
        }

        private class RecordingHandler : ILockstepFrameHandler
        {
            public string name;
            public List<string> log;
            public Action onFrameEnd;

            public void FrameBegin()
            {
                log.Add(name + ".begin");
            }

            public void FrameEnd()
            {
                log.Add(name + ".end");
                if (onFrameEnd != null)
                {
                    onFrameEnd();
                }
            }
        }

        /// <summary>
        /// Contributes a fixed value, either applied once or registered as a contributor.
        /// </summary>
        private class ValueContributor : IHashContributor
        {
            public long value;

            public ulong ContributeToHash(ulong hashValue)
            {
                return FNVIncrementalHash.CalculateIncrementalHash(value, hashValue);
            }
        }

        private static RecordingSimulant Simulant(string name, List<string> log)
        {
            return new RecordingSimulant { name = name, log = log };
        }

        [Fact]
        public void AFrameRunsFrameBeginTheThreePassesThenFrameEndInOrderAdded()
        {
            List<string> log = new List<string>();
            LockstepSimulation simulation = new LockstepSimulation();
            simulation.AddFrameHandler(new RecordingHandler { name = "H", log = log });
            simulation.AddSimulant(Simulant("A", log));
            simulation.AddSimulant(Simulant("B", log));

            simulation.SimulateOneFrame();

            // The handler's begin and end wrap the frame, and every simulant finishes a pass
            // before any simulant starts the next. Each pass runs in the order the simulants were
            // added, and the default frame lasts 50 ms.
            Assert.Equal(new[] { "H.begin", "A.pre", "B.pre", "A.update 50", "B.update 50", "A.post", "B.post", "H.end" }, log);
        }

        [Fact]
        public void AFrameLasts1000OverTheFrameRateAndCountsFrom1()
        {
            List<string> log = new List<string>();
            LockstepSimulation simulation = new LockstepSimulation();
            // At 10 frames per second each frame lasts 1000 / 10 = 100 ms.
            simulation.SimulationFramesPerSecond = 10;
            simulation.AddSimulant(Simulant("A", log));

            simulation.SimulateOneFrame();

            Assert.Contains("A.update 100", log);
            Assert.Equal(1, simulation.SimulationFrame);
        }

        [Fact]
        public void ARemovedSimulantLeavesAtFrameEndAndTheRestCleanUp()
        {
            List<string> log = new List<string>();
            LockstepSimulation simulation = new LockstepSimulation();
            RecordingSimulant a = Simulant("A", log);
            RecordingSimulant b = Simulant("B", log);
            bool pendingDuringFrame = false;
            // A runs before B, so removing B from A's update happens after B's pre pass but before
            // B's update.
            a.onUpdate = self =>
            {
                simulation.RemoveSimulant(b);
                pendingDuringFrame = simulation.SimulantPendingRemoval(b);
            };
            simulation.AddSimulant(a);
            simulation.AddSimulant(b);

            simulation.SimulateOneFrame();

            Assert.True(pendingDuringFrame);
            // B was already logged in this frame's pre pass, but its update is skipped once it is
            // pending removal.
            Assert.DoesNotContain("B.update 50", log);
            Assert.True(b.removed);
            // After the frame, B is told it was removed, and A, the remaining simulant, receives
            // the removed list so it can drop references.
            Assert.Equal(new ILockstepSimulant[] { b }, a.cleanedUp);
            Assert.False(simulation.SimulantPendingRemoval(b));
            log.Clear();
            simulation.SimulateOneFrame();
            // Nothing is pending once the frame ends, and B takes no part in the next frame.
            Assert.DoesNotContain("B.pre", log);
        }

        [Fact]
        public void ASimulantAddedDuringAFrameJoinsTheNext()
        {
            List<string> log = new List<string>();
            LockstepSimulation simulation = new LockstepSimulation();
            RecordingSimulant a = Simulant("A", log);
            RecordingSimulant late = Simulant("Late", log);
            a.onUpdate = self => simulation.AddSimulant(late);
            simulation.AddSimulant(a);
            List<ILockstepSimulant> seen = new List<ILockstepSimulant>();

            simulation.SimulateOneFrame();
            simulation.Process(seen.Add);

            // Late misses this frame's post pass, yet Process lists it right after the frame, and
            // it runs from the next frame's pre pass onward.
            Assert.DoesNotContain("Late.post", log);
            Assert.Equal(new ILockstepSimulant[] { a, late }, seen);
            simulation.SimulateOneFrame();
            Assert.Contains("Late.pre", log);
        }

        [Fact]
        public void AFrameHandlerMayRemoveItselfInFrameEnd()
        {
            List<string> log = new List<string>();
            LockstepSimulation simulation = new LockstepSimulation();
            RecordingHandler handler = new RecordingHandler { name = "H", log = log };
            // The handler removes itself from FrameEnd, so the second frame must log nothing for
            // it.
            handler.onFrameEnd = () => simulation.RemoveFrameHandler(handler);
            simulation.AddFrameHandler(handler);

            simulation.SimulateOneFrame();
            simulation.SimulateOneFrame();

            Assert.Equal(new[] { "H.begin", "H.end" }, log);
        }

        /// <summary>
        /// Builds a simulation with a one-shot hash value, a registered contributor of 7 and one
        /// recording simulant, runs it for the given number of frames and returns the final hash.
        /// The simulant gains 50 per frame, so after 20 frames it holds simulantStart + 1000.
        /// </summary>
        private static ulong RunAndHash(long oneShotValue, long simulantStart, int frames)
        {
            LockstepSimulation simulation = new LockstepSimulation();
            simulation.ApplyHashContribution(new ValueContributor { value = oneShotValue });
            simulation.AddHashContributor(new ValueContributor { value = 7 });
            RecordingSimulant simulant = Simulant("A", new List<string>());
            simulant.value = simulantStart;
            simulation.AddSimulant(simulant);
            for (int i = 0; i < frames; i++)
            {
                simulation.SimulateOneFrame();
            }
            return simulation.frameHashValue;
        }

        [Fact]
        public void TheHashIsTheSameForTheSameRunAndDiffersWithTheInputOrFrame()
        {
            // The same arguments must give the same hash, and changing the one-shot value, the
            // simulant's start or the frame count must each change it.
            ulong hash = RunAndHash(1, 0, 20);
            Assert.Equal(hash, RunAndHash(1, 0, 20));
            Assert.NotEqual(hash, RunAndHash(2, 0, 20));
            Assert.NotEqual(hash, RunAndHash(1, 5, 20));
            Assert.NotEqual(hash, RunAndHash(1, 0, 21));
        }

        [Fact]
        public void AOneShotContributionIsFoldedIntoTheRunningHashAtOnce()
        {
            LockstepSimulation simulation = new LockstepSimulation();
            ulong before = simulation.frameHashValue;

            simulation.ApplyHashContribution(new ValueContributor { value = 3 });

            // The fold happens at once: the hash afterwards equals one FNV step of 3 applied to
            // the hash from before.
            Assert.Equal(FNVIncrementalHash.CalculateIncrementalHash(3L, before), simulation.frameHashValue);
        }
    }
}
