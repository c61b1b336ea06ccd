/*
 * Tests that drive SideBySideSimulationManager with elapsed milliseconds and check how many
 * simulation frames it runs and when it consults the command queue. CountingQueue gives every turn
 * a fresh CountingCommand that appends to the queue's one shared list, so the list records the
 * frame number at which each turn's command ran. Context puts a new LockstepSimulation, that queue
 * and the manager into one SimulationContext and initializes the manager with 200 ms turns of four
 * 50 ms frames. Time passed in does nothing until PlayersAreReady has been called and the game is
 * not paused.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;
using Xunit;

namespace Siege.Tests.Lockstep
{
    public class SideBySideSimulationManagerTests
    {
        /// <summary>
        /// Holds no list of its own; the queue hands it a reference to its list, so every command
        /// from one queue appends to the same list.
        /// </summary>
        private class CountingCommand : LockstepCommand
        {
            public List<long> processedAtFrame;

            /// <summary>
            /// Reads the frame from the context's simulation at the moment the manager processes
            /// the command, which is what the assertions compare against.
            /// </summary>
            public override void Process(SimulationContext simulationContext)
            {
                processedAtFrame.Add(simulationContext.lockstepSimulation.SimulationFrame);
            }
        }

        private class CountingQueue : ICommandQueue
        {
            public List<long> processedAtFrame = new List<long>();

            /// <summary>
            /// Ignores the simulation and never returns null, so every turn the manager ends has a
            /// command to process.
            /// </summary>
            public LockstepCommand GetCommandForFrame(ILockstepSimulation simulation)
            {
                return new CountingCommand { processedAtFrame = processedAtFrame };
            }
        }

        /// <summary>
        /// The manager is handed back through the out parameter so a test can call it directly
        /// while reading frame and turn counts from the context's simulation.
        /// </summary>
        private static SimulationContext Context(CountingQueue queue, out SideBySideSimulationManager manager)
        {
            SimulationContext context = new SimulationContext();
            context.lockstepSimulation = new LockstepSimulation();
            context.commandQueue = queue;
            manager = new SideBySideSimulationManager();
            context.simulationManager = manager;
            // The values agree with each other: 4 frames of 50 ms make one 200 ms turn, 5 turns a
            // second times 200 ms is 1000 ms, and 20 frames a second times 50 ms is also 1000 ms.
            SimulationManagerParameters parameters = new SimulationManagerParameters
            {
                LockstepTurnLength = 200,
                GameFrameTurnLength = 50,
                GameFramesPerLockstepTurn = 4,
                LockstepsPerSecond = 5,
                GameFramesPerSecond = 20
            };
            manager.InitializeSimulationManager(parameters, context, 1, 0);
            return context;
        }

        [Fact]
        public void NothingRunsBeforeThePlayersAreReady()
        {
            CountingQueue queue = new CountingQueue();
            SideBySideSimulationManager manager;
            SimulationContext context = Context(queue, out manager);

            // Run for one second, this would be 20 frames; the test expects none because
            // PlayersAreReady was never called.
            manager.ProcessElapsedTime(1000);

            Assert.Equal(0, context.lockstepSimulation.SimulationFrame);
        }

        [Fact]
        public void Each200MsTurnRuns4FramesThenTakesTheQueuesCommand()
        {
            CountingQueue queue = new CountingQueue();
            SideBySideSimulationManager manager;
            SimulationContext context = Context(queue, out manager);
            manager.PlayersAreReady();

            // 130 ms gives 2 frames with 30 ms left over; 30 + 320 = 350 ms gives 7 more. Nine in
            // total is only reached if the leftover carries into the next call, since 2 + 6 would
            // make 8.
            manager.ProcessElapsedTime(130);
            manager.ProcessElapsedTime(320);

            Assert.Equal(9, context.lockstepSimulation.SimulationFrame);
            // Commands run when the frame counter reads 4 and 8, the ends of the first two turns.
            // Frame 9 opens the third turn, whose command has not been taken yet.
            Assert.Equal(new long[] { 4, 8 }, queue.processedAtFrame);
            // The turn ID is expected to match in both places: on the manager and on the
            // simulation it drives.
            Assert.Equal(2, manager.LockStepTurnID);
            Assert.Equal(2, context.lockstepSimulation.LockStepTurnID);
        }

        [Fact]
        public void APausedGameRunsNoFrames()
        {
            CountingQueue queue = new CountingQueue();
            SideBySideSimulationManager manager;
            SimulationContext context = Context(queue, out manager);
            manager.PlayersAreReady();
            manager.PauseGame();

            // The same second that would run 20 frames after PlayersAreReady runs none once
            // PauseGame has been called.
            manager.ProcessElapsedTime(1000);

            Assert.Equal(0, context.lockstepSimulation.SimulationFrame);
        }
    }
}
