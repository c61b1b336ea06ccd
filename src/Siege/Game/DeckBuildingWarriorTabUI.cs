/*
 * Troop page of deck building, mirroring the spell tab: it builds and refreshes the current deck's
 * troop slots, scrolls so a selected card's panel fits, and sends swaps to the coordinator's troop
 * swap.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using DG.Tweening;

namespace Dalvodor.Siege.Game
{
	public class DeckBuildingWarriorTabUI : DeckBuildingCardTabUI
	{
		protected override void CreateDeckCards(Deck deck, MetaRuleset metaRules, BattleRuleset battleRules)
		{
			// Troop slots are created in TroopCards order, each keeping its slot index i.
			for (int i = 0; i < deck.TroopCards.Length; i++)
			{
				int cardInfo = deck.TroopCards[i];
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
				for (int i = 0; i < deck.TroopCards.Length; i++)
				{
					int cardInfo = deck.TroopCards[i];
					// Child i of deckContainer is taken as the card for troop slot i.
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
			// Same 190 margin rule as the spell tab: a negative delta scrolls the content up by
			// -delta, relative to its current position.
			float delta = rect.parent.InverseTransformPoint(cardSelectionUI.transform.position).y - cardSelectionUI.rect.height - 190;
			if (delta < 0)
			{
				selectionScrollTween = DOTween.To(()=> rect.anchoredPosition, x=> rect.anchoredPosition = x, new Vector2(rect.anchoredPosition.x, -delta), selectTweenDuration).SetEase(selectCardSnapEaseCurve).SetRelative();
				selectionScrollTween.Play();
			}
		}

		protected override bool TrySwapCard(int slotIndex)
		{
			// Returns true whatever the coordinator does.
			pmc.SwapTroop(selectedCard, slotIndex);
			return true;
		}
	}
}
