/*
 * Spell page of deck building: it builds, refreshes and swaps the current deck's spell slots,
 * scrolls the page so a selected card's panel fits, and resets the panel's grid padding on close.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using DG.Tweening;

namespace Dalvodor.Siege.Game
{
	public class DeckBuildingSpellTabUI : DeckBuildingCardTabUI
	{
		protected override void CreateDeckCards(Deck deck, MetaRuleset metaRules, BattleRuleset battleRules)
		{
			// One card per spell slot, keeping slot index i, added to deckContainer and deckCards
			// in slot order.
			for (int i = 0; i < deck.SpellCards.Length; i++)
			{
				int cardInfo = deck.SpellCards[i];
				MetaCardRule metaRule = metaRules.GetCardRule(cardInfo);
				CardRule rule = battleRules.GetCardRule(cardInfo);
				DeckBuildingCardUI card = GameObject.Instantiate(cardPrefab);
				card.Initialize(pmc, metaRule, rule, i, DeckBuildingCardUI.DisplayLocation.Deck);
				card.transform.SetParent(deckContainer);
				card.transform.localScale = Vector3.one;
				deckCards.Add(card);
			}
		}

		public override void RefreshUI(bool refreshDeck)
		{
			Deck deck = pmc.player.Decks[pmc.player.CurrentDeck];
			if (refreshDeck)
			{
				for (int i = 0; i < deck.SpellCards.Length; i++)
				{
					int cardInfo = deck.SpellCards[i];
					// Assumes the container's children line up with SpellCards slot by slot.
					DeckBuildingCardUI card = deckContainer.GetChild(i).GetComponent<DeckBuildingCardUI>();
					card.RefreshUI(cardInfo, false);
				}
			}
			base.RefreshUI(refreshDeck);			
		}

		protected override void AdjustScrollToCard()
		{
			RectTransform rect = deckBuilderUI.verticalScroll;
			if (selectionScrollTween != null)
				selectionScrollTween.Kill();
			// The panel's y in the scroll parent's space, less its height and a 190 margin: y 100
			// and height 250 give -340, so the content scrolls up 340 from where it is.
			float delta = rect.parent.InverseTransformPoint(cardSelectionUI.transform.position).y - cardSelectionUI.rect.height - 190;
			if (delta < 0)
			{
				selectionScrollTween = DOTween.To(()=> rect.anchoredPosition, x=> rect.anchoredPosition = x, new Vector2(0, -delta), selectTweenDuration).SetEase(selectCardSnapEaseCurve).SetRelative();
				selectionScrollTween.Play();
			}
		}

		protected override bool TrySwapCard(int slotIndex)
		{
			// Always reports success; the coordinator performs the swap.
			pmc.SwapCardForCard(selectedCard, slotIndex);
			return true;
		}

		public override void DeactivateCardSelectionUI()
		{
			cardSelectionUI.gameObject.SetActive(false);
			// Closing the panel also sets the grid's bottom padding back to 25.
			cardSelectionUI.parent.GetComponent<UnityEngine.UI.GridLayoutGroup>().padding.bottom = 25;
		}
	}
}
