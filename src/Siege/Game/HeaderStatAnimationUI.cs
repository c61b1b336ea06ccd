/*
 * Keeps the header labels in step with a shown value for each counter. Refresh and SetGoldUI write
 * values outright. The Add*Diff methods instead tween from the shown value toward the shown value
 * plus the amount and flash a signed difference that then fades. The tweens read and write the
 * shown fields, so any later gain starts from whatever is on screen at that moment.
 */
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The menu header: gold, gems, level and experience. Gains count up on the labels with a
    /// "+amount" shown beside them.
    /// </summary>
    public class HeaderStatAnimationUI : MonoBehaviour
    {
        public static HeaderStatAnimationUI instance;

        public TextMeshProUGUI goldLabel;
        public TextMeshProUGUI gemLabel;
        public TextMeshProUGUI levelLabel;
        public TextMeshProUGUI xpLabel;
        public TextMeshProUGUI goldDiffLabel;
        public TextMeshProUGUI gemDiffLabel;
        public TextMeshProUGUI xpDiffLabel;
        public float countDuration = 0.75f;

        /// <summary>
        /// These are the last values written to the labels; the count-up tweens start from them and
        /// update them at each step.
        /// </summary>
        private int shownGold;
        private int shownGems;
        private int shownXP;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Writes the player's current totals without animation.
        /// </summary>
        public void Refresh(Player player)
        {
            shownGold = player.PlayerProgress.Gold;
            shownGems = player.PlayerProgress.Gems;
            shownXP = player.PlayerProgress.Experience;
            goldLabel.text = shownGold.ToString("N0");
            gemLabel.text = shownGems.ToString("N0");
            xpLabel.text = shownXP.ToString("N0");
            // The level has no count-up and is set only here.
            levelLabel.text = player.DisplayLevel().ToString();
        }

        public void SetGoldUI(int gold)
        {
            shownGold = gold;
            goldLabel.text = gold.ToString("N0");
        }

        public void AddGoldDiff(int amount)
        {
            CountUp(amount, goldDiffLabel, () => shownGold, x => { shownGold = x; goldLabel.text = x.ToString("N0"); });
        }

        public void AddGemDiff(int amount)
        {
            CountUp(amount, gemDiffLabel, () => shownGems, x => { shownGems = x; gemLabel.text = x.ToString("N0"); });
        }

        public void AddXPDiff(int amount)
        {
            CountUp(amount, xpDiffLabel, () => shownXP, x => { shownXP = x; xpLabel.text = x.ToString("N0"); });
        }

        void CountUp(int amount, TextMeshProUGUI diffLabel, System.Func<int> getter, System.Action<int> setter)
        {
            // An amount of zero shows nothing and starts no tween.
            if (amount == 0)
            {
                return;
            }
            diffLabel.gameObject.SetActive(true);
            // Only positive amounts get an added plus sign; with the N0 format, negative numbers
            // already carry their own minus.
            diffLabel.text = (amount > 0 ? "+" : string.Empty) + amount.ToString("N0");
            diffLabel.alpha = 1f;
            // The difference stays fully visible for countDuration and then fades over another
            // countDuration.
            diffLabel.DOFade(0f, countDuration).SetDelay(countDuration);
            // The count runs from the shown value to that value plus the amount. For example,
            // 1,200 gold with a gain of 300 counts up to 1,500 over 0.75 s.
            DOTween.To(() => getter(), x => setter(x), getter() + amount, countDuration);
        }
    }
}
