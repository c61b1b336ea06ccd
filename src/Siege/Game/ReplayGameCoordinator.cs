/*
 * Plays back a recorded battle by feeding the lockstep simulation the commands stored in a
 * BattleLog instead of network input. SetupReplay must store the log and the viewpoint before the
 * scene starts. Start then makes sure the ruleset version matches the log, loading it if needed,
 * and InitializeGame builds the simulation from the log's seed and profiles. Each Update supplies
 * the recorded actions, connection events and emotes for the current turn and ends the replay past
 * the log's last frame. ChangeViewpointPlayer swaps the viewed side mid-replay.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Simulation;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Prime31;
using I2.Loc;
using System.Runtime.CompilerServices;
using DG.Tweening;
using Dalvodor.Siege.Game;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class ReplayGameCoordinator:GameCoordinator, INetworkMessenger, IHashContributor
    {
        /// <summary>
        /// These are static so SetupReplay can set them before this coordinator exists. Start
        /// copies the viewpoint into currentViewpointPlayerIndex.
        /// </summary>
        private static BattleLog battleLog;
        private static int viewpointPlayerIndex;
        /// <summary>
        /// These are read cursors into the log: the next turn to supply, and the next unread entry
        /// in the frame action, connection event and emote lists. Each list is walked forward only,
        /// so the log must be ordered by lockstep frame number.
        /// </summary>
        private int currentCommandLockstepTurnId = 0;
        private int lockstepFrameActionIndex = 0;
        private int playerEventFrameActionIndex = 0;
        private int playerEmoteIndex = 0;

        public SiegeCameraControl[] sceneCameraControls;

        public int localPlayerIndex { get { return viewpointPlayerIndex; } }

        public static PlayerProfile[] playerProfiles { get { return battleLog == null? null : battleLog.header.players; } }

        private NullCommandForwarder playerCommandForwarder;

        private BattleRuleset replayRuleset;

        /// <summary>
        /// ChangeViewpointPlayer flips this value, while localPlayerIndex keeps returning the
        /// static starting viewpoint.
        /// </summary>
        private int currentViewpointPlayerIndex;

        /// <summary>
        /// A reconnect is announced only for a player flagged here as having disconnected earlier.
        /// The IsDisconnected flags hold each player's state as of the latest replayed event.
        /// </summary>
        private bool p0DisconnectedAtLeastOnce;
        private bool p1DisconnectedAtLeastOnce;
        private bool player0IsDisconnected;
        private bool player1IsDisconnected;

        public string MatchGUID
        {
            get { return battleLog.header.matchGUID; }
        }

        public static void SetupReplay(BattleLog battleLog, int playerViewpoint)
        {
            ReplayGameCoordinator.battleLog = battleLog;
            ReplayGameCoordinator.viewpointPlayerIndex = playerViewpoint;
        }

        //called only on first entry to scene
        IEnumerator Start()
        {
            // Resumes one frame later. It uses the current battle ruleset if its version equals
            // the log's ruleset id, and otherwise requests the recorded version.
            yield return null;
            currentViewpointPlayerIndex = viewpointPlayerIndex;
            replayRuleset = GameMaster.instance.BattleRuleset;

            if(battleLog.rulesetId != replayRuleset.RulesetVersion)
            {
                new LoadBattleRulesetWebRequest().Send(battleLog.rulesetId, StartAfterRulesLoaded);
            }
            else
            {
                StartBattle();
            }
        }

        /// <summary>
        /// This is the callback of the ruleset request. If the returned version still differs, a
        /// floating message is shown when the main menu exists and the battle is left.
        /// </summary>
        void StartAfterRulesLoaded(BattleRuleset ruleset)
        {
            ruleset.FillOutRuleStats();
            replayRuleset = ruleset;

            if(battleLog.rulesetId != replayRuleset.RulesetVersion)
            {
                if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
                {
                    GameMaster.instance.pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("ReplayUnavailable"), Color.white);
                }
                LeaveBattle();
            }
            else
            {
                StartBattle();
            }
        }
        
        public void InitializeGame()
        {
            p0DisconnectedAtLeastOnce = false;
            p1DisconnectedAtLeastOnce = false;
            player0IsDisconnected = false;
            player1IsDisconnected = false;

            // The team material order follows the viewed side: viewpoint 0 gets {1, 0} and
            // viewpoint 1 gets {0, 1}.
            if(localPlayerIndex == 0)
            {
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
            gameSimulationContext.ruleset = replayRuleset;
            gameSimulationContext.boostedCard = battleLog.header.boostedCard;
            gameSimulationContext.playerProfiles = battleLog.header.players;
            // Sets up two players with the log's seed, so that replaying the recorded commands can
            // reproduce the recorded game.
            gameSimulationContext.InitializeSimulationContext(this, 2, 0, battleLog.gameSeed, OnBattleCompleted, OnShowPlayerEmote);
            // Registers ContributeToHash, which mixes the match bracket and GUID into the
            // simulation hash.
            gameSimulationContext.lockstepSimulation.ApplyHashContribution(this);
            // Recorded actions do not pass through this queue. Update hands them straight to the
            // simulation manager.
            gameSimulationContext.commandQueue = new MergedCommandQueue();

            // The UI receives this forwarder, which is bound to the viewing player's index.
            playerCommandForwarder = new NullCommandForwarder(gameSimulationContext, localPlayerIndex);

            // Every camera control gets the viewpoint index, but only active ones bind the shared
            // gameplay UI and the victory reward UI.
            for (int i = 0; i < sceneCameraControls.Length; i++)
            {
                sceneCameraControls[i].AssignPlayerIndex(localPlayerIndex);
                if (sceneCameraControls[i].gameObject.activeSelf)
                {
                    PlayerModelCoordinator pmc = GameMaster.instance.pmc;
                    GameplayUI theGameUI = pmc.gameplayUI;
                    theGameUI.InitializeGameUI(playerCommandForwarder, sceneCameraControls[i].theCamera, gameSimulationContext);
                    sceneCameraControls[i].RegisterGameplayUI(theGameUI);
                    pmc.mainMenu.victoryRewardUI.Initialize(pmc.player);
                    theGameUI.victoryRewardUI = pmc.mainMenu.victoryRewardUI;
                }
            }

            LoadKingdoms();

            GameMaster.instance.hideHealthBars = false;
        }
        protected override void Update()
        {
            bool gameComplete = gameSimulationContext != null ? gameSimulationContext.gameComplete : false;
            base.Update();

            if(gameSimulationContext != null)
            {
                if(gameSimulationContext.gameRunning)
                {
                    // Input is supplied only when the counter equals the simulation's current
                    // LockStepTurnID, and the counter then advances, so each turn receives exactly
                    // one command.
                    if(currentCommandLockstepTurnId == gameSimulationContext.simulationManager.LockStepTurnID)
                    {
                        // A turn with a recorded entry gets its actions, and any other turn gets
                        // an empty ComboCommand. For example, entries for turns 3 and 7 mean turns
                        // 0–2 and 4–6 receive empty commands. Every command is passed as player 0.
                        if(lockstepFrameActionIndex < battleLog.lockstepFrameActions.Count && battleLog.lockstepFrameActions[lockstepFrameActionIndex].lockstepFrameNumber == currentCommandLockstepTurnId)
                        {
                            ComboCommand command = new ComboCommand { gameActions = battleLog.lockstepFrameActions[lockstepFrameActionIndex].frameActions };
                            gameSimulationContext.simulationManager.OtherPlayerSentCommand(command, 0, currentCommandLockstepTurnId);
                            lockstepFrameActionIndex++;
                        }
                        else
                        {
                            ComboCommand command = new ComboCommand();
                            gameSimulationContext.simulationManager.OtherPlayerSentCommand(command, 0, currentCommandLockstepTurnId);
                        }

                        if (battleLog.playerConnectionEvents != null)
                        {
                            // Several events can share a turn, hence the loop. A disconnect or
                            // reconnect is announced only when it concerns the opponent of the
                            // current viewpoint.
                            while (playerEventFrameActionIndex < battleLog.playerConnectionEvents.Count && battleLog.playerConnectionEvents[playerEventFrameActionIndex].lockstepFrameNumber == currentCommandLockstepTurnId)
                            {
                                Debug.Log(string.Format("Player event: player index {0}, disconnected {1}", battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex, battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect));
                                PlayerConnectNotificationUI notificationUI = PlayerConnectNotificationUI.instance;
                            //handle connect/display
                                if (battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex == 0 && battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect)
                                {
                                    p0DisconnectedAtLeastOnce = true;
                                    player0IsDisconnected = true;
                                    if (notificationUI != null && currentViewpointPlayerIndex == 1)
                                        notificationUI.OnOpponentDisconnect();
                                }
                                else if (battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex == 1 && battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect)
                                {
                                    p1DisconnectedAtLeastOnce = true;
                                    player1IsDisconnected = true;
                                    if (notificationUI != null && currentViewpointPlayerIndex == 0)
                                        notificationUI.OnOpponentDisconnect();
                                }
                                else if (battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex == 0 && !battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect)
                                {
                                    player0IsDisconnected = false;
                                    if (notificationUI != null && currentViewpointPlayerIndex == 1 && p0DisconnectedAtLeastOnce)
                                        notificationUI.OnOpponentReconnect();
                                }
                                else if (battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex == 1 && !battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect)
                                {
                                    player1IsDisconnected = false;
                                    if (notificationUI != null && currentViewpointPlayerIndex == 0 && p1DisconnectedAtLeastOnce)
                                        notificationUI.OnOpponentReconnect();
                                }

                                playerEventFrameActionIndex++;
                            }
                        }

                        if(battleLog.playerEmoteEvents != null)
                        {
                            // Emotes recorded for this turn are shown through the simulation
                            // context in their recorded order.
                            while(playerEmoteIndex < battleLog.playerEmoteEvents.Count && battleLog.playerEmoteEvents[playerEmoteIndex].lockstepFrameNumber == currentCommandLockstepTurnId)
                            {
                                gameSimulationContext.ShowPlayerEmote(battleLog.playerEmoteEvents[playerEmoteIndex].playerIndex, battleLog.playerEmoteEvents[playerEmoteIndex].emoteIndex);
                                playerEmoteIndex++;
                            }
                        }

                        currentCommandLockstepTurnId++;
                    }

                    // Once the simulation frame passes the log's last frame, the game ends with
                    // the log's recorded completion reason.
                    if(gameSimulationContext.lockstepSimulation.SimulationFrame > battleLog.lastSimulationFrame)
                    {
                        gameSimulationContext.EndGameSimulation(battleLog.header.completionReason);
                    }
                }
            }

        }

        /// <summary>
        /// Only builds the game here. base.StartBattle runs later from RunGates, which
        /// KingdomsLoaded starts.
        /// </summary>
        public override void StartBattle()
        {
            InitializeGame();
        }

        /// <summary>
        /// Hides health bars again and disables the replay controls before the base leave logic
        /// runs.
        /// </summary>
        public override void LeaveBattle()
        {
            GameMaster.instance.hideHealthBars = true;
            ReplayControlUI.instance.DisableReplayControls();
            base.LeaveBattle();
        }

        public override void OnBattleCompleted()
        {
            base.OnBattleCompleted();

            // Only the destruction points of the current viewpoint are filled in.
            PlayerBattleRewardPayload rewardPayload = new PlayerBattleRewardPayload
            {
                DestructionPoints = gameSimulationContext.playerDestructionPoints[currentViewpointPlayerIndex]
            };

            DisplayBattleCompleted(gameSimulationContext, rewardPayload);
        }

        public void DisplayBattleCompleted(GameSimulationContext context, PlayerBattleRewardPayload rewardPayload)
        {
            // A draw counts as not won; otherwise the viewed player wins when the winner matches
            // its index. The third value is the battle length in seconds, so 5400 frames at 30 per
            // second gives 180.
            bool localPlayerWon = (currentViewpointPlayerIndex == 0 && context.winner == WinningPlayer.Player0) || (currentViewpointPlayerIndex == 1 && context.winner == WinningPlayer.Player1);
            sceneCameraControls[viewpointPlayerIndex].gameplayUI.EndGame(context, context.winner == WinningPlayer.Draw ? false : localPlayerWon, (float)context.lockstepSimulation.SimulationFrame / (float)context.lockstepSimulation.SimulationFramesPerSecond, rewardPayload);
        }

        public override void KingdomsLoaded()
        {
            base.KingdomsLoaded();
            StartCoroutine(RunGates());
            ReplayControlUI.instance.ActivateReplayControls();
        }

        /// <summary>
        /// Shows the gates and mana UI, waits 4.8 seconds of real time, unaffected by time scale,
        /// then removes the gates and starts the battle through the base class.
        /// </summary>
        IEnumerator RunGates()
        {
            GameplayUI gameplayUI = gameUI as GameplayUI;
            if (gameplayUI != null)
            {
                gameplayUI.StartGameGates();
                gameplayUI.UpdateManaUI();
            }

            yield return new WaitForSecondsRealtime(4.8f);

            gameplayUI.RemoveGameGates();
            base.StartBattle();
        }

        /// <summary>
        /// Swaps the viewpoint between 0 and 1. The gameplay UI first moves to the camera control
        /// of the side about to be viewed. Then every camera control and the active UI are rebound
        /// to the new index, and the connection notice is redrawn for the new opponent.
        /// </summary>
        public void ChangeViewpointPlayer()
        {
            SiegeCameraControl currentCameraControl = sceneCameraControls[1 - currentViewpointPlayerIndex];
            currentCameraControl.RegisterGameplayUI(sceneCameraControls[currentViewpointPlayerIndex].gameplayUI);

            currentViewpointPlayerIndex = 1 - currentViewpointPlayerIndex;
            playerCommandForwarder.ChangePlayerIndex(currentViewpointPlayerIndex);

            for (int i = 0; i < sceneCameraControls.Length; i++)
            {
                sceneCameraControls[i].AssignPlayerIndex(currentViewpointPlayerIndex);
                if (sceneCameraControls[i].gameObject.activeSelf)
                {
                    PlayerModelCoordinator pmc = GameMaster.instance.pmc;
                    GameplayUI theGameUI = pmc.gameplayUI;
                    theGameUI.OnContextRemoved();
                    theGameUI.InitializeGameUI(playerCommandForwarder, sceneCameraControls[i].theCamera, gameSimulationContext);
                    sceneCameraControls[i].RegisterGameplayUI(theGameUI);
                    pmc.mainMenu.victoryRewardUI.Initialize(pmc.player);
                    theGameUI.victoryRewardUI = pmc.mainMenu.victoryRewardUI;
                }
            }

            PlayerConnectNotificationUI notificationUI = PlayerConnectNotificationUI.instance;
            if (notificationUI != null)
            {
                notificationUI.ClearText();
                if (ViewpointOpponentIsDisconnected())
                    notificationUI.OnOpponentDisconnect();
            }
        }
        
        /// <summary>
        /// True only when the viewed player's opponent is disconnected as of the latest event. For
        /// example, when viewing player 0, this is true once player 1 has disconnected and not yet
        /// reconnected.
        /// </summary>
        private bool ViewpointOpponentIsDisconnected()
        {
            bool p1Disconnected = (p1DisconnectedAtLeastOnce && player1IsDisconnected);
            bool p0Disconnected = (p0DisconnectedAtLeastOnce && player0IsDisconnected);
            return (currentViewpointPlayerIndex == 0 && p1Disconnected) || (currentViewpointPlayerIndex == 1 && p0Disconnected);
        }

        public override void OnShowPlayerEmote(int playerIndex, int emoteIndex)
        {
            base.OnShowPlayerEmote(playerIndex, emoteIndex);
            // The first argument tells the UI whether the emote came from the viewed player.
            sceneCameraControls[currentViewpointPlayerIndex].gameplayUI.ShowEmote(playerIndex == currentViewpointPlayerIndex, emoteIndex);
        }

        /// <summary>
        /// Folds each UTF-8 byte of the match bracket, then of the match GUID, into the running FNV
        /// hash. Changing the order or the encoding changes the resulting hash.
        /// </summary>
        public ulong ContributeToHash(ulong hashValue)
        {
            byte[] chars;

            //hash the match bracket
            chars = Encoding.UTF8.GetBytes(battleLog.header.matchBracket);
            foreach (byte byteValue in chars)
            {
                hashValue = FNVIncrementalHash.CalculateIncrementalHash(byteValue, hashValue);
            }

            //hash the match guid
            chars = Encoding.UTF8.GetBytes(battleLog.header.matchGUID);
            foreach (byte byteValue in chars)
            {
                hashValue = FNVIncrementalHash.CalculateIncrementalHash(byteValue, hashValue);
            }

            return hashValue;
        }
        
        public void SendGamePreparedMessage()
        {
            //nothing, we start sim automatically
        }

        /// <summary>
        /// No confirmation is exchanged, because recorded commands reach the simulation directly in
        /// Update.
        /// </summary>
        public void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command)
        {
        }

        public void NotifyPlayersOfConfirmation(int lockStepTurnID)
        {
        }

        public void SendEmoteMessage(int lockStepTurnID, int emoteIndex)
        {
            //The replay wouldn't need to be sending this off anywhere
        }
    }
}

public class Replay:UnityEngine.MonoBehaviour
{

}
