/*
 * Callers give it setup, elapsed time and pause state, and pass in other players' commands and
 * confirmations by turn and player index. CatchUpToLockstepTurn takes a target turn.
 * badStateDetected and badStateMessage expose a failure flag and its message.
 */
namespace Dalvodor.Lockstep.Simulation
{
    /// <summary>
    /// Turns elapsed real time into simulated frames and feeds each lockstep turn its command.
    /// </summary>
    public interface ISimulationManager
    {
        bool badStateDetected { get; }
        string badStateMessage { get; }
        int localPlayerIndex { get; }
        int LockStepTurnID { get; }

        void InitializeSimulationManager(SimulationManagerParameters parameters, SimulationContext simulationContext, int numberOfPlayers, int localPlayerIndex);
        void ProcessElapsedTime(long elapsedMilliseconds);
        void PlayersAreReady();
        void PauseGame();
        void UnPauseGame();
        void OtherPlayerSentCommand(LockstepCommand command, int otherPlayerIndex, int lockStepTurn);
        void OtherPlayerConfirmedCommand(int otherPlayerIndex, int lockStepTurn);
        void CatchUpToLockstepTurn(int lockStepTurnID);
    }
}
