/*
 * Sends lockstep messages to the other players: commands to confirm, confirmations, game-ready
 * notices and emotes tagged by turn.
 */
namespace Dalvodor.Lockstep.Simulation
{
    public interface INetworkMessenger
    {
        int localPlayerIndex { get; }

        void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command);
        void NotifyPlayersOfConfirmation(int lockStepTurnID);
        void SendGamePreparedMessage();
        void SendEmoteMessage(int lockStepTurnID, int emoteIndex);
    }
}
