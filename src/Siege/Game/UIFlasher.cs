/*
 * Flashes a UI Image by fading its alpha up to maxAlpha and back down to zero with a DOTween
 * sequence. The image is enabled only while a flash runs. Flash first calls Reset, which kills any
 * running sequence and hides the image at alpha zero, so a repeated flash always restarts from
 * transparent. The sequence's completion handler disables the image again, and OnDestroy kills a
 * sequence that is still running.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A UI overlay that flashes in and fades back out, e.g. the success and fail flash on a unit
    /// button.
    /// </summary>
    public class UIFlasher : MonoBehaviour
    {
        public Image flashImage;
        public float maxAlpha = 1f;
        public float flashInDuration = 0.05f;
        public float flashOutDuration = 0.35f;

        /// <summary>
        /// Null while no flash runs. Reset, the completion handler and OnDestroy are the only
        /// places that end a sequence.
        /// </summary>
        private Sequence flashSequence;

        public void Reset()
        {
            if (flashSequence != null)
            {
                flashSequence.Kill();
                flashSequence = null;
            }

            if (flashImage != null)
            {
                // Alpha is zeroed before hiding so the next fade-in starts from fully transparent
                // rather than from wherever a killed flash stopped.
                SetAlpha(0f);
                flashImage.enabled = false;
            }
        }

        public void Flash()
        {
            Reset();
            if (flashImage == null)
            {
                return;
            }

            flashImage.enabled = true;
            flashSequence = DOTween.Sequence();
            flashSequence.Append(flashImage.DOFade(maxAlpha, flashInDuration));
            flashSequence.Append(flashImage.DOFade(0f, flashOutDuration));
            // With the default durations the whole flash lasts 0.05 + 0.35 = 0.4 seconds before
            // this handler hides the image.
            flashSequence.OnComplete(() =>
            {
                flashImage.enabled = false;
                flashSequence = null;
            });
            flashSequence.Play();
        }

        private void SetAlpha(float alpha)
        {
            Color color = flashImage.color;
            color.a = alpha;
            flashImage.color = color;
        }

        private void OnDestroy()
        {
            if (flashSequence != null)
            {
                flashSequence.Kill();
            }
        }
    }
}
