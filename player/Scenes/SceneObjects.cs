using Dalvodor.Siege.Game;
using UnityEngine;

namespace Dalvodor.Siege.Start
{
    /// <summary>
    /// Objects that more than one scene holds.
    /// </summary>
    public static class SceneObjects
    {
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

        /// <summary>
        /// The loading screen that battles show, with the two rune entries it shows beside the
        /// players.
        /// </summary>
        public static LoadingUI LoadingScreen()
        {
            GameObject screen = new GameObject("LoadingUI");
            LoadingUI loadingUI = screen.AddComponent<LoadingUI>();
            loadingUI.myRune = Child(screen, "MyRune").AddComponent<RuneProgressEntryUI>();
            loadingUI.opponentRune = Child(screen, "OpponentRune").AddComponent<RuneProgressEntryUI>();
            return loadingUI;
        }
    }
}
