/*
 * Runs a two-player match on one device. StartBattle creates a side-by-side messenger and a random
 * seed. InitializeGame builds the simulation context from both profiles, feeds one merged command
 * queue from two local forwarders, and gives each player a gameplay UI before loading kingdoms.
 * Reinitialize then seeds and initializes the simulation's systems. After kingdoms load, RunGates
 * shows and removes both players' gates before the base battle starts, and OnBattleCompleted
 * rewards both sides.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Game
{
    public class LocalGameCoordinator : GameCoordinator
    {
        public UIFactory sceneUIFactory;
        public UIFactory player2UIFactory;

        public GameObject playerModelProvider;

        SideBySideNetworkMessenger sideBySideNetworkManager;
        public PlayerModelCoordinator pmcPlayer0;
        public PlayerModelCoordinator pmcPlayer1;

        public SiegeCameraControl[] sceneCameraControls;

        public bool showDebugUnitRadius;

        uint gameSeed;

        LocalCommandForwarder player0CommandForwarder;
        LocalCommandForwarder player1CommandForwarder;

        GameplayUI player0GameUI;
        GameplayUI player1GameUI;

        public override void LeaveBattle()
        {
            // Single mode replaces every loaded scene with sceneName.
            SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
        }

        public void InitializeGame(INetworkMessenger networkMessenger, uint randomSeed)
        {
            // Setup game simulation context
            gameSimulationContext = new GameSimulationContext();

            // Each service is taken from an inspector-assigned GameObject by fetching its
            // interface component.
            gameSimulationContext.log = logObject.GetComponent<ILog>();
            gameSimulationContext.unitVisualizerFactory = unitVisualizerFactory.GetComponent<IUnitVisualizerFactory>();
            gameSimulationContext.projectileVisualizerFactory = projectileVisualizerFactory.GetComponent<IProjectileVisualizerFactory>();
            gameSimulationContext.spellVisualizerFactory = spellVisualizerFactory.GetComponent<ISpellVisualizerFactory>();

            gameSimulationContext.ruleset = GameMaster.instance.BattleRuleset;
            // Profiles are ordered by player index, matching forwarders 0 and 1. Each player's
            // selected rune overrides the rune on the active deck.
            gameSimulationContext.playerProfiles = new PlayerProfile[2] { pmcPlayer0.GetPlayerProfile(), pmcPlayer1.GetPlayerProfile() };
            gameSimulationContext.playerProfiles[0].ActiveDeck.RuneId = pmcPlayer0.selectedRuneId;
            gameSimulationContext.playerProfiles[1].ActiveDeck.RuneId = pmcPlayer1.selectedRuneId;

            // Registers OnBattleCompleted and OnShowPlayerEmote as callbacks for the simulation.
            gameSimulationContext.InitializeSimulationContext(networkMessenger, 1, 0, randomSeed, OnBattleCompleted, OnShowPlayerEmote);

            // Create merged command queue for local play
            MergedCommandQueue commandQueue = new MergedCommandQueue();
            gameSimulationContext.commandQueue = commandQueue;

            // Create command forwarders that the user interact with
            player0CommandForwarder = new LocalCommandForwarder(gameSimulationContext, 0, commandQueue);
            player1CommandForwarder = new LocalCommandForwarder(gameSimulationContext, 1, commandQueue);

            pmcPlayer0.mainMenu.gameObject.SetActive(false);
            // Player 0 uses the scene UI factory and its camera. The UI is registered with camera
            // control 0 and receives player 0's victory reward UI.
            player0GameUI = sceneUIFactory.FactoryGameUI();
            player0GameUI.InitializeGameUI(player0CommandForwarder, sceneUIFactory.gameCamera, gameSimulationContext);
            sceneCameraControls[0].RegisterGameplayUI(player0GameUI);
            pmcPlayer0.mainMenu.victoryRewardUI.Initialize(pmcPlayer0.player);
            player0GameUI.victoryRewardUI = pmcPlayer0.mainMenu.victoryRewardUI;

            pmcPlayer1.mainMenu.gameObject.SetActive(false);
            // Player 1 gets the same setup through the second UI factory and camera control 1.
            player1GameUI = player2UIFactory.FactoryGameUI();
            player1GameUI.InitializeGameUI(player1CommandForwarder, player2UIFactory.gameCamera, gameSimulationContext);
            sceneCameraControls[1].RegisterGameplayUI(player1GameUI);
            pmcPlayer1.mainMenu.victoryRewardUI.Initialize(pmcPlayer1.player);
            player1GameUI.victoryRewardUI = pmcPlayer1.mainMenu.victoryRewardUI;

            LoadKingdoms();
        }

        protected override void Update()
        {
            base.Update();
        }

        public override void StartBattle()
        {
            sideBySideNetworkManager = new SideBySideNetworkMessenger();

            // Random.Range excludes int.MaxValue, and the cast wraps negatives, so -1 becomes
            // 4294967295.
            gameSeed = (uint) UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            InitializeGame(sideBySideNetworkManager, gameSeed);

            // Needs the context built by InitializeGame and the gameSeed set above.
            Reinitialize();

            pmcPlayer0.mainMenu.gameObject.SetActive(false);
            pmcPlayer1.mainMenu.gameObject.SetActive(false);
        }

        // this is a local match, both players should get rewarded
        public override void OnBattleCompleted()
        {
            base.OnBattleCompleted();

            // Only the winner gets the chest, 10 victory points and 10 gold; both players receive
            // their destruction points. If neither player is the winner, nobody gets a chest.
            ChestSlot chestSlot = new ChestSlot() { Rarity = 2 };
            PlayerBattleRewardPayload p0Payload = new PlayerBattleRewardPayload() { Player = pmcPlayer0.player, DestructionPoints = gameSimulationContext.playerDestructionPoints[0] };
            PlayerBattleRewardPayload p1Payload = new PlayerBattleRewardPayload() { Player = pmcPlayer1.player, DestructionPoints = gameSimulationContext.playerDestructionPoints[1] };
            if (gameSimulationContext.winner == WinningPlayer.Player0)
            {
                p0Payload.Chest = chestSlot;
                p0Payload.VictoryPoints = 10;
                p0Payload.GoldAward = 10;
            }
            else if (gameSimulationContext.winner == WinningPlayer.Player1)
            {
                p1Payload.Chest = chestSlot;
                p1Payload.VictoryPoints = 10;
                p1Payload.GoldAward = 10;
            }

            // Battle length in seconds is frames divided by the frame rate; for example, 1800
            // frames at 30 per second gives 60.
            float secondsToComplete = (float)gameSimulationContext.lockstepSimulation.SimulationFrame / (float)gameSimulationContext.lockstepSimulation.SimulationFramesPerSecond;
            // Both EndGame calls go through the scene UI factory's camera controls: index 0 gets
            // player 0's payload and index 1 gets player 1's.
            sceneUIFactory.siegeCameraControl[0].gameplayUI.EndGame(gameSimulationContext, gameSimulationContext.winner == WinningPlayer.Player0, secondsToComplete, p0Payload);
            sceneUIFactory.siegeCameraControl[1].gameplayUI.EndGame(gameSimulationContext, gameSimulationContext.winner == WinningPlayer.Player1, secondsToComplete, p1Payload);
            sceneUIFactory.siegeCameraControl[0].gameplayUI.OnContextRemoved();
            sceneUIFactory.siegeCameraControl[1].gameplayUI.OnContextRemoved();
        }

        private void Reinitialize()
        {
            // Seeds the context's random system with the game seed before the factories are
            // initialized, so a given seed gives the same random sequence.
            gameSimulationContext.randomSystem.init_genrand(gameSeed);
            gameSimulationContext.deckDealer.Initialize(gameSimulationContext);
            gameSimulationContext.unitFactory.Initialize(gameSimulationContext);
            gameSimulationContext.projectileFactory.Initialize(gameSimulationContext);
            gameSimulationContext.cardFactory.Initialize(gameSimulationContext, new B17CardImplementation());
        }

        public override void AddAllCards()
        {
            pmcPlayer0.AddAllCards();
            pmcPlayer1.AddAllCards();
        }

        public void ResetPlayers()
        {
            ResetPlayerCards(pmcPlayer0);
            ResetPlayerCards(pmcPlayer1);
        }
        /// <summary>
        /// Grants all cards, replaces the decks with three copies of the meta ruleset's starting
        /// hand, pushes the model through RefreshRemotePlayer, then grants all cards again.
        /// </summary>
        private void ResetPlayerCards(PlayerModelCoordinator pmc)
        {
            pmc.AddAllCards();

            MetaRuleset metaruleset = GameMaster.instance.MetaRuleset;
            List<Deck> newDecks = new List<Deck>();
            for (int i = 0; i < 3; i++)
            {
                Deck emptyDeck = new Deck()
                {
                    SpellCards = metaruleset.StartingHand.SpellCards.ToArray(),
                    TroopCards = metaruleset.StartingHand.TroopCards.ToArray(),
                };
                newDecks.Add(emptyDeck);
            }
            pmc.player.Decks = newDecks;

            pmc.RefreshRemotePlayer(pmc.player);
            pmc.AddAllCards();
        }

        public override void KingdomsLoaded()
        {
            base.KingdomsLoaded();
            // Battle start is deferred until the gate sequence ends.
            StartCoroutine(RunGates());
        }

        private IEnumerator RunGates()
        {
            player0GameUI.StartGameGates();
            player1GameUI.StartGameGates();
            // Realtime waiting is unaffected by Time.timeScale.
            yield return new WaitForSecondsRealtime(4.8f);
            player0GameUI.RemoveGameGates();
            player1GameUI.RemoveGameGates();

            // Calls the GameCoordinator StartBattle, not this override, so no new seed or context
            // is created.
            base.StartBattle();
        }
    }
}
