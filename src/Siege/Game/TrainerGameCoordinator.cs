using System;
using System.Collections;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Runs a battle of the player against a bot on this device: a trainer from the meta rules
    /// played by BotSmartyPants, or a tutorial opponent played by TutorialBot. The bot thinks after
    /// every simulated frame and its actions go through the same command queue as the player's.
    /// </summary>
    public class TrainerGameCoordinator : GameCoordinator, INetworkMessenger
    {
        private const int humanPlayerIndex = 0;
        private const int botPlayerIndex = 1;

        /// <summary>
        /// Set before the scene loads; the loading screen shows them and the battle is built from
        /// them.
        /// </summary>
        public static PlayerProfile[] playerProfiles { get; private set; }

        /// <summary>
        /// -1 for a trainer fight.
        /// </summary>
        private static int tutorialIndex = -1;

        public SiegeCameraControl[] sceneCameraControls;

        private MergedCommandQueue commandQueue;
        private LocalCommandForwarder playerCommandForwarder;
        private LocalCommandForwarder botCommandForwarder;
        private IBot bot;
        private bool simulationStepping;

        public int localPlayerIndex
        {
            get { return humanPlayerIndex; }
        }

        public static void SetupTrainerFight(PlayerProfile playerProfile, int trainerIndex)
        {
            PlayerProfile trainerProfile = GameMaster.instance.MetaRuleset.TrainerProfiles[Math.Max(trainerIndex, 0)];
            playerProfiles = new PlayerProfile[] { playerProfile, new PlayerProfile(trainerProfile) };
            tutorialIndex = -1;
        }

        /// <summary>
        /// The opponent comes from the meta rules' tutorial profiles, or from the trainers when the
        /// rules hold none for this tutorial.
        /// </summary>
        public static void SetupTutorialFight(PlayerProfile playerProfile, int tutorialIndex)
        {
            MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;
            PlayerProfile tutorialProfile = metaRuleset.TutorialProfiles != null && tutorialIndex < metaRuleset.TutorialProfiles.Count
                ? metaRuleset.TutorialProfiles[tutorialIndex]
                : metaRuleset.TrainerProfiles[tutorialIndex];
            playerProfiles = new PlayerProfile[] { playerProfile, new PlayerProfile(tutorialProfile) };
            TrainerGameCoordinator.tutorialIndex = tutorialIndex;
        }

        /// <summary>
        /// Null in a trainer fight.
        /// </summary>
        public TutorialBot GetTutorialBot()
        {
            return bot as TutorialBot;
        }

        IEnumerator Start()
        {
            // Waits one frame so the scene's cameras have woken before the UI is bound to them.
            yield return null;
            InitializeGame();
        }

        public void InitializeGame()
        {
            teamMaterialIndex = new int[] { 1, 0 };

            gameSimulationContext = new GameSimulationContext();
            gameSimulationContext.log = logObject.GetComponent<ILog>();
            gameSimulationContext.unitVisualizerFactory = unitVisualizerFactory.GetComponent<IUnitVisualizerFactory>();
            gameSimulationContext.projectileVisualizerFactory = projectileVisualizerFactory.GetComponent<IProjectileVisualizerFactory>();
            gameSimulationContext.spellVisualizerFactory = spellVisualizerFactory.GetComponent<ISpellVisualizerFactory>();
            gameSimulationContext.ruleset = GameMaster.instance.BattleRuleset;
            gameSimulationContext.playerProfiles = new PlayerProfile[] { playerProfiles[humanPlayerIndex], playerProfiles[botPlayerIndex] };

            // Random.Range excludes int.MaxValue; the cast wraps negative values into the upper
            // half of the uint range.
            uint gameSeed = (uint)UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            gameSimulationContext.InitializeSimulationContext(this, 1, humanPlayerIndex, gameSeed, OnBattleCompleted, OnShowPlayerEmote);

            commandQueue = new MergedCommandQueue();
            gameSimulationContext.commandQueue = commandQueue;
            playerCommandForwarder = new LocalCommandForwarder(gameSimulationContext, humanPlayerIndex, commandQueue);
            botCommandForwarder = new LocalCommandForwarder(gameSimulationContext, botPlayerIndex, commandQueue);

            // The tutorial bot deals both hands when it is made, so it comes before the UI reads
            // them.
            if (tutorialIndex >= 0)
            {
                bot = new TutorialBot(gameSimulationContext, botCommandForwarder, tutorialIndex);
                foreach (KingdomBonusFrameHandler handler in gameSimulationContext.kingdomBonusFrameHandlers)
                {
                    if (handler != null)
                    {
                        handler.CancelKingdomBonusForTutorial();
                    }
                }
            }
            else
            {
                bot = new BotSmartyPants(gameSimulationContext, botCommandForwarder);
            }
            gameSimulationContext.lockstepSimulation = new BotLockstepSimulation(gameSimulationContext.lockstepSimulation, bot);

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            for (int i = 0; i < sceneCameraControls.Length; i++)
            {
                sceneCameraControls[i].AssignPlayerIndex(humanPlayerIndex);
                if (sceneCameraControls[i].gameObject.activeSelf)
                {
                    GameplayUI theGameUI = pmc.gameplayUI;
                    theGameUI.InitializeGameUI(playerCommandForwarder, sceneCameraControls[i].theCamera, gameSimulationContext);
                    sceneCameraControls[i].RegisterGameplayUI(theGameUI);
                    pmc.mainMenu.victoryRewardUI.Initialize(pmc.player);
                    theGameUI.victoryRewardUI = pmc.mainMenu.victoryRewardUI;
                }
            }

            LoadKingdoms();
        }

        /// <summary>
        /// The bot thinks inside the simulation step, so an emote sent while the step runs is the
        /// bot's.
        /// </summary>
        protected override void Update()
        {
            simulationStepping = true;
            try
            {
                base.Update();
            }
            finally
            {
                simulationStepping = false;
            }
        }

        public override void KingdomsLoaded()
        {
            base.KingdomsLoaded();
            StartCoroutine(RunGates());
        }

        /// <summary>
        /// Shows the opening gates for 4.8 seconds of real time, then starts the simulation.
        /// </summary>
        private IEnumerator RunGates()
        {
            GameplayUI gameplayUI = gameUI as GameplayUI;
            if (gameplayUI != null)
            {
                gameplayUI.StartGameGates();
                gameplayUI.UpdateManaUI();
            }

            yield return new WaitForSecondsRealtime(4.8f);

            if (gameplayUI != null)
            {
                gameplayUI.RemoveGameGates();
            }
            base.StartBattle();
        }

        public override void OnBattleCompleted()
        {
            base.OnBattleCompleted();

            // A fight against a bot gives no reward; only the destruction shows.
            PlayerBattleRewardPayload rewardPayload = new PlayerBattleRewardPayload
            {
                DestructionPoints = gameSimulationContext.playerDestructionPoints[humanPlayerIndex]
            };

            float secondsToComplete = (float)gameSimulationContext.lockstepSimulation.SimulationFrame / (float)gameSimulationContext.lockstepSimulation.SimulationFramesPerSecond;
            GameMaster.instance.pmc.gameplayUI.EndGame(gameSimulationContext, gameSimulationContext.winner == WinningPlayer.Player0, secondsToComplete, rewardPayload);

            if (tutorialIndex >= 0 && TutorialUI.instance != null)
            {
                TutorialUI.instance.TriggerTutorialEvent(TutorialUI.activeTutorial, TutorialUI.TutorialAction.MatchComplete);
            }
        }

        public override void OnShowPlayerEmote(int playerIndex, int emoteIndex)
        {
            base.OnShowPlayerEmote(playerIndex, emoteIndex);

            GameplayUI gameplayUI = gameUI as GameplayUI;
            if (gameplayUI != null)
            {
                gameplayUI.ShowEmote(playerIndex == humanPlayerIndex, emoteIndex);
            }
        }

        #region INetworkMessenger

        public void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command)
        {
            // Both sides play on this device, so every command is already confirmed.
        }

        public void NotifyPlayersOfConfirmation(int lockStepTurnID)
        {
            // No other device waits on this one's confirmations.
        }

        public void SendGamePreparedMessage()
        {
            // The battle starts when the gates open; there is nobody to tell.
        }

        /// <summary>
        /// The player's own emote button shows its emote itself; the bot's emotes are shown here.
        /// </summary>
        public void SendEmoteMessage(int lockStepTurnID, int emoteIndex)
        {
            if (simulationStepping && gameSimulationContext != null)
            {
                gameSimulationContext.ShowPlayerEmote(botPlayerIndex, emoteIndex);
            }
        }

        #endregion
    }
}
