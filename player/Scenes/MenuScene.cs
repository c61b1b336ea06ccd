using Dalvodor.Siege.Game;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Start
{
    /// <summary>
    /// Build index 1: the menu scene, loaded once the player is logged in. The menus themselves are
    /// built by the player-model coordinator's UIFactory; the scene holds the art singleton they
    /// read.
    /// </summary>
    public static class MenuScene
    {
        public const int BuildIndex = 1;

        public static void Register()
        {
            SceneManager.RegisterScene(BuildIndex, "MainMenu", Build);
        }

        static void Build()
        {
            new GameObject("SpriteManager").AddComponent<SpriteManager>();
        }
    }
}
