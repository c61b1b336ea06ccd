/*
 * Runs a deck-builder page over two fields, selectedCard and swapPending. A library press selects
 * an owned card and opens the selection panel. The Use button then sets swapPending and highlights
 * every deck card, and the next deck press asks the subclass's TrySwapCard to put the selected
 * card into that slot. Initialize rebuilds both card lists from the player's current deck and the
 * rulesets. RefreshUI hides library cards already in the deck and marks each one as found, coming
 * soon or unfound. Subclasses supply deck card creation, scrolling to the card and the swap
 * itself.
 */
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using DG.Tweening;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One page of the deck builder: the deck's cards on top and the library of the same card
    /// type below. A library card is selected, "Use" arms the swap, and the next deck card pressed
    /// is swapped out for it.
    /// </summary>
    public abstract class DeckBuildingCardTabUI : MonoBehaviour
    {
        public DeckBuildingCardUI cardPrefab;
        public RectTransform deckContainer;
        public RectTransform libraryContainer;
        public DeckBuildingUI deckBuilderUI;
        public RectTransform cardSelectionUI;
        public RectTransform cardSelectionGlow;
        public RectTransform cardSelectionUIUse;
        public float selectTweenDuration = 0.25f;
        public float selectAwakeTweenDuration = 0.2f;
        public AnimationCurve selectCardSnapEaseCurve;

        protected PlayerModelCoordinator pmc;
        protected List<DeckBuildingCardUI> deckCards = new List<DeckBuildingCardUI>();
        protected List<DeckBuildingCardUI> libraryCards = new List<DeckBuildingCardUI>();
        protected Tweener selectionScrollTween;
        /// <summary>
        /// Card id of the selected library card, not a list index; -1 when nothing is selected.
        /// </summary>
        protected int selectedCard = -1;
        /// <summary>
        /// True once Use has been pressed, so the next deck press swaps instead of opening the info
        /// panel.
        /// </summary>
        protected bool swapPending;

        protected abstract void CreateDeckCards(Deck deck, MetaRuleset metaRules, BattleRuleset battleRules);
        protected abstract void AdjustScrollToCard();
        /// <summary>
        /// Returns whether the swap happened; OnDeckPress refreshes the pressed slot only on true.
        /// </summary>
        protected abstract bool TrySwapCard(int slotIndex);

        public void Initialize(PlayerModelCoordinator pmc)
        {
            this.pmc = pmc;
            // Falls back to the nearest DeckBuildingUI above this page when the field is not
            // assigned.
            if (deckBuilderUI == null)
            {
                deckBuilderUI = GetComponentInParent<DeckBuildingUI>();
            }
            // The selection panel opens inside the library grid, below the card picked.
            if (cardSelectionUI.parent != libraryContainer)
            {
                cardSelectionUI.SetParent(libraryContainer, false);
            }

            // Old cards leave their containers at once, since the deck tabs find theirs by index.
            foreach (DeckBuildingCardUI card in deckCards)
            {
                card.transform.SetParent(null);
                Destroy(card.gameObject);
            }
            foreach (DeckBuildingCardUI card in libraryCards)
            {
                card.transform.SetParent(null);
                Destroy(card.gameObject);
            }
            deckCards.Clear();
            libraryCards.Clear();

            // CreateDeckCards must run before CreateLibraryCards, which reads its card type from
            // the first deck card.
            MetaRuleset metaRules = GameMaster.instance.MetaRuleset;
            BattleRuleset battleRules = GameMaster.instance.BattleRuleset;
            CreateDeckCards(pmc.player.Decks[pmc.player.CurrentDeck], metaRules, battleRules);
            CreateLibraryCards(metaRules, battleRules);

            // Clears any selection left over from before the rebuild; RefreshUI then sets library
            // visibility and the found marks.
            DeSelectEverything();
            RefreshUI(false);
        }

        /// <summary>
        /// The library holds every playable card of the type this page's deck holds.
        /// </summary>
        void CreateLibraryCards(MetaRuleset metaRules, BattleRuleset battleRules)
        {
            // With no deck cards, or a first card without a meta rule, the library stays empty.
            if (deckCards.Count == 0 || deckCards[0].metaCardRule == null)
            {
                return;
            }
            CardType cardType = deckCards[0].metaCardRule.CardType;
            foreach (MetaCardRule rule in metaRules.Cards)
            {
                if (rule.CardType != cardType || !metaRules.IsCardPlayable(rule.CardId))
                {
                    continue;
                }
                DeckBuildingCardUI card = Instantiate(cardPrefab);
                // Slot -1 and the Library location make a press on this card go to OnLibraryPress.
                card.Initialize(pmc, rule, battleRules.GetCardRule(rule.CardId), -1, DeckBuildingCardUI.DisplayLocation.Library);
                card.transform.SetParent(libraryContainer);
                // SetParent keeps world scale by default, which can change the local scale under a
                // scaled container, so the scale is reset to one.
                card.transform.localScale = Vector3.one;
                libraryCards.Add(card);
            }
        }

        public virtual void RefreshUI(bool refreshDeck)
        {
            Deck deck = pmc.player.Decks[pmc.player.CurrentDeck];
            List<int> upcoming = Card.GetUpcomingCards(GameMaster.instance.MetaRuleset, GameMaster.instance.ClientTimeUTC());
            foreach (DeckBuildingCardUI card in libraryCards)
            {
                // A card already in the deck is hidden, so the library only offers cards that
                // could be swapped in.
                bool inDeck = card.metaCardRule != null && deck.ContainsCard(card.cardId, card.metaCardRule.CardType);
                card.gameObject.SetActive(!inDeck);
                card.RefreshUI(card.cardId, false);
                // Ownership is checked first: an owned card shows as found even if it is also in
                // the upcoming list.
                if (pmc.player.HasCard(card.cardId))
                {
                    card.MarkCardFound();
                }
                else if (upcoming.Contains(card.cardId))
                {
                    card.MarkCardComingSoon();
                    // IndexOf cannot be -1 here because Contains was true, so the card shows a
                    // countdown.
                    card.DoComingSoonUpdate(upcoming.IndexOf(card.cardId));
                }
                else
                {
                    card.MarkCardUnfound();
                }
            }
        }

        public virtual void DeactivateCardSelectionUI()
        {
            cardSelectionUI.gameObject.SetActive(false);
        }

        public void DeSelectEverything()
        {
            selectedCard = -1;
            swapPending = false;
            foreach (DeckBuildingCardUI card in deckCards)
            {
                card.SetSelected(false);
            }
            foreach (DeckBuildingCardUI card in libraryCards)
            {
                card.SetSelected(false);
            }
            DeactivateCardSelectionUI();
        }

        public void OnLibraryPress(DeckBuildingCardUI card)
        {
            // Pressing the selected card again while no swap is armed toggles the selection off.
            if (selectedCard == card.cardId && !swapPending)
            {
                DeSelectEverything();
                return;
            }
            DeSelectEverything();

            // An unowned card cannot be used, so the press opens the info panel at level 0 instead
            // of selecting it.
            if (!pmc.player.HasCard(card.cardId))
            {
                pmc.mainMenu.infoPanel.InitializeCardUI(new PublicCard { CardId = card.cardId, Level = 0 }, false);
                return;
            }

            selectedCard = card.cardId;
            card.SetSelected(true);
            cardSelectionUI.gameObject.SetActive(true);
            cardSelectionUI.position = card.transform.position;
            cardSelectionGlow.position = card.transform.position;
            // The panel sits on the card with its glow, starts at half scale and tweens up to full
            // size.
            cardSelectionUI.localScale = Vector3.one * 0.5f;
            cardSelectionUI.DOScale(1f, selectAwakeTweenDuration).SetEase(selectCardSnapEaseCurve);
            AdjustScrollToCard();
        }

        public void OnUseButtonPress()
        {
            if (selectedCard < 0)
            {
                return;
            }
            // Arms the swap and closes the panel; the selected id stays set for OnDeckPress.
            swapPending = true;
            DeactivateCardSelectionUI();
            foreach (DeckBuildingCardUI card in deckCards)
            {
                card.SetSelected(true);
                card.contentRoot.DOPunchScale(new Vector3(0.05f, 0.05f, 0.05f), selectTweenDuration, 1, 0);
            }
            RectTransform scroll = deckBuilderUI.verticalScroll;
            // Scrolls the page back to the top, where the deck cards sit.
            scroll.DOAnchorPos(Vector2.zero, selectTweenDuration).SetEase(selectCardSnapEaseCurve);
        }

        public void OnDeckPress(DeckBuildingCardUI card, int slotIndex)
        {
            // In the swap branch the selection is cleared whether or not TrySwapCard succeeds.
            if (swapPending && selectedCard >= 0)
            {
                if (TrySwapCard(slotIndex))
                {
                    // animateChange is true, so the slot punches when it now shows the new card.
                    card.RefreshUI(selectedCard, true);
                }
                DeSelectEverything();
                return;
            }

            DeSelectEverything();
            Card owned = pmc.player.GetCardById(card.cardId, false);
            // Without a swap armed, a deck press shows the card's info at the player's level, or
            // at 0 if the player does not own it.
            pmc.mainMenu.infoPanel.InitializeCardUI(new PublicCard { CardId = card.cardId, Level = owned != null ? owned.Level : 0 }, owned != null);
        }

        public void SortCards(CardSorting sorting)
        {
            // Owned cards come first, because b is compared to a so true sorts before false. Next
            // comes mana cost ascending, or rarity descending for any other sorting. Card id
            // breaks ties, giving a total order. For example, an owned card costing 5 sorts before
            // an unowned card costing 2.
            libraryCards.Sort((a, b) =>
            {
                int found = pmc.player.HasCard(b.cardId).CompareTo(pmc.player.HasCard(a.cardId));
                if (found != 0)
                {
                    return found;
                }
                int order = 0;
                if (sorting == CardSorting.Cost)
                {
                    order = ManaCost(a).CompareTo(ManaCost(b));
                }
                else if (a.metaCardRule != null && b.metaCardRule != null)
                {
                    // When either card lacks a meta rule, order stays 0 and the card id decides.
                    order = b.metaCardRule.Rarity.CompareTo(a.metaCardRule.Rarity);
                }
                return order != 0 ? order : a.cardId.CompareTo(b.cardId);
            });
            // Child order follows the sorted list, so the container shows the cards in sorted
            // order.
            for (int i = 0; i < libraryCards.Count; i++)
            {
                libraryCards[i].transform.SetSiblingIndex(i);
            }
        }

        static int ManaCost(DeckBuildingCardUI card)
        {
            CardRule rule = GameMaster.instance.BattleRuleset.GetCardRule(card.cardId);
            // A card with no battle rule sorts as cost 0.
            return rule != null ? rule.ManaCost : 0;
        }

        public void AnimateCardSortChange()
        {
            foreach (DeckBuildingCardUI card in libraryCards)
            {
                card.contentRoot.DOPunchScale(new Vector3(0.05f, 0.05f, 0.05f), 0.2f, 1, 0);
            }
        }

        public void AnimateDeckChange()
        {
            // Each deck card starts 40 units low and rises with 0.05 s more delay per slot, so
            // slot 3 starts moving at 0.15 s.
            RefreshUI(true);
            for (int i = 0; i < deckCards.Count; i++)
            {
                deckCards[i].contentRoot.anchoredPosition = new Vector2(0, -40);
                deckCards[i].contentRoot.DOAnchorPosY(0, 0.3f).SetDelay(i * 0.05f).SetEase(Ease.OutBack);
            }
        }

        /// <summary>
        /// Scrolls the page down to the first coming-soon card of the library.
        /// </summary>
        public void AdjustScrollToComingSoon()
        {
            List<int> upcoming = Card.GetUpcomingCards(GameMaster.instance.MetaRuleset, GameMaster.instance.ClientTimeUTC());
            foreach (DeckBuildingCardUI card in libraryCards)
            {
                // Only unowned upcoming cards count, and the first one in the current library
                // order wins, so after SortCards the choice follows the sort.
                if (upcoming.Contains(card.cardId) && !pmc.player.HasCard(card.cardId))
                {
                    RectTransform scroll = deckBuilderUI.verticalScroll;
                    // The card is a child of the scroll, so its local y does not change as the
                    // scroll moves and the target is absolute. A card at local y -300 gives
                    // anchored y 300.
                    float y = -scroll.InverseTransformPoint(card.transform.position).y;
                    scroll.DOAnchorPosY(y, selectTweenDuration).SetEase(selectCardSnapEaseCurve);
                    return;
                }
            }
        }

        public DeckBuildingCardUI GetDeckCard(int cardId)
        {
            // Returns the first card with that id, or null if none matches.
            return deckCards.Find(card => card.cardId == cardId);
        }

        public DeckBuildingCardUI GetLibraryCard(int cardId)
        {
            return libraryCards.Find(card => card.cardId == cardId);
        }
    }
}
