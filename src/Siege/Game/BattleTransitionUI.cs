/*
 * Covers scene changes with a black CanvasGroup: FadeToBlack raises it and blocks input, and
 * FadeOut lowers it before HideUI deactivates it. Every entry point first kills any running fade,
 * so at most one tween drives the alpha at a time.
 */
using DG.Tweening;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The black screen between the menu and a battle: it fades in before a battle is left or
    /// entered and fades away once the next screen is ready. Fades run on unscaled time.
    /// </summary>
    public class BattleTransitionUI : MonoBehaviour
    {
        /// <summary>
        /// Set by the latest Awake, and cleared on destroy only if it still points at this object.
        /// </summary>
        public static BattleTransitionUI instance;

        public CanvasGroup blackScreen;
        public float fadeInDuration = 0.3f;
        public float fadeOutDuration = 0.5f;

        private Tweener fadeTween;

        private void Awake()
        {
            instance = this;
            if (blackScreen == null)
            {
                // Falls back to a CanvasGroup on this object when none is assigned.
                blackScreen = GetComponent<CanvasGroup>();
            }
            HideUI();
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
            KillFade();
        }

        public void FadeToBlack()
        {
            KillFade();
            if (blackScreen == null)
            {
                return;
            }
            blackScreen.gameObject.SetActive(true);
            blackScreen.blocksRaycasts = true;
            // Clearing fadeTween on completion keeps KillFade from acting on a finished tween.
            fadeTween = blackScreen.DOFade(1f, fadeInDuration).SetUpdate(true).OnComplete(() => fadeTween = null);
        }

        public void FadeOut()
        {
            KillFade();
            // An already hidden screen has nothing to fade.
            if (blackScreen == null || !blackScreen.gameObject.activeSelf)
            {
                return;
            }

            fadeTween = blackScreen.DOFade(0f, fadeOutDuration).SetUpdate(true).OnComplete(() =>
            {
                fadeTween = null;
                // Hiding after the fade resets the alpha, stops blocking raycasts to the scene
                // beneath and deactivates the screen.
                HideUI();
            });
        }

        public void HideUI()
        {
            KillFade();
            if (blackScreen == null)
            {
                return;
            }
            blackScreen.alpha = 0f;
            blackScreen.blocksRaycasts = false;
            blackScreen.gameObject.SetActive(false);
        }

        private void KillFade()
        {
            if (fadeTween != null)
            {
                fadeTween.Kill();
                fadeTween = null;
            }
        }
    }
}
