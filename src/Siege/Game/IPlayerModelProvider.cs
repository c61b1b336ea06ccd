using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Where a local seat's player model is kept between runs.
    /// </summary>
    public interface IPlayerModelProvider
    {
        Player GetPlayerModel(int playerId);
        void SavePlayer(int playerId, Player player);
    }
}
