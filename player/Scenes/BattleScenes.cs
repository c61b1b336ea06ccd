using Dalvodor.Siege.Game;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Start
{
    /// <summary>
    /// Build indexes 2 to 4, loaded beside the menu: the relay battle, the trainer and tutorial
    /// fights, and the replay. Each holds its coordinator with the battle parts and the local
    /// player's camera; the HUD is the one the player-model coordinator built with the menus, and
    /// the replay adds its playback controls.
    /// </summary>
    public static class BattleScenes
    {
        public static void Register()
        {
            SceneManager.RegisterScene(GameConstants.relayScene, "BattleRelay", () =>
            {
                BattleRelayGameCoordinator coordinator = Coordinator<BattleRelayGameCoordinator>("BattleRelay");
                coordinator.sceneCameraControls = new[] { BattleParts.CameraRig("GameCamera", 0) };
            });
            SceneManager.RegisterScene(GameConstants.trainerScene, "Trainer", () =>
            {
                TrainerGameCoordinator coordinator = Coordinator<TrainerGameCoordinator>("Trainer");
                coordinator.sceneCameraControls = new[] { BattleParts.CameraRig("GameCamera", 0) };
            });
            SceneManager.RegisterScene(GameConstants.replayScene, "Replay", () =>
            {
                ReplayGameCoordinator coordinator = Coordinator<ReplayGameCoordinator>("Replay");
                coordinator.sceneCameraControls = new[] { BattleParts.CameraRig("Player0Camera", 0), BattleParts.CameraRig("Player1Camera", 1) };
                // Only the watched player's camera runs; a change of viewpoint hands its HUD to the other.
                coordinator.sceneCameraControls[1 - coordinator.localPlayerIndex].gameObject.SetActive(false);
                GameObject controls = new GameObject("ReplayControlUI");
                controls.AddComponent<ReplayControlUI>().expandingMenu = SceneObjects.Child(controls, "ExpandingMenu").AddComponent<ExpandingMenuUI>();
            });
        }

        static T Coordinator<T>(string sceneName) where T : GameCoordinator
        {
            T coordinator = new GameObject("GameCoordinator").AddComponent<T>();
            coordinator.sceneName = sceneName;
            BattleParts.Equip(coordinator);
            return coordinator;
        }
    }
}
