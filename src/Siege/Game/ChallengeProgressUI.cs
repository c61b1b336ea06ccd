/*
 * Draws one challenge's progress from the player's ChallengeState and drives the join, leave,
 * battle and chest actions. SetChallenge must come before Show. Show derives wins and losses, and
 * RefreshLabels then picks which buttons appear. A result flagged as pending is left out of the
 * counts until AnimateWin or AnimateLoss adds it with a punch animation and clears the flag. The
 * join and leave callbacks write the fee or the error to the entry label and redraw without
 * animation.
 */
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The running challenge: wins and losses so far, its chest, and the rune point and champion
    /// chest meters the victory sequence flies rewards into. The run is the player's
    /// ChallengeState; a result whose animation is pending is not counted yet.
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
        public TextMeshProUGUI entryLabel;
        public GameObject joinButton;
        public GameObject battleButton;
        public GameObject leaveButton;
        public GameObject chestButton;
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
        /// <summary>
        /// True only when the player's run belongs to the challenge shown. The counts and every
        /// button depend on it.
        /// </summary>
        private bool joined;
        private int wins;
        private int losses;

        public void SetChallenge(ChallengeRule challenge)
        {
            this.challenge = challenge;
            entryLabel.text = string.Empty;
        }

        public void Show(bool animate)
        {
            if (challenge != null)
            {
                string language = LocalizationManager.CurrentLanguageCode;
                nameLabel.text = challenge.GetDisplayName(language);
                descriptionLabel.text = challenge.GetDescription(language);
            }
            ChallengeState run = GameMaster.instance.pmc.player.ChallengeState;
            joined = challenge != null && run.ChallengeId == challenge.Id;
            // Example: a run at 3 wins with victoryPending set shows 2 here. AnimateWin later
            // raises it to 3.
            wins = joined ? run.Wins - (victoryPending ? 1 : 0) : 0;
            losses = joined ? run.Losses - (lossPending ? 1 : 0) : 0;
            RefreshLabels();
            HideRunePoints();
            HideChampionChestProgress();
            // openPending suppresses the pop-in scale once and is cleared afterwards, so the next
            // Show animates again.
            if (animate && !openPending)
            {
                content.localScale = Vector3.one * 0.8f;
                content.DOScale(1f, animationDuration).SetEase(Ease.OutBack);
            }
            openPending = false;
        }

        void RefreshLabels()
        {
            // Without a challenge the count shows bare. Otherwise it is shown against the maximum:
            // 2 wins with MaxWins 7 reads "2/7".
            winsLabel.text = challenge != null ? wins + "/" + challenge.MaxWins : wins.ToString();
            lossesLabel.text = challenge != null ? losses + "/" + challenge.MaxLosses : losses.ToString();
            // joined implies a challenge is set, so the call is guarded. A finished run replaces
            // battle and leave with the chest button.
            bool runOver = joined && challenge.IsRunOver(wins, losses);
            joinButton.SetActive(!joined);
            battleButton.SetActive(joined && !runOver);
            leaveButton.SetActive(joined && !runOver);
            chestButton.SetActive(runOver);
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

        public void OnJoinPress()
        {
            // A challenge must already be set, because its Id is read here. The callback redraws
            // from the run state the player now holds.
            new JoinChallengeWebRequest().Send(challenge.Id, payload =>
            {
                entryLabel.text = payload.Succeeded ? payload.EntryFee.ToString() : payload.ErrorMessage;
                Show(false);
            });
        }

        public void OnLeavePress()
        {
            new LeaveChallengeWebRequest().Send(payload =>
            {
                entryLabel.text = payload.Succeeded ? string.Empty : payload.ErrorMessage;
                Show(false);
            });
        }

        public void OnOpenChestPress()
        {
            // The argument is true only when the challenge chest lists at least one draft.
            new OpenChallengeChestWebRequest().Send(challenge.ChestContents != null && challenge.ChestContents.Drafts > 0);
        }
    }
}
