/*
 * Fills and opens the card info panel from one card's meta and battle rules and the player's own
 * copy of it, and starts an upgrade when asked. InitializeCardUI must run before UpgradeCard or
 * ShowUpgrade, because it caches the coordinator and card id they read. An upgrade goes straight
 * to the coordinator, or through the gems purchase popup when gold is short. ShowUpgrade then
 * swaps this panel for the level-up screen and tells it whether the panel was open.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The card info panel: the card, its stat lines for its level, and the upgrade button with
    /// its gold cost when the player owns enough copies.
    /// </summary>
    public class CardInfoPanelUI : MonoBehaviour
    {
        public PopupHandler disabler;
        public DeckBuildingCardUI cardDisplay;
        public TextMeshProUGUI nameLabel;
        public TextMeshProUGUI descriptionLabel;
        public TextMeshProUGUI statsLabel;
        public TextMeshProUGUI upgradeCostLabel;
        public GameObject boostedLabel;
        public Button upgradeButton;

        public int cardId { get; private set; }

        private PlayerModelCoordinator pmc;

        public void InitializeCardUI(PublicCard card, bool owned, bool boosted = false, bool allowUpgrade = true)
        {
            pmc = GameMaster.instance.pmc;
            cardId = card.CardId;
            MetaRuleset metaRules = GameMaster.instance.MetaRuleset;
            MetaCardRule metaRule = metaRules.GetCardRule(card.CardId);
            CardRule battleRule = GameMaster.instance.BattleRuleset.GetCardRule(card.CardId);

            cardDisplay.Initialize(pmc, metaRule, battleRule, -1, DeckBuildingCardUI.DisplayLocation.CardOfDay);
            // Without a meta rule, the numeric id becomes the localization key prefix. Example:
            // card id 67 looks up "67_Name" and "67_Desc".
            string shortId = metaRule != null ? metaRule.ShortId : card.CardId.ToString();
            nameLabel.text = ScriptLocalization.Get(shortId + "_Name");
            descriptionLabel.text = ScriptLocalization.Get(shortId + "_Desc");
            boostedLabel.SetActive(boosted);

            string stats = string.Empty;
            // Stats need both rule sets. If either is missing, the label is set to empty and does
            // not keep the previous card's lines.
            if (metaRule != null && battleRule != null)
            {
                StatDisplay display = InfoGenerator.GetCardStats(GameMaster.instance.BattleRuleset, metaRule, battleRule, card.Level);
                foreach (StatDisplayDetail detail in display.stats)
                {
                    stats += detail.title + ": " + detail.value + "\n";
                }
            }
            statsLabel.text = stats;

            // An unowned card has no progress, which hides the upgrade button. An owned card at
            // max level hides it too. An owned card that cannot upgrade yet shows the button
            // disabled.
            Card progress = owned ? pmc.player.GetCardById(card.CardId, false) : null;
            bool canUpgrade = allowUpgrade && progress != null && progress.CanUpgrade(metaRules);
            upgradeButton.gameObject.SetActive(allowUpgrade && progress != null && !progress.IsMaxLevel());
            upgradeButton.interactable = canUpgrade;
            // The cost is for the level after the displayed one. For a maxed card the label is not
            // rewritten and keeps its earlier text behind the hidden button.
            if (progress != null && !progress.IsMaxLevel())
            {
                upgradeCostLabel.text = metaRules.GetNextCardUpgradeCost(card.CardId, progress.DisplayLevel() + 1).ToString("N0");
            }
            disabler.Show();
        }

        public void UpgradeCard()
        {
            Card progress = pmc.player.GetCardById(cardId, false);
            // The check is repeated against the player's current data rather than relying on the
            // button state.
            if (progress == null || !progress.CanUpgrade(GameMaster.instance.MetaRuleset))
            {
                return;
            }
            int gold = GameMaster.instance.MetaRuleset.GetNextCardUpgradeCost(cardId, progress.DisplayLevel() + 1);
            // When gold is short, the popup is given the gems needed to cover the cost. The
            // level-up is sent only from its completion callback, and there the second argument is
            // true; the direct path passes false.
            if (pmc.player.PlayerProgress.Gold < gold)
            {
                PurchaseCoinsForGemsPopup.instance.ShowPopup(GameMaster.instance.MetaRuleset.StoreRules.GemsRequiredForGoldBalance(gold, pmc.player.PlayerProgress), () =>
                {
                    upgradeButton.interactable = false;
                    pmc.LevelUpCard(cardId, true);
                }, pmc);
                return;
            }
            // Disabling the button before the request keeps a second press from sending another
            // level-up.
            upgradeButton.interactable = false;
            pmc.LevelUpCard(cardId, false);
        }

        /// <summary>
        /// The upgrade went through: the level-up screen takes over from the panel.
        /// </summary>
        public void ShowUpgrade(int earnedXP, Card card)
        {
            // Read before Hide, so the level-up screen can reopen this panel when it closes.
            bool wasOpen = disabler.IsDisplayed;
            disabler.Hide();
            pmc.mainMenu.cardLeveUpUI.Show(card, earnedXP, wasOpen);
            if (TutorialUI.instance != null)
            {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.CardUpgraded);
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.CardUpgraded);
            }
        }

        public void OnClosePress()
        {
            disabler.Hide();
        }
    }
}
