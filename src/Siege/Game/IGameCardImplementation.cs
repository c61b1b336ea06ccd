using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The game's own card rules, which CardFactory calls once it has checked and paid for a play.
    /// </summary>
    public interface IGameCardImplementation
    {
        void InitializeForCard(GameSimulationContext context, int playerIndex, CardRule cardRule, int cardLevel);
        void PlayCard(GameSimulationContext context, int playerIndex, int cardId, Vector2Fixed position);
    }
}
