/*
 * Connect records the relay endpoint and opens a connection, and Update, called once a frame,
 * drives everything after that: it reads incoming messages, sends keep-alives, detects silence and
 * retries a lost connection. Connection callbacks route back into this class. ConnectionComplete
 * either hands control to the coordinator or, after a drop, identifies again and flushes messages
 * queued by SendOrKeep. Incoming turn commands pass through TurnReceived, which buffers
 * out-of-order turns in turnsAhead and releases them to the simulation strictly by turn number.
 * State moves from Connecting through setup to Battling and BattleComplete, and detours through
 * Reconnecting, with stateBeforeReconnect holding the state to return to.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The client's end of the battle relay: one TCP connection carrying NetworkMessages. It
    /// identifies the player by the battle token, passes the relay's setup messages to the
    /// coordinator, sends the player's actions, hashes and emotes, and feeds each lockstep turn's
    /// command to the simulation manager in turn order. A dropped connection is retried until the
    /// coordinator gives up.
    /// </summary>
    public class BattleRelayConnector : INetworkMessenger
    {
        /// <summary>
        /// Offline and BattleComplete are final here: ConnectionLost ignores them, so Update makes
        /// no further reconnect attempts once either is reached.
        /// </summary>
        public enum ConnectionState
        {
            Offline,
            Connecting,
            WaitingForOpponent,
            Setup,
            ReadyForBattle,
            Battling,
            BattleComplete,
            Reconnecting
        }

        /// <summary>
        /// Every message must fit the connection's buffers whole; the serializer refuses longer ones.
        /// </summary>
        private const int connectionBufferSize = 64 * 1024;
        /// <summary>
        /// Times below are in seconds of Time.realtimeSinceStartup. A keep-alive goes out whenever
        /// nothing has been written for longer than this.
        /// </summary>
        private const float keepAliveInterval = 1.0f;
        /// <summary>
        /// Once past Connecting, going longer than this without any incoming message counts as a
        /// lost connection, even if the socket still reports connected.
        /// </summary>
        private const float silenceTimeout = 10.0f;
        /// <summary>
        /// Delay before the first retry after a loss and between later retries, so a relay that
        /// stays down is tried every 2 s.
        /// </summary>
        private const float reconnectInterval = 2.0f;

        private BattleRelayGameCoordinator coordinator;
        private TcpClientSerializedConnection<NetworkMessage> connection;
        private string relayAddress;
        private int relayPort;
        private string battleToken;

        /// <summary>
        /// Updated only when Send actually writes, so dropped sends do not postpone the next
        /// keep-alive.
        /// </summary>
        private float lastSendTime;
        private float lastReceiveTime;
        private float nextReconnectTime;
        private ConnectionState stateBeforeReconnect;
        /// <summary>
        /// Set by SendGamePreparedMessage and never cleared here; it lets a reconnect or a repeated
        /// StartGame resend this player's readiness.
        /// </summary>
        private bool gamePrepared;

        /// <summary>
        /// Messages that must reach the relay even when they are made while the connection is
        /// down; they go out once the player has identified again.
        /// </summary>
        private List<NetworkMessage> unsentMessages = new List<NetworkMessage>();

        /// <summary>
        /// Turns that arrived ahead of a missing one wait here so the simulation gets them in order.
        /// </summary>
        private SortedDictionary<int, ComboCommand> turnsAhead = new SortedDictionary<int, ComboCommand>();

        public ConnectionState state { get; private set; }

        /// <summary>
        /// Stays -1 until the first StartGame arrives while no simulation context exists, so
        /// keep-alives sent before that carry -1.
        /// </summary>
        public int localPlayerIndex { get; private set; }

        /// <summary>
        /// The number of lockstep turns handed to the simulation; the next turn the relay must send.
        /// </summary>
        public int receivedTurnCount { get; private set; }

        /// <summary>
        /// While this is null, Identify reports player index -1, emotes are not shown, and received
        /// turns are only stored in turnsAhead.
        /// </summary>
        public GameSimulationContext gameSimulationContext { get; set; }

        public bool isConnected
        {
            get { return connection != null && connection.isConnected; }
        }

        public BattleRelayConnector()
        {
            state = ConnectionState.Offline;
            localPlayerIndex = -1;
        }

        /// <summary>
        /// The coordinator must be non-null, because the connection callbacks and message handlers
        /// call into it.
        /// </summary>
        public void Connect(BattleRelayGameCoordinator coordinator, string relayAddress, int relayPort, string battleToken)
        {
            this.coordinator = coordinator;
            this.relayAddress = relayAddress;
            this.relayPort = relayPort;
            this.battleToken = battleToken;

            state = ConnectionState.Connecting;
            OpenConnection();
        }

        /// <summary>
        /// Every attempt gets a new connection: one that failed keeps the byte counts of its
        /// half-sent and half-read messages, which would corrupt the stream of the next.
        /// </summary>
        private void OpenConnection()
        {
            if (connection != null)
            {
                connection.Dispose();
            }
            connection = new TcpClientSerializedConnection<NetworkMessage>();
            connection.serializer = new NetworkMessageSerializer();
            connection.bufferSize = connectionBufferSize;
            connection.serverAddress = relayAddress;
            connection.serverPort = relayPort;
            // Handlers are attached to each new connection, so every attempt reports back to the
            // same methods.
            connection.onReadMessage += HandleMessage;
            connection.onConnectionComplete += ConnectionComplete;
            connection.onConnectionFailed += ConnectionLost;
            connection.onConnectionError += ConnectionError;
            connection.onConnectionLog += ConnectionLog;
            connection.Connect();
        }

        /// <summary>
        /// Presents the battle token to the relay. A player with no battle yet sends player index
        /// -1; after a dropped connection it sends its index and the next turn it needs.
        /// </summary>
        public void Identify()
        {
            // Restarts the silence clock. Leaving Connecting switches the timeout check on, and
            // the time spent connecting must not count against it.
            lastReceiveTime = Time.realtimeSinceStartup;
            // Only the first identification changes state; on a reconnect the state has already
            // been restored from stateBeforeReconnect.
            if (state == ConnectionState.Connecting)
            {
                state = ConnectionState.WaitingForOpponent;
            }

            // For example, after 120 turns have been handed to the simulation, this asks the relay
            // to continue from turn 120.
            Send(new NetworkMessage
            {
                messageType = NetworkMessage.MessageType.Identification,
                player0Identification = battleToken,
                playerIndex = gameSimulationContext != null ? localPlayerIndex : -1,
                lockStepTurnID = receivedTurnCount
            });
        }

        /// <summary>
        /// Call once a frame: reads what arrived, keeps the connection alive and retries a lost one.
        /// </summary>
        public void Update()
        {
            if (connection == null)
            {
                return;
            }

            // Reading is pumped from here; each complete message reaches HandleMessage through the
            // onReadMessage handler.
            connection.ProcessMessages();

            float now = Time.realtimeSinceStartup;
            if (connection.isConnected)
            {
                if (now - lastSendTime > keepAliveInterval)
                {
                    Send(new NetworkMessage { messageType = NetworkMessage.MessageType.KeepAlive, playerIndex = localPlayerIndex });
                }

                // The relay has nothing to say to a player that has not identified yet.
                if (state != ConnectionState.Connecting && now - lastReceiveTime > silenceTimeout)
                {
                    ConnectionLog("Nothing heard from the relay for " + silenceTimeout + " s.");
                    // ConnectionLost is called directly to begin retrying. If the connection also
                    // reports the failure, the Reconnecting case only sets the retry time again.
                    connection.Disconnect();
                    ConnectionLost();
                }
            }
            else if (state == ConnectionState.Reconnecting && now >= nextReconnectTime)
            {
                // With a loss at t = 30 s, ConnectionLost schedules the first attempt at 32 s;
                // while still down, this line schedules 34 s, and so on.
                nextReconnectTime = now + reconnectInterval;
                OpenConnection();
            }
        }

        /// <summary>
        /// Drops the connection for good. A battle that was played counts as complete, so the
        /// battle objects stay shown over its results.
        /// </summary>
        public void Close()
        {
            // A battle interrupted by a reconnect also counts as complete, because
            // stateBeforeReconnect still shows it was in progress.
            if (state == ConnectionState.Battling || (state == ConnectionState.Reconnecting && stateBeforeReconnect == ConnectionState.Battling))
            {
                state = ConnectionState.BattleComplete;
            }
            else if (state != ConnectionState.BattleComplete)
            {
                state = ConnectionState.Offline;
            }

            if (connection != null)
            {
                connection.Disconnect();
            }
        }

        /// <summary>
        /// Queued while the connection is down, so the result reaches the relay after a reconnect.
        /// </summary>
        public void SendBattleEnded(NetworkMessage.CompletionInfo completionInfo, int lockStepTurnID)
        {
            SendOrKeep(new NetworkMessage
            {
                messageType = NetworkMessage.MessageType.EndBattle,
                playerIndex = localPlayerIndex,
                lockStepTurnID = lockStepTurnID,
                gameCompletionInfo = completionInfo
            });
        }

        #region INetworkMessenger

        /// <summary>
        /// Only player actions and simulation hashes have a relay message; both are kept while
        /// offline, and any other command type is only logged.
        /// </summary>
        public void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command)
        {
            PlayerActionCommand actionCommand = command as PlayerActionCommand;
            if (actionCommand != null)
            {
                SendOrKeep(new NetworkMessage
                {
                    messageType = NetworkMessage.MessageType.RequestConfirmCommand,
                    playerIndex = localPlayerIndex,
                    lockStepTurnID = lockstepTurnID,
                    playerAction = actionCommand.gameAction
                });
                return;
            }

            HashValueCommand hashCommand = command as HashValueCommand;
            if (hashCommand != null)
            {
                SendOrKeep(new NetworkMessage
                {
                    messageType = NetworkMessage.MessageType.HashValueCommand,
                    playerIndex = localPlayerIndex,
                    lockStepTurnID = lockstepTurnID,
                    simulationHashValue = hashCommand.simulationHashValue
                });
                return;
            }

            Log("The relay carries no " + command.GetType().Name);
        }

        /// <summary>
        /// Uses Send, so a confirmation made while the connection is down is not kept for later.
        /// </summary>
        public void NotifyPlayersOfConfirmation(int lockStepTurnID)
        {
            Send(new NetworkMessage
            {
                messageType = NetworkMessage.MessageType.NotifyConfirmCommand,
                playerIndex = localPlayerIndex,
                lockStepTurnID = lockStepTurnID
            });
        }

        public void SendGamePreparedMessage()
        {
            gamePrepared = true;
            // During a reconnect this only changes the state to return to. ConnectionComplete then
            // sends StartGame because gamePrepared is set.
            if (state == ConnectionState.Reconnecting)
            {
                stateBeforeReconnect = ConnectionState.ReadyForBattle;
                return;
            }

            state = ConnectionState.ReadyForBattle;
            Send(new NetworkMessage { messageType = NetworkMessage.MessageType.StartGame, playerIndex = localPlayerIndex });
        }

        public void SendEmoteMessage(int lockStepTurnID, int emoteIndex)
        {
            SendOrKeep(new NetworkMessage
            {
                messageType = NetworkMessage.MessageType.Emote,
                playerIndex = localPlayerIndex,
                lockStepTurnID = lockStepTurnID,
                playerAction = new GameAction
                {
                    playerId = localPlayerIndex,
                    actionType = ActionType.PlayEmote,
                    actionNumber = emoteIndex
                }
            });
        }

        #endregion

        private void HandleMessage(NetworkMessage message)
        {
            // Every message resets the silence clock, including KeepAlive, which carries nothing
            // else.
            lastReceiveTime = Time.realtimeSinceStartup;

            switch (message.messageType)
            {
                case NetworkMessage.MessageType.KeepAlive:
                    break;

                case NetworkMessage.MessageType.StartGame:
                    // The first StartGame, which arrives before any simulation context exists,
                    // assigns this player's index and begins setup.
                    if (gameSimulationContext == null)
                    {
                        localPlayerIndex = message.playerIndex;
                        state = ConnectionState.Setup;
                        coordinator.StartGameReceived(message);
                    }
                    else if (gamePrepared && state == ConnectionState.ReadyForBattle)
                    {
                        // The relay repeats the start to a player that identified again; the
                        // battle is already set up here, so only the readiness is repeated.
                        Send(new NetworkMessage { messageType = NetworkMessage.MessageType.StartGame, playerIndex = localPlayerIndex });
                    }
                    break;

                case NetworkMessage.MessageType.StartGates:
                    coordinator.StartGatesReceived();
                    break;

                case NetworkMessage.MessageType.StartBattle:
                    // Repeats of StartBattle after a reconnect are ignored so the coordinator
                    // starts the battle once.
                    if (state != ConnectionState.Battling && state != ConnectionState.BattleComplete)
                    {
                        state = ConnectionState.Battling;
                        coordinator.StartBattleReceived();
                    }
                    break;

                case NetworkMessage.MessageType.NotifyConfirmCommand:
                    // A turn without a command becomes an empty ComboCommand, so the turn count
                    // still advances past it.
                    TurnReceived(message.lockStepTurnID, message.command ?? new ComboCommand());
                    break;

                case NetworkMessage.MessageType.CatchUpQuickly:
                    coordinator.CatchUpToTurn(message.lockStepTurnID);
                    break;

                case NetworkMessage.MessageType.EndBattle:
                    state = ConnectionState.BattleComplete;
                    coordinator.EndBattleReceived(message.gameCompletionInfo);
                    break;

                case NetworkMessage.MessageType.PlayerDisconnected:
                    // Reports about this player's own connection are ignored; true means the
                    // opponent dropped, and PlayerJoined below passes false.
                    if (message.playerIndex != localPlayerIndex)
                    {
                        coordinator.OpponentConnectionChanged(true);
                    }
                    break;

                case NetworkMessage.MessageType.PlayerJoined:
                    if (message.playerIndex != localPlayerIndex)
                    {
                        coordinator.OpponentConnectionChanged(false);
                    }
                    break;

                case NetworkMessage.MessageType.Emote:
                    if (message.playerIndex != localPlayerIndex && message.playerAction != null && gameSimulationContext != null)
                    {
                        gameSimulationContext.ShowPlayerEmote(message.playerIndex, message.playerAction.actionNumber);
                    }
                    break;

                case NetworkMessage.MessageType.InvalidMatch:
                    // Setting Offline stops any later connection loss from being retried.
                    state = ConnectionState.Offline;
                    coordinator.InvalidMatchReceived();
                    break;

                default:
                    Log("Relay message " + message.messageType + " ignored");
                    break;
            }
        }

        /// <summary>
        /// Turns reach the simulation once each and in order; a repeat after a reconnect is dropped.
        /// </summary>
        private void TurnReceived(int lockStepTurnID, ComboCommand command)
        {
            // Turns the simulation already has are dropped. A repeat of a turn still waiting
            // replaces it in turnsAhead.
            if (lockStepTurnID < receivedTurnCount)
            {
                return;
            }

            turnsAhead[lockStepTurnID] = command;
            // Without a simulation, turns only accumulate. They are released by the next
            // TurnReceived call after the context is set.
            if (gameSimulationContext == null)
            {
                return;
            }

            ComboCommand nextCommand;
            // With receivedTurnCount at 5, turn 7 arrives and waits. When turn 6 arrives, the loop
            // hands over 6 and then 7, leaving the count at 8.
            while (turnsAhead.TryGetValue(receivedTurnCount, out nextCommand))
            {
                turnsAhead.Remove(receivedTurnCount);
                // The sender is taken as the other of two players, indexes 0 and 1.
                gameSimulationContext.simulationManager.OtherPlayerSentCommand(nextCommand, 1 - localPlayerIndex, receivedTurnCount);
                receivedTurnCount++;
            }
        }

        private void ConnectionComplete()
        {
            lastReceiveTime = Time.realtimeSinceStartup;
            // Both clocks restart with the new connection, so neither a keep-alive nor the silence
            // timeout fires at once.
            lastSendTime = lastReceiveTime;

            // On a first connection the coordinator is told and decides the next step;
            // identification is left to it.
            if (state != ConnectionState.Reconnecting)
            {
                coordinator.RelayConnected();
                return;
            }

            state = stateBeforeReconnect;
            // A connection lost before it ever completed is handled like a first connection.
            if (state == ConnectionState.Connecting)
            {
                coordinator.RelayConnected();
                return;
            }

            // Identification goes first, so the relay knows the player before the readiness
            // message and the queued messages, which are sent in the order they were made.
            Identify();
            if (gamePrepared && state == ConnectionState.ReadyForBattle)
            {
                Send(new NetworkMessage { messageType = NetworkMessage.MessageType.StartGame, playerIndex = localPlayerIndex });
            }
            for (int i = 0; i < unsentMessages.Count; i++)
            {
                Send(unsentMessages[i]);
            }
            unsentMessages.Clear();
            coordinator.RelayReconnected();
        }

        /// <summary>
        /// Raised for a failed connect as well as for a lost connection.
        /// </summary>
        private void ConnectionLost()
        {
            // Only one transition into Reconnecting notifies the coordinator. Further failures
            // while retrying just push the next attempt back.
            switch (state)
            {
                case ConnectionState.Offline:
                case ConnectionState.BattleComplete:
                    return;
                case ConnectionState.Reconnecting:
                    break;
                default:
                    stateBeforeReconnect = state;
                    state = ConnectionState.Reconnecting;
                    coordinator.RelayConnectionLost();
                    break;
            }
            nextReconnectTime = Time.realtimeSinceStartup + reconnectInterval;
        }

        private void ConnectionError(string error)
        {
            Log("Relay connection error: " + error);
        }

        private void ConnectionLog(string logMessage)
        {
            Log(logMessage);
        }

        private void Send(NetworkMessage message)
        {
            // Writes nothing while disconnected; use SendOrKeep for messages that must survive a
            // drop.
            if (connection != null && connection.isConnected)
            {
                connection.WriteMessage(message);
                lastSendTime = Time.realtimeSinceStartup;
            }
        }

        private void SendOrKeep(NetworkMessage message)
        {
            if (connection != null && connection.isConnected)
            {
                Send(message);
            }
            else if (state != ConnectionState.Offline)
            {
                // Nothing is queued when Offline, because no reconnect will happen to flush it.
                unsentMessages.Add(message);
            }
        }

        /// <summary>
        /// Falls back to the Unity console when the coordinator has no log.
        /// </summary>
        private void Log(string message)
        {
            if (coordinator != null && coordinator.log != null)
            {
                coordinator.log.Log(message);
            }
            else
            {
                Debug.Log(message);
            }
        }
    }
}
