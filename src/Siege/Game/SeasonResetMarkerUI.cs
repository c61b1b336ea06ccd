using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A line in the tier ladder marking where the season reset puts the player back; the copy in
    /// the footer fades in while the nearest marker is out of view.
    /// </summary>
    public class SeasonResetMarkerUI : MonoBehaviour
    {
        public RectTransform trans;
        public CanvasGroup canvG;
        public TextMeshProUGUI resetLabel;
        public float fadeDuration = 0.2f;

        private Tweener fade;

        public bool isShowing { get; private set; }
        public int victoryPointReset { get; private set; }

        public void Initialize(int victoryPointReset)
        {
            this.victoryPointReset = victoryPointReset;
            string format = ScriptLocalization.Get("SeasonResetMarker");
            resetLabel.text = string.IsNullOrEmpty(format) ? victoryPointReset.ToString("N0") : string.Format(format, victoryPointReset.ToString("N0"));
        }

        public void FadeIn()
        {
            isShowing = true;
            Fade(1f);
        }

        public void FadeOut()
        {
            isShowing = false;
            Fade(0f);
        }

        void Fade(float alpha)
        {
            if (fade != null)
            {
                fade.Kill();
            }
            fade = canvG.DOFade(alpha, fadeDuration);
        }
    }
}
