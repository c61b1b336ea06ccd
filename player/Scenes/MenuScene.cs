using Dalvodor.Siege.Game;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Start
{
    /// <summary>
    /// Build index 1: the menu scene, loaded once the player is logged in and kept under every
    /// battle. The menus themselves are built by the player-model coordinator's UIFactory; the
    /// scene holds the art they read, the loading screen that battles show, the notification
    /// manager that the chest screens reschedule and the back key's processor.
    /// </summary>
    public static class MenuScene
    {
        public static void Register()
        {
            SceneManager.RegisterScene(GameConstants.menuScene, "MainMenu", Build);
        }

        static void Build()
        {
            ArtSet.Build();
            SceneObjects.LoadingScreen();
            new GameObject("NotificationManager").AddComponent<NotificationManager>();
            new GameObject("BackButtonProcessor").AddComponent<BackButtonProcessor>();
        }
    }
}
