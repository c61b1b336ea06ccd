/*
 * Each bubble drives its own life with one DOTween sequence: a pop-in scale runs alongside a rise
 * over the full lifetime, and then Remove is called. Remove runs once. It leaves the GameplayUI
 * list, asks GameplayUI to realign that side, then fades the bubble and destroys it. OnDestroy
 * kills any tweens still running on the object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One emote bubble shown over a player's side of the HUD. It pops in, drifts upward, and
    /// fades out after its lifetime; GameplayUI keeps the live bubbles side by side.
    /// </summary>
    public class Emote : MonoBehaviour
    {
        public Image emoteImage;
        public CanvasGroup canvasGroup;
        public float popInDuration = 0.2f;
        public float lifetime = 2.5f;
        public float fadeOutDuration = 0.4f;
        public float riseDistance = 40f;
        public float horizontalSpacing = 110f;
        public float alignDuration = 0.15f;

        private GameplayUI gameplayUI;
        private bool fromYou;
        private RectTransform rectTransform;
        private Sequence lifeSequence;
        private Tweener alignTween;
        private bool removing;

        public void SetupEmote(bool fromYou, int emoteIndex, GameplayUI gameplayUI)
        {
            this.fromYou = fromYou;
            this.gameplayUI = gameplayUI;
            rectTransform = GetComponent<RectTransform>();

            if (emoteImage != null)
            {
                emoteImage.sprite = SpriteManager.instance.currentEmotes[emoteIndex];
            }
            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
            }
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1f;
            }
            // Starts at zero scale so the sequence can pop the bubble in.
            rectTransform.localScale = Vector3.zero;

            lifeSequence = DOTween.Sequence();
            lifeSequence.Append(rectTransform.DOScale(Vector3.one, popInDuration).SetEase(Ease.OutBack));
            // Join starts the rise together with the pop, so with the defaults Remove runs after
            // 2.5 s and the fade ends about 0.4 s later.
            lifeSequence.Join(rectTransform.DOAnchorPosY(rectTransform.anchoredPosition.y + riseDistance, lifetime));
            lifeSequence.AppendCallback(Remove);
            lifeSequence.Play();
        }

        public void AlignHorizontally(int index, int count)
        {
            if (rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }

            // Bubbles are spread evenly around the origin: with three, at -spacing, 0 and +spacing.
            float x = (index - (count - 1) * 0.5f) * horizontalSpacing;
            // Killing the previous tween lets the newest target win when the bubbles realign twice
            // in quick succession.
            if (alignTween != null)
            {
                alignTween.Kill();
            }
            alignTween = rectTransform.DOAnchorPosX(x, alignDuration);
        }

        /// <summary>
        /// Leaves the active list at once, so the remaining bubbles close up, then fades away.
        /// </summary>
        public void Remove()
        {
            // Repeat calls return here, so the list removal and the fade happen only once.
            if (removing)
            {
                return;
            }
            removing = true;

            if (lifeSequence != null)
            {
                // When Remove is called early, this stops the pop and rise where they are.
                lifeSequence.Kill();
                lifeSequence = null;
            }

            if (gameplayUI != null)
            {
                gameplayUI.TryRemoveEmote(this, fromYou);
                gameplayUI.HorizontallyAlignEmotes(fromYou);
            }

            if (canvasGroup != null)
            {
                // The object is destroyed only after the fade; without a CanvasGroup it disappears
                // at once.
                canvasGroup.DOFade(0f, fadeOutDuration).OnComplete(() => Destroy(gameObject));
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (lifeSequence != null)
            {
                lifeSequence.Kill();
            }
            if (alignTween != null)
            {
                alignTween.Kill();
            }
        }
    }
}
