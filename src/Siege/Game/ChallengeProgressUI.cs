using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The running challenge: wins and losses so far, its chest, and the rune point and champion
    /// chest meters the victory sequence flies rewards into.
    /// </summary>
    public class ChallengeProgressUI : MonoBehaviour
    {
        /// <summary>
        /// A one-time reward the server granted with the last challenge result, still to be shown.
        /// </summary>
        public static GenericRewardPayload pendingOneTimeReward;

        public TextMeshProUGUI nameLabel;
        public TextMeshProUGUI descriptionLabel;
        public TextMeshProUGUI winsLabel;
        public TextMeshProUGUI lossesLabel;
        public RectTransform content;
        public RectTransform winMarker;
        public RectTransform lossMarker;
        public RectTransform runePointsIcon;
        public RectTransform runePointsUI;
        public RectTransform championChestProgressUI;
        public RectTransform championChestShield;
        public float animationDuration = 0.3f;

        public bool victoryPending { get; set; }
        public bool lossPending { get; set; }
        public bool openPending { get; set; }

        private ChallengeRule challenge;
        private int wins;
        private int losses;

        public void SetChallenge(ChallengeRule challenge)
        {
            this.challenge = challenge;
            wins = 0;
            losses = 0;
        }

        public void Show(bool animate)
        {
            if (challenge != null)
            {
                string language = LocalizationManager.CurrentLanguageCode;
                nameLabel.text = challenge.GetDisplayName(language);
                descriptionLabel.text = challenge.GetDescription(language);
            }
            RefreshLabels();
            HideRunePoints();
            HideChampionChestProgress();
            if (animate && !openPending)
            {
                content.localScale = Vector3.one * 0.8f;
                content.DOScale(1f, animationDuration).SetEase(Ease.OutBack);
            }
            openPending = false;
        }

        void RefreshLabels()
        {
            winsLabel.text = challenge != null ? wins + "/" + challenge.MaxWins : wins.ToString();
            lossesLabel.text = challenge != null ? losses + "/" + challenge.MaxLosses : losses.ToString();
        }

        public void ShowRunePoints()
        {
            runePointsUI.gameObject.SetActive(true);
        }

        public void HideRunePoints()
        {
            runePointsUI.gameObject.SetActive(false);
        }

        public void ShowChampionChestProgress()
        {
            championChestProgressUI.gameObject.SetActive(true);
        }

        public void HideChampionChestProgress()
        {
            championChestProgressUI.gameObject.SetActive(false);
        }

        public void AnimateWin()
        {
            victoryPending = false;
            wins++;
            RefreshLabels();
            winMarker.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), animationDuration, 1, 0);
        }

        public void AnimateLoss()
        {
            lossPending = false;
            losses++;
            RefreshLabels();
            lossMarker.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), animationDuration, 1, 0);
        }

        public void OnBattlePress()
        {
            GameMaster.instance.pmc.mainMenu.runeSelectionUI.Show(true, () => GameMaster.instance.LoadBattleRelayScene(true, null));
        }
    }
}
