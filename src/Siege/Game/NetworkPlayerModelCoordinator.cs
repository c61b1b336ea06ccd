using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Tracks the main player apart from the inherited player field.
    /// </summary>
    public class NetworkPlayerModelCoordinator : PlayerModelCoordinator
    {
        //Some things that happen in update SHOULD only happen on the MainPlayer.
        //So we have access to the MainPlayer model object here

        //As opposed to just "player"
        public Player MainPlayer {get; set;}
    }
}
