/*
 * Confirmation popup for buying a gold package: Show fills it with the package art, localized
 * text, and a cost colored by affordability, then plays a pop-in animation. The index passed to
 * Show picks both the sprite and the package later bought through the shop, so both lists must
 * share the same order.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
    public class PurchaseCoinsPopup : MonoBehaviour
    {
		public ShopUI shop;

        public Image goldImage;

		public TextMeshProUGUI goldCostText;

		public TextMeshProUGUI purchaseText;

		public TextMeshProUGUI rewardText;

		public PopupHandler disabler;

		public Image container;
		public AnimationCurve popInAnimCurve;
		public float popInDuration;
		public float fadeInDuration;

		public Image blackBackground;

		private int goldItemIndex;

		public void Show(GoldStoreItemId item, int cost, int goldReward, int index, bool canAfford)
		{
			goldItemIndex = index;

			goldImage.sprite = SpriteManager.instance.goldPackageSprites[index];

			// Localization keys for package names are built as the item enum's text plus "_Name".
			purchaseText.text = string.Format(ScriptLocalization.Get("GoldPurchaseConfirm"), ScriptLocalization.Get(item + "_Name"));
			rewardText.text = string.Format(ScriptLocalization.Get("GoldPurchaseConfirmAward"), goldReward.ToString("N0"));

			goldCostText.text = cost.ToString("N0");
			goldCostText.color = canAfford ? shop.canAffordColor : shop.cantAffordColor;

			// The popup restarts from a tenth of its size and from a transparent background on
			// every Show, so reopening it replays the whole animation.
			container.GetComponent<RectTransform>().localScale = new Vector3(0.1f, 0.1f, 0.1f);

			container.GetComponent<RectTransform>().DOScale(1f, popInDuration).SetEase(popInAnimCurve);

			Color color = blackBackground.color;
			color.a = 0;
			blackBackground.color = color;
			blackBackground.DOFade(0.75f, fadeInDuration).SetEase(Ease.OutQuint);

			disabler.Show();
		}

		/// <summary>
		/// Hides the popup before the purchase call.
		/// </summary>
		public void PurchaseClick()
		{
			Hide();
			shop.PurchaseGold(goldItemIndex);
		}

		public void Hide()
		{
			disabler.Hide();
		}
	}
}
