using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The battle screen a coordinator drives: it is set up for the menu side first, then bound to
    /// one player's command forwarder, camera and simulation.
    /// </summary>
    public interface IGameUI
    {
        IEnumerator InitializeMenuUI(PlayerModelCoordinator coordinator, Camera cam);
        void InitializeGameUI(ICommandForwarder commandForwarder, Camera cam, GameSimulationContext simContext);
    }
}
