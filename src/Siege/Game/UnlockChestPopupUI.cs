/*
 * Fills the chest popup from the chest rules and the player's chest slot, then passes the clicks
 * on its buttons to web requests. Show stores the coordinator, the slot index and three callbacks,
 * which GemsToOpen, Hide and the click handlers read later, so Show must run before any button is
 * clicked. The gold range and the card count grow linearly with the tier. The gem cost is read
 * from the slot at the client's current UTC time.
 */
using System;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Shows a chest with what it may hold; for a chest in a slot it offers to start unlocking it
    /// or to open it now for gems.
    /// </summary>
    public class UnlockChestPopupUI : MonoBehaviour
    {
        public PopupHandler disabler;
        public ChestUI chestUI;
        public TextMeshProUGUI chestNameLabel;
        public TextMeshProUGUI tierLabel;
        public TextMeshProUGUI goldRangeLabel;
        public TextMeshProUGUI cardCountLabel;
        public TextMeshProUGUI gemCostLabel;
        public Button unlockButton;
        public Button openNowButton;

        private PlayerModelCoordinator pmc;
        private int slotIndex;
        private Action onUnlock;
        private Action onOpenNow;
        private Action onClose;

        /// <summary>
        /// slotIndex is the chest slot the buttons act on; chests shown for information only
        /// (tiers, deals) show no buttons.
        /// </summary>
        public void Show(PlayerModelCoordinator pmc, string chestName, int chestId, int tier, int slotIndex, bool showUnlock = false, bool showOpenNow = false, Action onUnlock = null, Action onOpenNow = null, Action onClose = null)
        {
            this.pmc = pmc;
            this.slotIndex = slotIndex;
            this.onUnlock = onUnlock;
            this.onOpenNow = onOpenNow;
            this.onClose = onClose;

            chestNameLabel.text = chestName;
            // Tier is zero-based, so the label shows it one-based: tier 0 reads "1".
            tierLabel.text = (tier + 1).ToString();
            // A negative tier is clamped to 0 for the sprite and for the ranges below, and the
            // view returned by ReplaceChestUI replaces the stored one.
            chestUI = SpriteManager.instance.ReplaceChestUI(chestId, Math.Max(0, tier), chestUI);
            ChestContentsRarityRule rule = GameMaster.instance.MetaRuleset.GetChestById(chestId);
            // If the rules have no chest with this id, the range and count labels keep whatever
            // text they had before.
            if (rule != null)
            {
                int t = Math.Max(0, tier);
                // Example: GoldMinBase 100, GoldMinPerTier 20, GoldMaxBase 200 and GoldMaxPerTier
                // 40 at tier 2 give "140 - 280". N0 adds the current culture's group separators.
                goldRangeLabel.text = (rule.GoldMinBase + rule.GoldMinPerTier * t).ToString("N0") + " - " + (rule.GoldMaxBase + rule.GoldMaxPerTier * t).ToString("N0");
                cardCountLabel.text = "x" + (rule.CardCountBase + rule.CardCountPerTier * t).ToString("N0");
            }

            unlockButton.gameObject.SetActive(showUnlock);
            openNowButton.gameObject.SetActive(showOpenNow);
            if (showOpenNow)
            {
                // The cost is computed only when the button is shown, and only once per Show, so
                // it does not change while the popup stays open.
                gemCostLabel.text = GemsToOpen().ToString("N0");
            }
            disabler.Show();
        }

        int GemsToOpen()
        {
            ChestSlot slot = pmc.player.PlayerProgress.CurrentChests[slotIndex];
            // An empty slot (null) costs 0 gems.
            return slot != null ? slot.GemsToOpen(GameMaster.instance.MetaRuleset, pmc.player, GameMaster.instance.ClientTimeUTC()) : 0;
        }

        public void Hide()
        {
            disabler.Hide();
            if (onClose != null)
            {
                // onClose is copied and cleared before it is called, so it runs at most once per
                // Show, even if it calls Hide again.
                Action close = onClose;
                onClose = null;
                close();
            }
        }

        public void StartOpenClick()
        {
            // Hide runs first, so onClose fires before the request is sent and before onUnlock.
            Hide();
            new StartUnlockChestWebRequest().Send(slotIndex);
            if (onUnlock != null)
            {
                onUnlock();
            }
        }

        public void OpenWithGemsClick()
        {
            // The check uses the local gem count. With too few gems this popup closes, the
            // not-enough-gems popup opens and no request is sent.
            if (pmc.player.PlayerProgress.Gems < GemsToOpen())
            {
                Hide();
                NotEnoughGemsPopup.instance.ShowPopup(pmc);
                return;
            }
            Hide();
            new OpenChestWebRequest().Send(slotIndex, true);
            if (onOpenNow != null)
            {
                onOpenNow();
            }
        }
    }
}
