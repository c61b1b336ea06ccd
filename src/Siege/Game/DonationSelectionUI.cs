/*
 * Show rebuilds the grid on every call, with one card for each owned card that has a meta rule and
 * is playable. The cards use the CardOfDay location, so their own press opens the info panel
 * rather than the deck builder. SelectCard marks one card by id. OnRequestPress sends the request
 * only after the player's next request time has passed, then hides the panel.
 */
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Picks the card to ask the clan for: the player's found cards; the request goes to the clan
    /// chat with the number the player's tier allows for the card's rarity.
    /// </summary>
    public class DonationSelectionUI : MonoBehaviour
    {
        public DeckBuildingCardUI cardPrefab;
        public RectTransform cardContainer;

        private PlayerModelCoordinator pmc;
        private readonly List<DeckBuildingCardUI> cards = new List<DeckBuildingCardUI>();
        private int selectedCard = -1;

        public void Show(PlayerModelCoordinator pmc)
        {
            this.pmc = pmc;
            // Each Show starts with no selection, so a request needs a fresh SelectCard.
            selectedCard = -1;
            foreach (DeckBuildingCardUI card in cards)
            {
                // Cards from the previous Show are destroyed before the list is refilled.
                Destroy(card.gameObject);
            }
            cards.Clear();
            foreach (Card owned in pmc.player.PlayerProgress.Cards)
            {
                MetaCardRule rule = GameMaster.instance.MetaRuleset.GetCardRule(owned.CardId);
                if (rule == null || !GameMaster.instance.MetaRuleset.IsCardPlayable(owned.CardId))
                {
                    continue;
                }
                DeckBuildingCardUI card = Instantiate(cardPrefab, cardContainer);
                card.transform.localScale = Vector3.one;
                card.Initialize(pmc, rule, GameMaster.instance.BattleRuleset.GetCardRule(owned.CardId), -1, DeckBuildingCardUI.DisplayLocation.CardOfDay);
                cards.Add(card);
            }
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SelectCard(int cardId)
        {
            selectedCard = cardId;
            foreach (DeckBuildingCardUI card in cards)
            {
                card.SetSelected(card.cardId == cardId);
            }
        }

        public void OnRequestPress()
        {
            // Without a selection, or before NextDonationRequestTime, the press does nothing.
            if (selectedCard < 0 || pmc.player.NextDonationRequestTime > GameMaster.instance.ClientTimeUTC())
            {
                return;
            }
            MetaCardRule rule = GameMaster.instance.MetaRuleset.GetCardRule(selectedCard);
            pmc.SendClanMessage(new ClanMessage
            {
                messageType = ClanMessageType.DonationRequest,
                CardRequest = selectedCard,
                TotalAllowed = RequestLimit(rule.Rarity)
            });
            Hide();
        }

        int RequestLimit(Rarity rarity)
        {
            ClanRuleset rules = GameMaster.instance.MetaRuleset.clanRuleset;
            // The tier is clamped to 0..17 to index the per-tier tables, so tier 20 reads entry
            // 17; each table needs at least 18 entries.
            int tier = Mathf.Clamp(pmc.player.PlayerProgress.Tier, 0, 17);
            switch (rarity)
            {
                case Rarity.Common: return rules.commonCardRequestLimitByTier[tier];
                case Rarity.Uncommon: return rules.uncommonCardRequestLimitByTier[tier];
                case Rarity.Rare: return rules.rareCardRequestLimitByTier[tier];
                case Rarity.Titan: return rules.titanCardRequestLimitByTier[tier];
                // Any rarity not listed above, Heroic included, reads the heroic table.
                default: return rules.heroicCardRequestLimitByTier[tier];
            }
        }
    }
}
