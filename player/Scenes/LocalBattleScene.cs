/*
 * Builds the single scene used offline, where two seats play on one device. Register stores the
 * rule texts and registers Build for index 0. When that scene loads, Build hands the texts to a
 * LocalRulesLoader and equips a LocalGameCoordinator with the battle parts, two cameras, and a
 * menu factory and player-model coordinator for each seat. It then points an offline GameMaster at
 * seat 0. It also makes the objects that BootScene and MenuScene make online, since Program
 * registers neither of them in an offline run.
 */
using Dalvodor.Siege.Game;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Start
{
    /// <summary>
    /// Build index 0 when playing offline: the two-player, one-device scene. It is menu and battle
    /// at once: GameMaster in offline mode with the bundled rules, and a LocalGameCoordinator with
    /// a player-model coordinator, a menu factory and a camera for each seat.
    /// </summary>
    public static class LocalBattleScene
    {
        /// <summary>
        /// This is the same index as BootScene.BuildIndex; Program registers one or the other, so
        /// scene 0 is this scene only offline.
        /// </summary>
        public const int BuildIndex = 0;
        const string SceneName = "LocalBattle";

        /// <summary>
        /// These are set by Register and read when Build runs, so Register has to come before scene
        /// 0 loads.
        /// </summary>
        static TextAsset metaRules;
        static TextAsset battleRules;
        static TextAsset challengeRules;

        public static void Register(TextAsset meta, TextAsset battle, TextAsset challenges)
        {
            metaRules = meta;
            battleRules = battle;
            challengeRules = challenges;
            SceneManager.RegisterScene(BuildIndex, SceneName, Build);
        }

        static void Build()
        {
            LocalRulesLoader rules = new GameObject("LocalRulesLoader").AddComponent<LocalRulesLoader>();
            rules.localMetaRulesJson = metaRules;
            rules.localBattleRulesJson = battleRules;
            rules.localChallengeRulesJson = challengeRules;

            LocalGameCoordinator coordinator = new GameObject("LocalGameCoordinator").AddComponent<LocalGameCoordinator>();
            coordinator.sceneName = SceneName;
            BattleParts.Equip(coordinator);
            // The cameras go in seat order: index 0 belongs to player 0 and looks from the
            // negative z end.
            SiegeCameraControl camera0 = BattleParts.CameraRig("Player0Camera", 0);
            SiegeCameraControl camera1 = BattleParts.CameraRig("Player1Camera", 1);
            coordinator.sceneCameraControls = new[] { camera0, camera1 };
            // Player 0's menu factory gets both camera controls, while player 1's gets only its
            // own camera.
            coordinator.sceneUIFactory = MenuFactory("Player0UIFactory", camera0, coordinator.sceneCameraControls);
            coordinator.player2UIFactory = MenuFactory("Player1UIFactory", camera1, new[] { camera1 });
            coordinator.pmcPlayer0 = Seat(0, coordinator.sceneUIFactory);
            coordinator.pmcPlayer1 = Seat(1, coordinator.player2UIFactory);

            GameMaster gameMaster = new GameObject("GameMaster").AddComponent<GameMaster>();
            gameMaster.offlineMode = true;
            // GameMaster is given seat 0's coordinator only.
            gameMaster.pmc = coordinator.pmcPlayer0;

            new GameObject("SplashLoadingUI").AddComponent<SplashLoadingUI>();
            // These are the loading screen and art that MenuScene makes when online.
            SceneObjects.LoadingScreen();
            new GameObject("BootErrorCanvas").AddComponent<BootErrorCanvas>();
            new GameObject("NetworkIssueDisplay").AddComponent<NetworkIssueDisplay>();
            new GameObject("AudioManager").AddComponent<AudioManager>();
            ArtSet.Build();
            new GameObject("SocialManager").AddComponent<SocialManager>();
            new GameObject("AdsManager").AddComponent<AdsManager>();
            new GameObject("NotificationManager").AddComponent<NotificationManager>();
        }

        static UIFactory MenuFactory(string name, SiegeCameraControl camera, SiegeCameraControl[] cameraControls)
        {
            UIFactory factory = new GameObject(name).AddComponent<UIFactory>();
            factory.gameCamera = camera.GetComponent<Camera>();
            factory.siegeCameraControl = cameraControls;
            return factory;
        }

        /// <summary>
        /// One seat: its coordinator beside the provider that keeps its player on this device.
        /// </summary>
        static LocalPlayerModelCoordinator Seat(int playerId, UIFactory factory)
        {
            GameObject seat = new GameObject("Player" + playerId);
            // The provider sits on the same object as the coordinator, beside it.
            seat.AddComponent<DemoPlayerModelProvider>();
            LocalPlayerModelCoordinator pmc = seat.AddComponent<LocalPlayerModelCoordinator>();
            pmc.playerId = playerId;
            pmc.uiFactory = factory;
            return pmc;
        }
    }
}
