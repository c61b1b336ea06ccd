/*
 * Fills and opens the purchase popup for one entry of the shop's chest list, then hands the buy
 * back to the shop by that same index. Show must run before OnBuyPress, because the shop and index
 * it stores are what the buy uses.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The shop's "buy this chest" popup: the chest, its name, tier and gem price.
    /// </summary>
    public class ShopChestPopup : MonoBehaviour
    {
        public PopupHandler disabler;
        public ChestUI chestUI;
        public TextMeshProUGUI chestNameLabel;
        public TextMeshProUGUI chestTierLabel;
        public TextMeshProUGUI gemCostLabel;

        private ShopUI shop;
        private int index;

        public void Show(PlayerModelCoordinator pmc, int index, ShopUI shop)
        {
            this.shop = shop;
            this.index = index;
            int chestId = shop.chestUIItems[index].chestId;
            // ReplaceChestUI's result is stored back into chestUI, so later calls work on the view
            // it returned.
            chestUI = SpriteManager.instance.ReplaceChestUI(chestId, 0, chestUI);
            chestNameLabel.text = ScriptLocalization.Get(GameMaster.instance.MetaRuleset.GetChestById(chestId).ChestName + "_Name");
            chestTierLabel.text = string.Format(ScriptLocalization.Get("TierNumber"), pmc.player.CappedDisplayTier());
            // The price comes from the player's progress rather than from the shop entry. N0 adds
            // group separators, so 1500 shows as 1,500 in an English culture.
            gemCostLabel.text = pmc.player.PlayerProgress.GetChestCost(GameMaster.instance.MetaRuleset, chestId).ToString("N0");
            disabler.Show();
        }

        public void Hide()
        {
            disabler.Hide();
        }

        public void OnBuyPress()
        {
            Hide();
            shop.PurchaseChest(index);
        }
    }
}
