using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Turns one player's choices (from the UI or a bot) into game actions and sends them on.
    /// </summary>
    public interface ICommandForwarder
    {
        int commandPlayerId { get; }
        int GetNextActionId();
        void PlayerActionPlayCard(int cardIndex, Vector2Fixed gameSpace);
        void PlayerActionSpawnUnit(int unitIndex);
        void PlayerActionPlayRune();
    }
}
