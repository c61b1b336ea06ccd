/*
 * Drives one local lockstep simulation from elapsed time, with no network exchange.
 * InitializeSimulationManager comes first, then PlayersAreReady moves it to Running; until then
 * ProcessElapsedTime does nothing. Each call banks the elapsed milliseconds and runs one frame per
 * GameFrameTurnLength banked. After GameFramesPerLockstepTurn frames it ends the turn, running the
 * queued sent commands and then the context queue's command. An exception while simulating records
 * a bad state, logs it and is rethrown.
 */
using System;
using System.Collections.Generic;

namespace Dalvodor.Lockstep.Simulation
{
    /// <summary>
    /// The simulation manager for play on one device. Nobody sends it commands, so at the end of
    /// every lockstep turn it takes the turn's command from the context's command queue itself.
    /// </summary>
    public class SideBySideSimulationManager : ISimulationManager
    {
        private SimulationManagerParameters parameters;
        private SimulationContext context;
        private SimulationState state;
        /// <summary>
        /// Time received but not yet spent on frames; an early return from the loop leaves the rest
        /// banked.
        /// </summary>
        private long accumulatedMilliseconds;
        private int simulationFramesCompleted;
        /// <summary>
        /// The turn ID from the last CatchUpToLockstepTurn call, starting at 0; each call banks
        /// time only for the difference from it.
        /// </summary>
        private int catchUpToLockstepTurn;
        /// <summary>
        /// Filled by OtherPlayerSentCommand and emptied in arrival order at the next turn end,
        /// whatever turn number came with each command.
        /// </summary>
        private Queue<LockstepCommand> sentCommands = new Queue<LockstepCommand>();

        public bool badStateDetected
        {
            get { return state == SimulationState.BadState; }
        }

        public string badStateMessage { get; private set; }

        public int localPlayerIndex { get; private set; }

        public int LockStepTurnID { get; private set; }

        public bool paused { get; private set; }

        public void InitializeSimulationManager(SimulationManagerParameters parameters, SimulationContext simulationContext, int numberOfPlayers, int localPlayerIndex)
        {
            this.parameters = parameters;
            context = simulationContext;
            this.localPlayerIndex = localPlayerIndex;
            context.lockstepSimulation.SimulationFramesPerSecond = parameters.GameFramesPerSecond;
            context.lockstepSimulation.NumberOfPlayers = numberOfPlayers;
            state = SimulationState.WaitingForStart;
        }

        public void ProcessElapsedTime(long elapsedMilliseconds)
        {
            if (state != SimulationState.Running || paused)
            {
                return;
            }
            try
            {
                accumulatedMilliseconds += elapsedMilliseconds;
                // Example: with GameFrameTurnLength 50 and 120 ms banked, two frames run and 20 ms
                // carry over to the next call.
                while (accumulatedMilliseconds >= parameters.GameFrameTurnLength)
                {
                    context.lockstepSimulation.SimulateOneFrame();
                    simulationFramesCompleted++;
                    accumulatedMilliseconds -= parameters.GameFrameTurnLength;
                    // A frame may pause the game or leave Running, so the loop checks again before
                    // going on.
                    if (state != SimulationState.Running || paused)
                    {
                        return;
                    }
                    // Example: with GameFramesPerLockstepTurn 4, the turn ends right after the
                    // fourth frame.
                    if (simulationFramesCompleted >= parameters.GameFramesPerLockstepTurn)
                    {
                        AdvanceLockstepTurn();
                    }
                }
            }
            catch (Exception ex)
            {
                // Once the state is BadState, later calls return at once.
                BadState(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Commands sent to the manager run first, then the queue's command for this turn.
        /// </summary>
        private void AdvanceLockstepTurn()
        {
            simulationFramesCompleted = 0;
            while (sentCommands.Count > 0)
            {
                sentCommands.Dequeue().Process(context);
            }
            if (context.commandQueue != null)
            {
                LockstepCommand command = context.commandQueue.GetCommandForFrame(context.lockstepSimulation);
                if (command != null)
                {
                    command.Process(context);
                }
            }
            // The ID rises only after the turn's commands ran, and the simulation is given the
            // same number.
            LockStepTurnID = LockStepTurnID + 1;
            context.lockstepSimulation.LockStepTurnID = LockStepTurnID;
        }

        public void OtherPlayerSentCommand(LockstepCommand command, int otherPlayerIndex, int lockStepTurn)
        {
            // The player index and turn are ignored.
            sentCommands.Enqueue(command);
        }

        public void OtherPlayerConfirmedCommand(int otherPlayerIndex, int lockStepTurn)
        {
        }

        /// <summary>
        /// Banks a full turn of time for every turn skipped, so the next call runs them back to
        /// back.
        /// </summary>
        public void CatchUpToLockstepTurn(int lockStepTurnID)
        {
            int lockstepDelta = lockStepTurnID - catchUpToLockstepTurn;
            catchUpToLockstepTurn = lockStepTurnID;
            // Example: with 4 frames per turn of 50 ms, going from turn 2 to 5 banks 3 * 4 * 50 =
            // 600 ms; a lower turn ID removes time.
            accumulatedMilliseconds += (long)lockstepDelta * parameters.GameFramesPerLockstepTurn * parameters.GameFrameTurnLength;
        }

        public void PlayersAreReady()
        {
            if (state == SimulationState.WaitingForStart)
            {
                state = SimulationState.Running;
            }
            else
            {
                // A second call is treated as a bad state rather than a restart.
                BadState(string.Format("Trying to go from state {0} to Running.", state.ToString()));
            }
        }

        public void PauseGame()
        {
            paused = true;
        }

        public void UnPauseGame()
        {
            paused = false;
        }

        private void BadState(string errorMessage)
        {
            state = SimulationState.BadState;
            badStateMessage = errorMessage;
            // The message is kept in badStateMessage whether or not a log is present.
            if (context.log != null)
            {
                context.log.LogError(string.Format("Bad State: {0}", badStateMessage));
            }
        }

        private enum SimulationState
        {
            Uninitialized,
            WaitingForStart,
            Running,
            BadState
        }
    }
}
