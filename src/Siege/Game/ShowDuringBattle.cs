/*
 * Shows a list of GameObjects only while a battle is under way. Awake hides them unless the game
 * is in offline mode. Each frame, Update caches the current coordinator cast to each known
 * coordinator type. With a relay coordinator, it shows the objects while the connector is in a
 * setup-through-complete state, hides them in any other state, and acts only when that state
 * changes. For local, trainer or replay coordinators it shows the objects once a simulation
 * context exists. In offline mode nothing is ever toggled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class ShowDuringBattle : MonoBehaviour
    {
        public List<GameObject> disablerObjects;

        private BattleRelayGameCoordinator battleRelayGameCoordinator;
        private LocalGameCoordinator localcoordinator;
        private TrainerGameCoordinator trainerCoordinator;
        private ReplayGameCoordinator replayCoordinator;
        /// <summary>
        /// Last state applied to the objects; SetObjectsActiveState returns early when asked for
        /// the same state.
        /// </summary>
        private bool activeState;

        /// <summary>
        /// Starts as Offline, so the first relay state that differs from Offline triggers a show or
        /// hide.
        /// </summary>
        private BattleRelayConnector.ConnectionState lastConnectionState = BattleRelayConnector.ConnectionState.Offline;

        void Awake()
        {
            if (GameMaster.instance.offlineMode)
            {
                return;
            }

            // Set to true first so the following call with false is not skipped as unchanged,
            // which forces every object hidden.
            activeState = true;
            SetObjectsActiveState(false);
        }

        void Update()
        {
            if (GameMaster.instance.offlineMode)
            {
                return;
            }

            // Each cast is retried every frame while it is null, so a coordinator that appears
            // after this object is still picked up; "as" yields null when the instance is of
            // another type.
            if (battleRelayGameCoordinator == null)
            {
                battleRelayGameCoordinator = GameCoordinator.instance as BattleRelayGameCoordinator;
            }

            if (localcoordinator == null)
            {
                localcoordinator = GameCoordinator.instance as LocalGameCoordinator;
            }

            if (trainerCoordinator == null)
            {
                trainerCoordinator = GameCoordinator.instance as TrainerGameCoordinator;
            }

            if (replayCoordinator == null)
            {
                replayCoordinator = GameCoordinator.instance as ReplayGameCoordinator;
            }

            if (battleRelayGameCoordinator != null)
            {
                if (lastConnectionState != battleRelayGameCoordinator.battleRelayConnector.state)
                {
                    switch (battleRelayGameCoordinator.battleRelayConnector.state)
                    {
                        case BattleRelayConnector.ConnectionState.Setup:
                        case BattleRelayConnector.ConnectionState.ReadyForBattle:
                        case BattleRelayConnector.ConnectionState.Battling:
                        case BattleRelayConnector.ConnectionState.BattleComplete:
                            SetObjectsActiveState(true);
                            break;
                        default:
                            SetObjectsActiveState(false);
                            break;
                    }

                    lastConnectionState = battleRelayGameCoordinator.battleRelayConnector.state;
                }
            }
            else if (localcoordinator != null && localcoordinator.gameSimulationContext != null)
            {
                SetObjectsActiveState(true);
            }
            else if (trainerCoordinator != null && trainerCoordinator.gameSimulationContext != null)
            {
                SetObjectsActiveState(true);
            }
            else if(replayCoordinator != null && replayCoordinator.gameSimulationContext != null)
            {
                SetObjectsActiveState(true);
            }
        }

        private void SetObjectsActiveState(bool isActive)
        {
            if (activeState == isActive)
            {
                return;
            }

            activeState = isActive;
            // Every list entry is dereferenced, so the list must contain no null entries.
            foreach (var disablerObject in disablerObjects)
            {
                disablerObject.SetActive(isActive);
            }
        }
    }
}
