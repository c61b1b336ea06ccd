/*
 * Shows one rune's localised name and description, a select button and, for clan runes, buttons
 * that spend rune points. Initialize must run first, because the popup later reads pmc and
 * battlePending from the RuneSelectionUI it stores. A contribute press sends a clan message,
 * counts one pending punch animation and re-checks the buttons. They stay disabled until every
 * pending animation has completed.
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
    /// One rune up close: its description, the select button before a battle and, for clan
    /// runes, the buttons that spend the player's rune points on it.
    /// </summary>
    public class RuneInfoPopupUI : MonoBehaviour
    {
        public PopupHandler disabler;
        public RectTransform content;
        public TextMeshProUGUI nameLabel;
        public TextMeshProUGUI descriptionLabel;
        public TextMeshProUGUI runePointsLabel;
        public Button selectButton;
        public Button[] contributeButtons;
        /// <summary>
        /// Matched to contributeButtons by index. A button beyond the end of this array is never
        /// usable.
        /// </summary>
        public int[] contributeAmounts = { 10, 50, 100 };
        public Material grayscaleMaterial;
        public float openDuration = 0.25f;

        public int lastDonateButtonPressed { get; set; }
        /// <summary>
        /// While this count is above zero, every contribute button is disabled, so rapid taps
        /// cannot stack spends.
        /// </summary>
        public int pendingRunePointAnimations { get; set; }

        private SeasonRuneInfo runeInfo;
        private RuneSelectionUI runeUI;

        public void Initialize(SeasonRuneInfo runeInfo, RuneSelectionUI runeUI)
        {
            this.runeInfo = runeInfo;
            this.runeUI = runeUI;
            MetaRuneRule rule = GameMaster.instance.MetaRuleset.GetRuneRule(runeInfo.RuneId);
            // For example, rune id 7 reads the keys "Rune_7_Name" and "Rune_7_Desc".
            string key = "Rune_" + runeInfo.RuneId;
            nameLabel.text = ScriptLocalization.Get(key + "_Name");
            descriptionLabel.text = ScriptLocalization.Get(key + "_Desc");
            Player player = runeUI.pmc.player;
            // Select is shown only while a battle is pending, the rune is unlocked and the ruleset
            // has a rule for it.
            selectButton.gameObject.SetActive(runeUI.battlePending && player.IsRuneUnlocked(runeInfo.RuneId) && rule != null);
            SetContributeButtonsGreyscale();
        }

        /// <summary>
        /// Shows the player's rune points. Contributing takes a clan rune and enough rune points;
        /// the buttons that can't be used are greyed out and disabled.
        /// </summary>
        public void SetContributeButtonsGreyscale()
        {
            if (runeUI == null)
            {
                return;
            }
            Player player = runeUI.pmc.player;
            // For example, 30 season points plus 25 permanent points gives 55. The 10 and 50
            // buttons are then usable and the 100 button is greyed out.
            int points = player.Season.RunePoints + player.PlayerProgress.PermanentRunePoints;
            runePointsLabel.text = points.ToString("N0");
            bool clanRune = runeInfo != null && runeInfo.Rank == RuneRank.Clan && runeUI.pmc.playerClan != null;
            for (int i = 0; i < contributeButtons.Length; i++)
            {
                bool usable = clanRune && pendingRunePointAnimations == 0 && i < contributeAmounts.Length && points >= contributeAmounts[i];
                // A non-clan rune hides the buttons entirely. A clan rune shows them, though they
                // may be disabled.
                contributeButtons[i].gameObject.SetActive(clanRune);
                contributeButtons[i].interactable = usable;
                // A null material puts the image back on its default material.
                contributeButtons[i].GetComponent<Image>().material = usable ? null : grayscaleMaterial;
            }
        }

        public void PlayOpenSequence(RectTransform from)
        {
            disabler.Show();
            // The content starts at the pressed element's position at 0.3 scale, then tweens to
            // the centre at full scale.
            content.position = from.position;
            content.localScale = Vector3.one * 0.3f;
            content.DOAnchorPos(Vector2.zero, openDuration).SetEase(Ease.OutCubic);
            content.DOScale(1f, openDuration).SetEase(Ease.OutBack);
        }

        public void OnSelectPress()
        {
            runeUI.SelectRune(runeInfo.RuneId);
            Close();
        }

        /// <summary>
        /// Spends the player's rune points on the rune's next level; the list behind shows it.
        /// </summary>
        public void OnUpgradePress()
        {
            // The popup closes without waiting for the upgrade response.
            new UpgradeRuneWebRequest().Send(runeInfo.RuneId);
            Close();
        }

        public void OnContributePress(int index)
        {
            PlayerModelCoordinator pmc = runeUI.pmc;
            if (pmc.playerClan == null || index < 0 || index >= contributeAmounts.Length)
            {
                return;
            }
            lastDonateButtonPressed = index;
            pendingRunePointAnimations++;
            pmc.SendClanMessage(pmc.playerClan.GenerateSpendRunePointsMessage(runeInfo.RuneId, contributeAmounts[index]));
            SetContributeButtonsGreyscale();
            runePointsLabel.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), openDuration, 1, 0).OnComplete(() =>
            {
                // Clamping at zero keeps the counter from going negative, so the buttons can
                // unlock again.
                pendingRunePointAnimations = Mathf.Max(0, pendingRunePointAnimations - 1);
                SetContributeButtonsGreyscale();
            });
        }

        public void Close()
        {
            disabler.Hide();
        }
    }
}
