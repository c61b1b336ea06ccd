using Dalvodor.Siege.Game;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Start
{
    /// <summary>
    /// Build indexes 2 to 4, loaded beside the menu: the relay battle, the trainer and tutorial
    /// fights, and the replay. Each holds its coordinator with the battle parts and the local
    /// player's camera; the HUD is the one the player-model coordinator built with the menus.
    /// </summary>
    public static class BattleScenes
    {
        public static void Register()
        {
            SceneManager.RegisterScene(GameConstants.relayScene, "BattleRelay", () =>
            {
                BattleRelayGameCoordinator coordinator = Coordinator<BattleRelayGameCoordinator>("BattleRelay");
                coordinator.sceneCameraControls = new[] { BattleParts.Camera("GameCamera", 0) };
            });
            SceneManager.RegisterScene(GameConstants.trainerScene, "Trainer", () =>
            {
                TrainerGameCoordinator coordinator = Coordinator<TrainerGameCoordinator>("Trainer");
                coordinator.sceneCameraControls = new[] { BattleParts.Camera("GameCamera", 0) };
            });
            SceneManager.RegisterScene(GameConstants.replayScene, "Replay", () =>
            {
                ReplayGameCoordinator coordinator = Coordinator<ReplayGameCoordinator>("Replay");
                coordinator.sceneCameraControls = new[] { BattleParts.Camera("GameCamera", 0) };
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
