/*
 * Builds the end-of-battle screen from a win state and a reward payload, then plays it in with a
 * DOTween sequence. Initialize fills the banners, names and reward texts, hides the shields, tells
 * VictoryRewardUI whether this was a win or a loss, moves the emote container and starts the
 * sequence. The sequence pops the banner, then one shield per destroyed enemy building, then shows
 * the continue button. OnContinuePress and ExitBattle share the exiting flag, so the battle is
 * left only once however both paths are reached.
 */
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The end-of-battle screen inside the battle HUD: the result banner, both players' names, a
    /// shield for each enemy building destroyed, the chest won and the gold and victory points.
    /// Continuing hands the shields and chest to the menu's VictoryRewardUI, which flies them to
    /// the battle screen and then calls ExitBattle; without rewards to show the battle is left at
    /// once.
    /// </summary>
    public class EndGameUI : MonoBehaviour
    {
        public enum WinState
        {
            Win,
            Lose,
            Draw
        }

        public GameObject victoryBanner;
        public GameObject defeatBanner;
        public GameObject drawBanner;
        public TextMeshProUGUI resultText;
        public TextMeshProUGUI playerNameText;
        public TextMeshProUGUI opponentNameText;
        public TextMeshProUGUI goldText;
        public TextMeshProUGUI victoryPointsText;
        public GameObject rewardsPanel;

        public GameObject playerTowerLeft;
        public GameObject playerTowerRight;
        public GameObject playerCastle;
        public ChestUI chestUI;
        public GameObject emoteDimmer;
        public GameObject continueButton;

        public RectTransform bannerRect;
        public float bannerPopDuration = 0.4f;
        public float shieldPopDelay = 0.25f;
        public float continueDelay = 1.5f;

        /// <summary>
        /// Rarity of the chest won, or 0 when there is none; 0 also keeps chestUI hidden.
        /// </summary>
        public int rewardChestId { get; private set; }
        public WinState winState { get; private set; }

        private GameplayUI gameplayUI;
        private PlayerBattleRewardPayload rewardPayload;
        /// <summary>
        /// How many shields the intro pops, taken from this player's destruction points.
        /// </summary>
        private int objectivesComplete;
        /// <summary>
        /// Set by ExitBattle so further continue presses and exit calls do nothing.
        /// </summary>
        private bool exiting;
        /// <summary>
        /// Null once the intro has finished or been killed, so later Complete and Kill calls skip
        /// it.
        /// </summary>
        private Sequence showSequence;

        private void Awake()
        {
            // GameplayUI toggles the dimmer whenever the emote grid opens, so it must exist.
            if (emoteDimmer == null)
            {
                // Given a RectTransform so it fits the UI hierarchy, and parented without keeping
                // world position so it takes this screen's layout.
                emoteDimmer = new GameObject("EmoteDimmer", typeof(RectTransform));
                emoteDimmer.transform.SetParent(transform, false);
                emoteDimmer.SetActive(false);
            }
        }

        public void Initialize(GameplayUI gameplayUI, GameSimulationContext context, int playerId, WinState winState, PlayerBattleRewardPayload rewardPayload)
        {
            this.gameplayUI = gameplayUI;
            this.winState = winState;
            this.rewardPayload = rewardPayload;
            // Cleared so a screen that is initialized again can exit again.
            exiting = false;

            SetActive(victoryBanner, winState == WinState.Win);
            SetActive(defeatBanner, winState == WinState.Lose);
            SetActive(drawBanner, winState == WinState.Draw);
            // The localization key follows the win state, for example Lose gives "Defeat".
            SetText(resultText, ScriptLocalization.Get(winState == WinState.Win ? "Victory" : (winState == WinState.Lose ? "Defeat" : "Draw")));

            SetText(playerNameText, context.playerProfiles[playerId].GetDisplayName());
            // 1 - playerId picks the other of the two slots: player 0 faces 1 and player 1 faces
            // 0.
            SetText(opponentNameText, context.playerProfiles[1 - playerId].GetDisplayName());

            // Destruction points count the enemy buildings this player brought down, up to 3.
            objectivesComplete = context.playerDestructionPoints[playerId];
            // The shields start hidden; PlayShowSequence turns them on one at a time.
            SetActive(playerTowerLeft, false);
            SetActive(playerTowerRight, false);
            SetActive(playerCastle, false);

            rewardChestId = 0;
            if (rewardPayload != null && rewardPayload.Chest != null)
            {
                rewardChestId = rewardPayload.Chest.Rarity;
                if (chestUI != null)
                {
                    // ReplaceChestUI returns the ChestUI to use from now on, so the field is
                    // reassigned and later code works on the returned one.
                    chestUI = SpriteManager.instance.ReplaceChestUI(rewardChestId, 0, chestUI);
                }
            }
            if (chestUI != null)
            {
                chestUI.gameObject.SetActive(rewardChestId != 0);
            }

            // The same test in OnContinuePress decides between the reward flight and leaving at
            // once.
            bool hasRewards = rewardPayload != null && rewardPayload.Player != null;
            SetActive(rewardsPanel, hasRewards);
            if (hasRewards)
            {
                SetText(goldText, "+" + rewardPayload.GoldAward);
                // Gold always gets a plus sign, victory points only when they are not negative: 25
                // shows "+25", 0 shows "+0" and -12 keeps its own minus as "-12".
                SetText(victoryPointsText, (rewardPayload.VictoryPoints >= 0 ? "+" : string.Empty) + rewardPayload.VictoryPoints);
            }

            SetActive(emoteDimmer, false);
            SetActive(continueButton, false);

            if (gameplayUI.victoryRewardUI != null)
            {
                // On a draw both flags are false.
                gameplayUI.victoryRewardUI.victory = winState == WinState.Win;
                gameplayUI.victoryRewardUI.defeat = winState == WinState.Lose;
            }

            gameplayUI.MoveEmoteContainerToEndgame();
            PlayShowSequence();
        }

        private void PlayShowSequence()
        {
            // Kills a sequence that is still running, so a second Initialize does not leave two
            // intros playing.
            if (showSequence != null)
            {
                showSequence.Kill();
            }

            showSequence = DOTween.Sequence();
            if (bannerRect != null)
            {
                // The banner starts at zero scale and grows to full size, overshooting a little
                // with OutBack.
                bannerRect.localScale = Vector3.zero;
                showSequence.Append(bannerRect.DOScale(Vector3.one, bannerPopDuration).SetEase(Ease.OutBack));
            }

            GameObject[] shields = { playerTowerLeft, playerTowerRight, playerCastle };
            // Bounded by both counts: 2 objectives pop the left and right tower shields, and 5 is
            // capped at the three shields. A null shield is skipped without adding its delay.
            for (int i = 0; i < shields.Length && i < objectivesComplete; i++)
            {
                // A copy per iteration, so each callback shows its own shield.
                GameObject shield = shields[i];
                if (shield == null)
                {
                    continue;
                }
                // With the default timings the banner ends at 0.4s and three shields pop at 0.65s,
                // 0.9s and 1.15s. Each shield's scale tween runs outside the sequence, so it does
                // not hold back the next step.
                showSequence.AppendInterval(shieldPopDelay);
                showSequence.AppendCallback(() =>
                {
                    shield.SetActive(true);
                    shield.transform.localScale = Vector3.zero;
                    shield.transform.DOScale(Vector3.one, bannerPopDuration).SetEase(Ease.OutBack);
                });
            }

            // With the defaults and three shields, the button appears at 2.65s.
            showSequence.AppendInterval(continueDelay);
            showSequence.AppendCallback(() =>
            {
                SetActive(continueButton, true);
                showSequence = null;
            });
            showSequence.Play();
        }

        public void OnContinuePress()
        {
            if (exiting)
            {
                return;
            }

            SetActive(continueButton, false);
            if (showSequence != null)
            {
                // Jumps a still-running intro to its end before the rewards take over.
                showSequence.Complete();
            }

            VictoryRewardUI victoryRewardUI = gameplayUI.victoryRewardUI;
            if (victoryRewardUI != null && rewardPayload != null && rewardPayload.Player != null)
            {
                victoryRewardUI.ShowUI();
                // objectivesComplete tells VictoryRewardUI how many shields it has to fly.
                victoryRewardUI.AnimateEndGame(this, objectivesComplete, rewardChestId);
            }
            else
            {
                ExitBattle();
            }
        }

        public void ExitBattle()
        {
            // ExitBattle can be reached both from OnContinuePress and from VictoryRewardUI; a
            // second call must not restart the game twice.
            if (exiting)
            {
                return;
            }
            exiting = true;

            if (showSequence != null)
            {
                showSequence.Kill();
                showSequence = null;
            }

            // Undoes MoveEmoteContainerToEndgame from Initialize before the restart.
            gameplayUI.MoveEmoteContainerToGameplayZone();
            gameplayUI.RestartGameClick();
        }

        /// <summary>
        /// Every inspector reference may be unset, so both helpers skip a null target.
        /// </summary>
        private static void SetActive(GameObject target, bool active)
        {
            if (target != null)
            {
                target.SetActive(active);
            }
        }

        private static void SetText(TextMeshProUGUI label, string text)
        {
            if (label != null)
            {
                label.text = text;
            }
        }

        private void OnDestroy()
        {
            // Stops the intro so its callbacks do not run on a destroyed screen.
            if (showSequence != null)
            {
                showSequence.Kill();
            }
        }
    }
}
