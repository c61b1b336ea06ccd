using Dalvodor.Siege.Game;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Start
{
    /// <summary>
    /// Build index 0 when playing against a server: the boot objects. GameMaster keeps its object
    /// across scene loads, so the player-model coordinator and its menu factory, which it reads
    /// once the menu scene has replaced this one, sit on and under that object; the splash and
    /// the other singletons keep themselves, and the error panels go with the boot scene.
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
            pmc.uiFactory = SceneObjects.Child(master, "UIFactory").AddComponent<UIFactory>();

            new GameObject("SplashLoadingUI").AddComponent<SplashLoadingUI>();
            new GameObject("BootErrorCanvas").AddComponent<BootErrorCanvas>();
            new GameObject("NetworkIssueDisplay").AddComponent<NetworkIssueDisplay>();
            new GameObject("AudioManager").AddComponent<AudioManager>();
            new GameObject("SocialManager").AddComponent<SocialManager>();
            new GameObject("AdsManager").AddComponent<AdsManager>();
        }
    }
}
