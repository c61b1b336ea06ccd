using System.IO;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.Start;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Siege.Tests
{
    /// <summary>
    /// The start's offline scene (LocalBattleScene, beside the kingdoms' scenes) on the rules in
    /// data/: both seats' menus on one device, until a tap on Battle starts a battle shown through
    /// each seat's GameplayUI. The constructor runs frames until both menus are up.
    /// </summary>
    public sealed class OfflineGame : StartedGame
    {
        public OfflineGame()
        {
            LocalBattleScene.Register(Rules("meta.json"), Rules("battle.json"), Rules("challenges.json"));
            KingdomScenes.Register();
            SceneManager.LoadScene(LocalBattleScene.BuildIndex);
            RunUntil(() => Coordinator != null && GameMaster.instance != null && GameMaster.instance.ReadyToJoinBattle
                && MenusUp(Coordinator.pmcPlayer0) && MenusUp(Coordinator.pmcPlayer1), 3000);
        }

        public LocalGameCoordinator Coordinator { get { return GameCoordinator.instance as LocalGameCoordinator; } }
        public GameSimulationContext Context { get { return Coordinator.gameSimulationContext; } }
        public PlayerModelCoordinator Pmc { get { return Coordinator.pmcPlayer0; } }
        public MainMenuUI Menu { get { return Pmc.mainMenu; } }

        /// <summary>
        /// Taps Battle as the battle screen's button does and runs frames until the battle runs.
        /// </summary>
        public void StartBattle()
        {
            Menu.battleScreen.StartBattle();
            RunUntil(() => Context != null && Context.gameRunning, 3000);
        }

        /// <summary>
        /// The HUD of a seat: the one its camera holds, as OnBattleCompleted reaches it.
        /// </summary>
        public GameplayUI Hud(int seat)
        {
            return Coordinator.sceneCameraControls[seat].gameplayUI;
        }

        static TextAsset Rules(string fileName)
        {
            return new TextAsset(File.ReadAllText(Data(fileName)));
        }

        static bool MenusUp(PlayerModelCoordinator pmc)
        {
            return pmc.mainMenu != null && pmc.gameplayUI != null;
        }
    }
}
