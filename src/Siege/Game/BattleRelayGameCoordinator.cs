/*
 * Ties the battle flow together through a static token handoff, relay callbacks and a per-frame
 * Update keyed on state. RelayTokenReceived stores a token in static fields, so whichever of it
 * and Start runs second calls TakeToken. Relay callbacks then move the state from
 * ConnectingToRelay up to Battling, and Update applies the timeouts, matchmaking widening and turn
 * catch-up for the current state. The end has two halves, the local OnBattleCompleted and the
 * relay's EndBattleReceived, and the reward is requested once both are in or after
 * relayResultWaitSeconds. LeaveBattle and CancelMatchmaking both end in LeavingBattle, told apart
 * by the leaving flag.
 */
using System.Text;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Runs a battle against another player through the battle relay. The web API hands out a
    /// battle token; the coordinator connects to the relay, fetches the battle rules, waits for an
    /// opponent, builds the battle from the relay's start message, and then plays the turns the
    /// relay confirms. At the end it reports the result to the relay and asks the web API for the
    /// match reward.
    /// </summary>
    public class BattleRelayGameCoordinator : GameCoordinator, IHashContributor
    {
        /// <summary>
        /// LoadingUI reacts when this changes and starts from the default, StartingUp.
        /// </summary>
        public enum CoordinatorState
        {
            StartingUp,
            GettingTokenFromWeb,
            ConnectingToRelay,
            GettingBattleRuleset,
            WaitingForOpponent,
            PreparingForBattle,
            ReadyForBattle,
            Battling,
            HandlingBattleResults,
            LeavingBattle,
            /// <summary>
            /// Kept apart from ReconnectingToRelay so KingdomsLoaded can still record readiness
            /// while the link is down.
            /// </summary>
            DisconnectedDuringPrepare,
            ReconnectingToRelay
        }

        /// <summary>
        /// Seconds after a drop, in either reconnect state, before Update leaves the battle.
        /// </summary>
        private const float reconnectGiveUpSeconds = 30.0f;
        /// <summary>
        /// Seconds after the local battle ends before Update asks for the reward without the
        /// relay's result.
        /// </summary>
        private const float relayResultWaitSeconds = 10.0f;
        /// <summary>
        /// Seconds in LeavingBattle after a cancel before Update leaves on its own.
        /// </summary>
        private const float cancelReplyWaitSeconds = 5.0f;
        /// <summary>
        /// Confirmed turns waiting beyond this many mean the simulation has fallen behind the relay.
        /// </summary>
        private const int turnsBehindBeforeCatchUp = 3;

        /// <summary>
        /// The token arrives from the web request, often before this scene has loaded, so it is
        /// held here until the coordinator takes it.
        /// </summary>
        private static BattleTokenPayload tokenPayload;
        /// <summary>
        /// Set together with tokenPayload so Start can tell that a token came before the scene did.
        /// TakeToken and LeaveBattle clear it.
        /// </summary>
        private static bool tokenWaiting;

        public SiegeCameraControl[] sceneCameraControls;

        public CoordinatorState state { get; private set; }

        public BattleRelayConnector battleRelayConnector { get; private set; } = new BattleRelayConnector();

        /// <summary>
        /// True once the battlefield is loaded and the battle UI is set up, so the loading screen
        /// may go.
        /// </summary>
        public bool ReadyToDisplayBattle { get; private set; }

        /// <summary>
        /// The state RelayReconnected restores. KingdomsLoaded may raise it to ReadyForBattle while
        /// the link is down.
        /// </summary>
        private CoordinatorState stateBeforeDisconnect;
        private BattleHeader battleHeader;
        private uint gameSeed;
        private int localPlayerIndex;
        private RelayCommandForwarder playerCommandForwarder;
        private NetworkMessage.CompletionInfo relayCompletionInfo;
        /// <summary>
        /// With rewardRequested and the state, this makes the reward request wait for both the
        /// local end and the relay's result, whichever comes last.
        /// </summary>
        private bool relayResultReceived;
        private bool rewardRequested;
        /// <summary>
        /// Lets TakeToken ask for a fresh token only once.
        /// </summary>
        private bool tokenRequestedAgain;
        /// <summary>
        /// Set by LeaveBattle. After that, LeaveBattle, CancelMatchmaking and RelayConnectionLost
        /// do nothing, and Update's cancel timeout stops firing.
        /// </summary>
        private bool leaving;
        private bool gatesShown;
        /// <summary>
        /// Highest turn caught up to so far. Requests at or below it are ignored.
        /// </summary>
        private int catchUpTurn;
        /// <summary>
        /// Sent with each widen request and reset to 0 when the ruleset arrives, so the first
        /// request sends 1.
        /// </summary>
        private int matchmakingIncreaseCount;
        /// <summary>
        /// Allows at most one widen request in flight.
        /// </summary>
        private bool matchmakingIncreaseOutstanding;
        private float nextMatchmakingIncreaseTime;
        private float disconnectTime;
        private float cancelTime;
        private float battleEndTime;

        /// <summary>
        /// Called by JoinBattleWebRequest and JoinChallengeBattleWebRequest, or directly with a token
        /// the client already holds. A null payload means the request failed.
        /// </summary>
        public static void RelayTokenReceived(BattleTokenPayload payload)
        {
            tokenPayload = payload;
            tokenWaiting = true;

            // If the coordinator is already waiting, the token is taken now. Otherwise
            // tokenWaiting lets Start take it once the scene runs.
            BattleRelayGameCoordinator coordinator = instance as BattleRelayGameCoordinator;
            if (coordinator != null && coordinator.state == CoordinatorState.GettingTokenFromWeb)
            {
                coordinator.TakeToken();
            }
        }

        public static bool BattleJoinIsCancelable()
        {
            // False while no token is held, including during the re-request in TakeToken.
            return tokenPayload != null && tokenPayload.isCancelable;
        }

        private void Start()
        {
            state = CoordinatorState.GettingTokenFromWeb;
            if (tokenWaiting)
            {
                TakeToken();
            }
        }

        private void TakeToken()
        {
            // Cleared before use, so a later RelayTokenReceived can flag a new token.
            tokenWaiting = false;
            BattleTokenPayload payload = tokenPayload;

            if (payload == null || string.IsNullOrEmpty(payload.battleToken))
            {
                log.LogError("No battle token from the server.");
                LeaveBattle();
                return;
            }

            // The token the login hands back for an unfinished battle comes without the relay's
            // address; asking to join again returns the battle the player is already in.
            if (string.IsNullOrEmpty(payload.relayAddress) || payload.relayPort <= 0)
            {
                // Only one re-request is made. A second token without an address leaves the
                // battle.
                if (tokenRequestedAgain)
                {
                    log.LogError("The server named no battle relay for token " + payload.battleToken);
                    LeaveBattle();
                    return;
                }
                tokenRequestedAgain = true;
                // While the request is out, no token is held and cancelling is refused. The answer
                // comes back through RelayTokenReceived, and since the state is still
                // GettingTokenFromWeb, it is taken at once.
                tokenPayload = null;
                if (GameMaster.instance.latestBattleRequestIsChallenge)
                {
                    new JoinChallengeBattleWebRequest().Send(RelayTokenReceived, GameMaster.instance.pmc.selectedRuneId);
                }
                else
                {
                    new JoinBattleWebRequest().Send(RelayTokenReceived, GameMaster.instance.pmc.selectedRuneId);
                }
                return;
            }

            state = CoordinatorState.ConnectingToRelay;
            battleRelayConnector.Connect(this, payload.relayAddress, payload.relayPort, payload.battleToken);
        }

        #region Relay events

        public void RelayConnected()
        {
            state = CoordinatorState.GettingBattleRuleset;
            new CurrentBattleRulesWebRequest().Send(BattleRulesetReceived);
        }

        private void BattleRulesetReceived(BattleRuleset ruleset)
        {
            // A reply that comes after the state has moved on, as after a cancel or leave, is
            // ignored.
            if (state != CoordinatorState.GettingBattleRuleset)
            {
                return;
            }

            // A null ruleset leaves the rules GameMaster already holds, and the battle goes on
            // with them.
            if (ruleset != null)
            {
                GameMaster.instance.GotBattleRules(ruleset);
            }

            state = CoordinatorState.WaitingForOpponent;
            matchmakingIncreaseCount = 0;
            // The first widen request waits a full interval. Example: an interval of 10 sends it
            // at now + 10 s.
            nextMatchmakingIncreaseTime = Time.realtimeSinceStartup + tokenPayload.increaseRangeRequestInterval;
            battleRelayConnector.Identify();
        }

        public void RelayConnectionLost()
        {
            // In HandlingBattleResults, RequestMatchReward closes the connection itself, so a loss
            // then starts no reconnect timer.
            if (leaving || state == CoordinatorState.HandlingBattleResults)
            {
                return;
            }

            stateBeforeDisconnect = state;
            disconnectTime = Time.realtimeSinceStartup;
            // A drop while the battle is being built gets its own state, so KingdomsLoaded can
            // still record readiness.
            if (state == CoordinatorState.PreparingForBattle || state == CoordinatorState.ReadyForBattle)
            {
                state = CoordinatorState.DisconnectedDuringPrepare;
            }
            else
            {
                state = CoordinatorState.ReconnectingToRelay;
            }
        }

        public void RelayReconnected()
        {
            // Returns to the state from before the drop, e.g. WaitingForOpponent or Battling. A
            // reconnect in any other state changes nothing.
            if (state == CoordinatorState.ReconnectingToRelay || state == CoordinatorState.DisconnectedDuringPrepare)
            {
                state = stateBeforeDisconnect;
            }
        }

        public void StartGameReceived(NetworkMessage message)
        {
            state = CoordinatorState.PreparingForBattle;

            gameSeed = message.gameSeed;
            localPlayerIndex = message.playerIndex;
            // The battle header arrives as JSON in playerAddress, or as a default when that is
            // empty. The two players always come from the identification fields.
            battleHeader = string.IsNullOrEmpty(message.playerAddress) ? new BattleHeader() : JsonConvert.DeserializeObject<BattleHeader>(message.playerAddress);
            battleHeader.players = new PlayerProfile[]
            {
                JsonConvert.DeserializeObject<PlayerProfile>(message.player0Identification),
                JsonConvert.DeserializeObject<PlayerProfile>(message.player1Identification)
            };

            if (LoadingUI.instance != null)
            {
                LoadingUI.instance.DisplayOpponent(battleHeader.players, localPlayerIndex);
            }
            InitializeGame();
        }

        public void StartGatesReceived()
        {
            GameplayUI gameplayUI = gameUI as GameplayUI;
            // gatesShown keeps a repeated message from starting the gates twice and tells
            // StartBattleReceived whether there are gates to remove.
            if (gameplayUI != null && !gatesShown)
            {
                gatesShown = true;
                gameplayUI.StartGameGates();
                gameplayUI.UpdateManaUI();
            }
        }

        /// <summary>
        /// A player joining a battle already under way gets no gates and starts at once; the
        /// relay then tells it how far to catch up.
        /// </summary>
        public void StartBattleReceived()
        {
            GameplayUI gameplayUI = gameUI as GameplayUI;
            if (gameplayUI != null && gatesShown)
            {
                gameplayUI.RemoveGameGates();
            }

            state = CoordinatorState.Battling;
            base.StartBattle();
        }

        /// <summary>
        /// Runs the simulation without waiting for real time until it reaches the given turn.
        /// </summary>
        public void CatchUpToTurn(int lockStepTurnID)
        {
            // Repeated Update checks against the same received count cause only one catch-up.
            if (gameSimulationContext == null || lockStepTurnID <= catchUpTurn)
            {
                return;
            }
            catchUpTurn = lockStepTurnID;
            gameSimulationContext.simulationManager.CatchUpToLockstepTurn(lockStepTurnID);
        }

        /// <summary>
        /// The relay's word on how the battle ended. It normally follows this client's own end; if
        /// it comes first (the opponent left, or the players' hashes differ) the local battle is
        /// ended with the relay's result.
        /// </summary>
        public void EndBattleReceived(NetworkMessage.CompletionInfo completionInfo)
        {
            // Recorded first so OnBattleCompleted, if it runs later, knows the relay's result is
            // in.
            relayResultReceived = true;
            relayCompletionInfo = completionInfo;

            // No simulation, or one neither running nor complete, means the battle never began.
            if (gameSimulationContext == null || (!gameSimulationContext.gameRunning && !gameSimulationContext.gameComplete))
            {
                log.LogWarning("The relay ended the match before the battle began.");
                LeaveBattle();
                return;
            }

            if (gameSimulationContext.gameRunning)
            {
                // A null completion info ends the battle as BadState, and the winner is then left
                // as the simulation set it.
                gameSimulationContext.EndGameSimulation(completionInfo != null ? completionInfo.completedReason : BattleCompletedReason.BadState);
            }
            if (completionInfo != null)
            {
                gameSimulationContext.winner = completionInfo.winner;
            }

            // If the local end has already happened, the reward is asked for now. Otherwise
            // OnBattleCompleted asks for it on seeing relayResultReceived.
            if (state == CoordinatorState.HandlingBattleResults)
            {
                RequestMatchReward();
            }
        }

        public void OpponentConnectionChanged(bool disconnected)
        {
            PlayerConnectNotificationUI notificationUI = PlayerConnectNotificationUI.instance;
            if (notificationUI == null)
            {
                return;
            }

            if (disconnected)
            {
                notificationUI.OnOpponentDisconnect();
            }
            else
            {
                notificationUI.OnOpponentReconnect();
            }
        }

        public void InvalidMatchReceived()
        {
            log.LogWarning("The relay refused the battle token.");
            LeaveBattle();
        }

        #endregion

        #region Matchmaking

        /// <summary>
        /// Gives up the search for an opponent. Returns whether a relay connection was dropped.
        /// The server's answer to the cancel request leaves the battle.
        /// </summary>
        public bool CancelMatchmaking()
        {
            // Nothing is cancelled once leaving, or when the token marks the join as not
            // cancellable.
            if (leaving || !BattleJoinIsCancelable())
            {
                return false;
            }

            // Cancelling is allowed up to WaitingForOpponent, and during a reconnect unless the
            // drop came mid-battle. From PreparingForBattle on it returns false.
            switch (state)
            {
                case CoordinatorState.StartingUp:
                case CoordinatorState.GettingTokenFromWeb:
                case CoordinatorState.ConnectingToRelay:
                case CoordinatorState.GettingBattleRuleset:
                case CoordinatorState.WaitingForOpponent:
                    break;
                case CoordinatorState.ReconnectingToRelay:
                    if (stateBeforeDisconnect == CoordinatorState.Battling)
                    {
                        return false;
                    }
                    break;
                default:
                    return false;
            }

            // Read before Close, so the result reflects the connection as it was.
            bool wasConnected = battleRelayConnector.isConnected;
            // The state is LeavingBattle with leaving still false. If the cancel reply does not
            // leave the battle, Update does so after cancelReplyWaitSeconds.
            state = CoordinatorState.LeavingBattle;
            cancelTime = Time.realtimeSinceStartup;
            battleRelayConnector.Close();
            // tokenPayload is non-null here, as BattleJoinIsCancelable returned true.
            new CancelMatchmakingWebRequest().Send(tokenPayload.battleToken);
            return wasConnected;
        }

        public void HandleIncreaseMatchMakingResponse(bool success, BattleTokenPayload payload)
        {
            // Cleared first, so UpdateMatchmaking may send again even when this reply is ignored.
            matchmakingIncreaseOutstanding = false;
            if (state != CoordinatorState.WaitingForOpponent || tokenPayload == null)
            {
                return;
            }

            // A failed reply keeps the old interval and still schedules the next request. A reply
            // interval of 0 or less leaves the current one.
            if (success && payload != null)
            {
                tokenPayload.isCancelable = payload.isCancelable;
                if (payload.increaseRangeRequestInterval > 0)
                {
                    tokenPayload.increaseRangeRequestInterval = payload.increaseRangeRequestInterval;
                }
            }
            nextMatchmakingIncreaseTime = Time.realtimeSinceStartup + tokenPayload.increaseRangeRequestInterval;
        }

        /// <summary>
        /// While no opponent is found, the server is asked every increaseRangeRequestInterval
        /// seconds to widen the search; 0 means never.
        /// </summary>
        private void UpdateMatchmaking()
        {
            // An interval of 0 or less, or a request in flight, sends nothing this frame.
            if (tokenPayload == null || tokenPayload.increaseRangeRequestInterval <= 0 || matchmakingIncreaseOutstanding)
            {
                return;
            }

            if (Time.realtimeSinceStartup >= nextMatchmakingIncreaseTime)
            {
                matchmakingIncreaseOutstanding = true;
                matchmakingIncreaseCount++;
                new IncreaseMatchmakingWebRequest().Send(this, tokenPayload.battleToken, matchmakingIncreaseCount);
            }
        }

        #endregion

        #region Battle

        private void InitializeGame()
        {
            // The local player's side always takes the second team material.
            if (localPlayerIndex == 0)
            {
                // Index 0 gets {1, 0} and index 1 gets {0, 1}, so the entry at localPlayerIndex is
                // always 1.
                teamMaterialIndex = new int[] { 1, 0 };
            }
            else
            {
                teamMaterialIndex = new int[] { 0, 1 };
            }

            gameSimulationContext = new GameSimulationContext();
            gameSimulationContext.log = logObject.GetComponent<ILog>();
            gameSimulationContext.unitVisualizerFactory = unitVisualizerFactory.GetComponent<IUnitVisualizerFactory>();
            gameSimulationContext.projectileVisualizerFactory = projectileVisualizerFactory.GetComponent<IProjectileVisualizerFactory>();
            gameSimulationContext.spellVisualizerFactory = spellVisualizerFactory.GetComponent<ISpellVisualizerFactory>();
            gameSimulationContext.ruleset = GameMaster.instance.BattleRuleset;
            gameSimulationContext.boostedCard = battleHeader.boostedCard;
            gameSimulationContext.playerProfiles = battleHeader.players;
            // Set up as the replay of this battle will be, so the replay reproduces the same
            // frames and hashes.
            gameSimulationContext.InitializeSimulationContext(battleRelayConnector, 2, localPlayerIndex, gameSeed, OnBattleCompleted, OnShowPlayerEmote);
            // ContributeToHash reads battleHeader, which StartGameReceived filled before calling
            // InitializeGame.
            gameSimulationContext.lockstepSimulation.ApplyHashContribution(this);
            gameSimulationContext.commandQueue = new MergedCommandQueue();
            battleRelayConnector.gameSimulationContext = gameSimulationContext;

            playerCommandForwarder = new RelayCommandForwarder();
            playerCommandForwarder.Initialize(gameSimulationContext, localPlayerIndex);

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            // Each camera control learns the local index. Only active ones have the gameplay UI
            // and reward screen wired to them, and several active ones would initialize the same
            // GameplayUI once each.
            for (int i = 0; i < sceneCameraControls.Length; i++)
            {
                sceneCameraControls[i].AssignPlayerIndex(localPlayerIndex);
                if (sceneCameraControls[i].gameObject.activeSelf)
                {
                    GameplayUI theGameUI = pmc.gameplayUI;
                    theGameUI.InitializeGameUI(playerCommandForwarder, sceneCameraControls[i].theCamera, gameSimulationContext);
                    sceneCameraControls[i].RegisterGameplayUI(theGameUI);
                    pmc.mainMenu.victoryRewardUI.Initialize(pmc.player);
                    pmc.mainMenu.victoryRewardUI.inFriendlyBattle = GameMaster.instance.inFriendlyBattle;
                    theGameUI.victoryRewardUI = pmc.mainMenu.victoryRewardUI;
                }
            }

            LoadKingdoms();
        }

        public override void KingdomsLoaded()
        {
            base.KingdomsLoaded();
            ReadyToDisplayBattle = true;

            // If the link dropped while loading, readiness goes into the state to restore, so
            // RelayReconnected returns to ReadyForBattle rather than PreparingForBattle.
            if (state == CoordinatorState.DisconnectedDuringPrepare)
            {
                stateBeforeDisconnect = CoordinatorState.ReadyForBattle;
            }
            else if (state == CoordinatorState.PreparingForBattle)
            {
                state = CoordinatorState.ReadyForBattle;
            }
            battleRelayConnector.SendGamePreparedMessage();
        }

        protected override void Update()
        {
            // The connector is pumped every frame, in every state.
            battleRelayConnector.Update();

            float now = Time.realtimeSinceStartup;
            switch (state)
            {
                case CoordinatorState.WaitingForOpponent:
                    UpdateMatchmaking();
                    break;
                case CoordinatorState.ReconnectingToRelay:
                case CoordinatorState.DisconnectedDuringPrepare:
                    // Example: a drop at 100.0 s leaves the battle on the first frame past 130.0
                    // s.
                    if (now - disconnectTime > reconnectGiveUpSeconds)
                    {
                        log.LogError("Could not reach the battle relay again.");
                        LeaveBattle();
                    }
                    break;
                case CoordinatorState.LeavingBattle:
                    // The cancel request's answer normally leaves the battle; this covers a refusal
                    // or no answer.
                    if (!leaving && now - cancelTime > cancelReplyWaitSeconds)
                    {
                        LeaveBattle();
                    }
                    break;
                case CoordinatorState.HandlingBattleResults:
                    if (!rewardRequested && now - battleEndTime > relayResultWaitSeconds)
                    {
                        RequestMatchReward();
                    }
                    break;
                case CoordinatorState.Battling:
                    // Example: a received count of 20 with the simulation at turn 16 is 4 behind,
                    // over 3, so it catches up to 20. At 17 (3 behind) nothing happens.
                    if (gameSimulationContext != null && battleRelayConnector.receivedTurnCount - gameSimulationContext.simulationManager.LockStepTurnID > turnsBehindBeforeCatchUp)
                    {
                        CatchUpToTurn(battleRelayConnector.receivedTurnCount);
                    }
                    break;
            }

            base.Update();
        }

        public override void OnBattleCompleted()
        {
            base.OnBattleCompleted();

            // From here the reward is requested by EndBattleReceived, or by Update once
            // relayResultWaitSeconds have passed.
            state = CoordinatorState.HandlingBattleResults;
            battleEndTime = Time.realtimeSinceStartup;
            battleRelayConnector.SendBattleEnded(gameSimulationContext.GetCompletionInfo(), gameSimulationContext.simulationManager.LockStepTurnID);

            // The relay records the result before it answers, so the reward is asked for only then.
            if (relayResultReceived)
            {
                RequestMatchReward();
            }
        }

        private void RequestMatchReward()
        {
            // Runs once, whichever of EndBattleReceived, OnBattleCompleted or the Update timeout
            // calls first.
            if (rewardRequested)
            {
                return;
            }
            rewardRequested = true;
            // The relay is closed before the reward request, and RelayConnectionLost ignores drops
            // in HandlingBattleResults.
            battleRelayConnector.Close();
            new MatchRewardWebRequest().Send(battleHeader.matchBracket, battleHeader.matchGUID, battleHeader.players);
        }

        public void BattleResultsFromServer(PlayerBattleRewardPayload rewardPayload)
        {
            if (gameSimulationContext == null)
            {
                return;
            }

            if (ClientWonBattle() && SocialManager.instance != null)
            {
                SocialManager.instance.GamesWonThisSession++;
            }
            // Battle length comes from frames. Example: 5400 frames at 30 per second gives 180 s.
            float secondsToComplete = (float)gameSimulationContext.lockstepSimulation.SimulationFrame / (float)gameSimulationContext.lockstepSimulation.SimulationFramesPerSecond;
            GameMaster.instance.pmc.gameplayUI.EndGame(gameSimulationContext, ClientWonBattle(), secondsToComplete, rewardPayload);
        }

        public bool ClientWonBattle()
        {
            if (gameSimulationContext == null)
            {
                return false;
            }

            WinningPlayer winner = gameSimulationContext.winner;
            // Any other winner value gives false.
            return (localPlayerIndex == 0 && winner == WinningPlayer.Player0) || (localPlayerIndex == 1 && winner == WinningPlayer.Player1);
        }

        public override void OnShowPlayerEmote(int playerIndex, int emoteIndex)
        {
            base.OnShowPlayerEmote(playerIndex, emoteIndex);

            GameplayUI gameplayUI = gameUI as GameplayUI;
            if (gameplayUI != null)
            {
                gameplayUI.ShowEmote(playerIndex == localPlayerIndex, emoteIndex);
            }
        }

        public override void LeaveBattle()
        {
            // Repeated calls, e.g. from a timeout and a relay message, leave only once.
            if (leaving)
            {
                return;
            }
            leaving = true;

            state = CoordinatorState.LeavingBattle;
            ReadyToDisplayBattle = false;
            battleRelayConnector.Close();
            // Clearing the statics keeps a later coordinator from taking this battle's token.
            tokenPayload = null;
            tokenWaiting = false;

            base.LeaveBattle();
        }

        #endregion

        /// <summary>
        /// The match's bracket and id go into the hash, as the replay of this battle puts them.
        /// </summary>
        public ulong ContributeToHash(ulong hashValue)
        {
            // The bracket's UTF-8 bytes are folded in one at a time, then the id's, in that order.
            // A null value adds no bytes.
            foreach (byte byteValue in Encoding.UTF8.GetBytes(battleHeader.matchBracket ?? string.Empty))
            {
                hashValue = FNVIncrementalHash.CalculateIncrementalHash(byteValue, hashValue);
            }

            foreach (byte byteValue in Encoding.UTF8.GetBytes(battleHeader.matchGUID ?? string.Empty))
            {
                hashValue = FNVIncrementalHash.CalculateIncrementalHash(byteValue, hashValue);
            }

            return hashValue;
        }
    }
}
