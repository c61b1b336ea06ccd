/*
 * Implements INetworkMessenger without any traffic: every send and confirmation method does
 * nothing, and localPlayerIndex is always 0. None of its own members read the public
 * gameSimulationContext field.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.Game;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class SideBySideNetworkMessenger : INetworkMessenger
    {
        public GameSimulationContext gameSimulationContext;

        public int localPlayerIndex
        {
            get
            {
                return 0;
            }
        }

        public void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command)
        {
        }

        public void NotifyPlayersOfConfirmation(int lockStepTurnID)
        {
            
        }

        public void SendGamePreparedMessage()
        {

        }

        public void SendEmoteMessage(int lockStepTurnID, int emoteIndex)
        {
        }
    }
}
