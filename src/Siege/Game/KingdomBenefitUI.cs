/*
 * Initialize resets and fills the panel and starts the timer. Update then works out game time from
 * the lockstep frame count and shrinks the bar. Once that time reaches the end second, Update
 * calls Disable, which fades the canvas group out with a DOTween tween or hides the object at
 * once.
 */
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Shows a player's kingdom bonus at the start of a match: the kingdom's bonus icon and name and
    /// a bar that runs down until the bonus period ends, when the panel fades away.
    /// </summary>
    public class KingdomBenefitUI : MonoBehaviour
    {
        public Image benefitIcon;
        public TextMeshProUGUI benefitNameText;
        public TextMeshProUGUI ownerText;
        public Image timerFill;
        public CanvasGroup canvasGroup;
        public float fadeOutDuration = 0.5f;

        private float displaySeconds;
        private GameSimulationContext context;
        private bool running;
        private Tweener fadeTween;

        /// <summary>
        /// endDisplayTime is in whole seconds of game time from the start of the match.
        /// </summary>
        public void Initialize(KingdomId kingdom, GameSimulationContext context, int endDisplayTime, bool isOpponent)
        {
            // A fade left running from an earlier Disable would deactivate the reopened panel when
            // it finished, so it is killed first.
            KillFade();
            gameObject.SetActive(true);
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1f;
            }

            // A kingdom past the end of the icon list keeps whatever sprite the image already had.
            if (benefitIcon != null && (int)kingdom < SpriteManager.instance.kingdomBenefitIcons.Count)
            {
                benefitIcon.sprite = SpriteManager.instance.kingdomBenefitIcons[(int)kingdom];
            }
            if (benefitNameText != null)
            {
                benefitNameText.text = ScriptLocalization.Get("KingdomBenefit_" + kingdom);
            }
            if (ownerText != null)
            {
                ownerText.text = ScriptLocalization.Get(isOpponent ? "OpponentKingdomBenefit" : "YourKingdomBenefit");
            }

            displaySeconds = endDisplayTime;
            this.context = context;
            // An end time of zero or less never starts the timer: the bar stays full and the panel
            // stays up until someone calls Disable.
            running = displaySeconds > 0f;
            if (timerFill != null)
            {
                timerFill.fillAmount = 1f;
            }
        }

        public void Disable(bool immediate)
        {
            running = false;
            KillFade();
            // There is nothing to fade without a canvas group, and an inactive object is hidden
            // directly.
            if (immediate || !gameObject.activeInHierarchy || canvasGroup == null)
            {
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 0f;
                }
                gameObject.SetActive(false);
                return;
            }

            fadeTween = canvasGroup.DOFade(0f, fadeOutDuration).OnComplete(() =>
            {
                fadeTween = null;
                gameObject.SetActive(false);
            });
        }

        private void KillFade()
        {
            if (fadeTween != null)
            {
                fadeTween.Kill();
                fadeTween = null;
            }
        }

        private void Update()
        {
            if (!running)
            {
                return;
            }

            // Counts from frame 0, so the end time is measured from the first simulation frame: at
            // frame 300 and 20 frames per second this gives 15 seconds, and with displaySeconds 30
            // the fill is 0.5.
            float elapsedSeconds = (float)context.lockstepSimulation.SimulationFrame / context.lockstepSimulation.SimulationFramesPerSecond;
            if (timerFill != null)
            {
                // Clamp01 keeps the fill at 0 once elapsed time passes the end.
                timerFill.fillAmount = Mathf.Clamp01(1f - elapsedSeconds / displaySeconds);
            }
            if (elapsedSeconds >= displaySeconds)
            {
                // Disable clears running, so later Updates return at once.
                Disable(false);
            }
        }
    }
}
