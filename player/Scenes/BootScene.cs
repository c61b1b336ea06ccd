using Dalvodor.Siege.Game;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Start
{
    /// <summary>
    /// Build index 0 when playing against a server: the boot objects. GameMaster keeps its object
    /// across scene loads, so what it and its player-model coordinator read after the menu scene
    /// replaces this one (the coordinator, the menu factory, the splash and the loading screen)
    /// sits on or under that object; the other singletons keep themselves.
    /// </summary>
    public static class BootScene
    {
        public const int BuildIndex = 0;

        public static void Register()
        {
            SceneManager.RegisterScene(BuildIndex, "Boot", Build);
        }

        static void Build()
        {
            GameObject master = new GameObject("GameMaster");
            GameMaster gameMaster = master.AddComponent<GameMaster>();
            NetworkPlayerModelCoordinator pmc = master.AddComponent<NetworkPlayerModelCoordinator>();
            gameMaster.pmc = pmc;
            gameMaster.offlineMode = false;
            pmc.uiFactory = Child(master, "UIFactory").AddComponent<UIFactory>();
            Child(master, "SplashLoadingUI").AddComponent<SplashLoadingUI>();
            LoadingScreen(master);

            new GameObject("BootErrorCanvas").AddComponent<BootErrorCanvas>();
            new GameObject("NetworkIssueDisplay").AddComponent<NetworkIssueDisplay>();
            new GameObject("AudioManager").AddComponent<AudioManager>();
            new GameObject("SocialManager").AddComponent<SocialManager>();
            new GameObject("AdsManager").AddComponent<AdsManager>();
            new GameObject("NotificationManager").AddComponent<NotificationManager>();
        }

        /// <summary>
        /// The loading screen with the two rune entries it shows beside the players.
        /// </summary>
        public static LoadingUI LoadingScreen(GameObject parent)
        {
            GameObject screen = Child(parent, "LoadingUI");
            LoadingUI loadingUI = screen.AddComponent<LoadingUI>();
            loadingUI.myRune = Child(screen, "MyRune").AddComponent<RuneProgressEntryUI>();
            loadingUI.opponentRune = Child(screen, "OpponentRune").AddComponent<RuneProgressEntryUI>();
            return loadingUI;
        }

        /// <summary>
        /// A new object under parent, or a root object of the scene being built when parent is
        /// null.
        /// </summary>
        public static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            if (parent != null)
            {
                child.transform.SetParent(parent.transform, false);
            }
            return child;
        }
    }
}
