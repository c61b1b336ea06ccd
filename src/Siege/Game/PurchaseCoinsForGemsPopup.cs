/*
 * Confirms spending gems on a coin purchase, runs the caller's action on confirm and otherwise
 * redirects to the not-enough-gems popup. ShowPopup must be called first, since it stores the
 * cost, callback and coordinator that the button handler reads.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using Dalvodor.Siege.SharedDataDefinitions;
using System;

namespace Dalvodor.Siege.Game
{
	public class PurchaseCoinsForGemsPopup : MonoBehaviour
	{
		public static PurchaseCoinsForGemsPopup instance;

		public PopupHandler disabler;

		public TextMeshProUGUI gemsText;

		public Action callbackAction;

		private PlayerModelCoordinator pmc;

		private int gemsRequired;

		private void Awake()
		{
			instance = this;
		}

		public void ShowPopup(int gems, Action okayAction, PlayerModelCoordinator coordinator)
		{
			gemsRequired = gems;
			pmc = coordinator;

			gemsText.text = gems.ToString("N0");
			callbackAction = okayAction;

			// Colors the price against the player's current gem balance at the moment the popup
			// opens.
			gemsText.color = pmc.player.PlayerProgress.Gems < gemsRequired ? ShopUI.instance.cantAffordColor : ShopUI.instance.canAffordColor;

			disabler.Show();
		}

		public void UseGemsButtonClick()
		{
			// A nonzero YellowSun count lets the purchase go ahead even when gems are short.
			if (pmc.player.PlayerProgress.Gems < gemsRequired && pmc.player.StoreContents.YellowSun == 0)
			{
				NotEnoughGemsPopup.instance.ShowPopup(pmc);
			}
			else
			{
				// The callback runs before the popup closes.
				callbackAction();
				CloseWindow();
			}
		}

		public void CloseWindow()
		{
			if (disabler.IsDisplayed)
			{
				disabler.Hide();
			}
		}
	}
}
