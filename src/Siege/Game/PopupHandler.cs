using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Shows and hides one popup object and remembers whether it is up.
    /// </summary>
    public class PopupHandler : MonoBehaviour
    {
        public CanvasGroup fadeGroup;
        public float fadeDuration = 0.15f;

        public bool IsDisplayed { get; private set; }

        public void Show()
        {
            IsDisplayed = true;
            gameObject.SetActive(true);
            if (fadeGroup != null)
            {
                fadeGroup.alpha = 1f;
            }
        }

        public void Hide()
        {
            IsDisplayed = false;
            gameObject.SetActive(false);
        }
    }
}
