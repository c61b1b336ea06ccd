/*
 * Shows the result of a card upgrade and, on close, can rebuild the info panel for the same card
 * from the player's current data. Show records the card id and whether the panel was open.
 * CloseWindow reads both, fires tutorial events and runs any main menu refresh held back by
 * levelUpPending.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Celebrates a card upgrade: the card at its new level and the experience earned. Closing
    /// returns to the info panel when it was open before.
    /// </summary>
    public class CardLevelUpUI : MonoBehaviour
    {
        public PopupHandler disabler;
        public DeckBuildingCardUI cardDisplay;
        public TextMeshProUGUI levelLabel;
        public TextMeshProUGUI xpLabel;

        public bool infoWasOpen { get; set; }

        private int cardId;

        public void Show(Card card, int earnedXP, bool infoWasOpen)
        {
            this.infoWasOpen = infoWasOpen;
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            // With no card passed, the id falls back to the card currently held by the info panel.
            cardId = card != null ? card.CardId : pmc.mainMenu.infoPanel.cardId;
            Card upgraded = pmc.player.GetCardById(cardId, false);
            cardDisplay.SetPMC(pmc);
            cardDisplay.RefreshUI(cardId, true);
            // The level comes from the player's stored copy, not from the card argument. The label
            // is blank if no copy is found.
            levelLabel.text = upgraded != null ? upgraded.DisplayLevel().ToString() : string.Empty;
            xpLabel.text = "+" + earnedXP.ToString("N0");
            disabler.Show();
        }

        public void CloseWindow()
        {
            // Returns early when already hidden, so a repeated close neither reopens the info
            // panel nor fires the tutorial events again.
            if (!disabler.IsDisplayed)
            {
                return;
            }
            disabler.Hide();
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            if (infoWasOpen)
            {
                Card card = pmc.player.GetCardById(cardId, false);
                // A card the player does not hold reopens the panel as unowned at level 0.
                pmc.mainMenu.infoPanel.InitializeCardUI(new PublicCard { CardId = cardId, Level = card != null ? card.Level : 0 }, card != null);
            }
            if (TutorialUI.instance != null)
            {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.CardUpgradeUIClosed);
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.CardUpgradeUIClosed);
            }
            if (pmc.mainMenu.levelUpPending)
            {
                pmc.mainMenu.levelUpPending = false;
                pmc.mainMenu.RefreshUIs();
            }
        }
    }
}
