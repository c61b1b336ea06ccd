/*
 * Fills a profile popup from a PlayerProfile and opens it through its PopupHandler; Hide closes it
 * again. Counts use group separators, and a profile without a clan shows the localized no-clan
 * text. The deck shown is the profile's spell cards followed by its troop cards, placed on a fixed
 * row of card slots.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Another player's public profile: name, clan, level, tier, record and current deck.
    /// </summary>
    public class PlayerProfileUI : MonoBehaviour
    {
        public PopupHandler disabler;
        public TextMeshProUGUI nameLabel;
        public TextMeshProUGUI idLabel;
        public TextMeshProUGUI clanLabel;
        public TextMeshProUGUI levelLabel;
        public TextMeshProUGUI tierLabel;
        public TextMeshProUGUI victoryPointsLabel;
        public TextMeshProUGUI winsLabel;
        public TextMeshProUGUI lossesLabel;
        public TextMeshProUGUI cardsFoundLabel;
        public ProfileCardUI[] deckCards;

        public void Show(PlayerProfile profile)
        {
            nameLabel.text = profile.GetDisplayName();
            idLabel.text = profile.PlayerIDHash;
            clanLabel.text = string.IsNullOrEmpty(profile.ClanName) ? ScriptLocalization.Get("NoClan") : profile.ClanName;
            levelLabel.text = profile.DisplayLevel().ToString();
            // The localized TierNumber string is used as a format string, with the tier as
            // argument 0.
            tierLabel.text = string.Format(ScriptLocalization.Get("TierNumber"), profile.DisplayTier());
            // With "N0", 12345 shows as "12,345" under an en-US culture.
            victoryPointsLabel.text = profile.VictoryPoints.ToString("N0");
            winsLabel.text = profile.Wins.ToString("N0");
            lossesLabel.text = profile.Losses.ToString("N0");
            cardsFoundLabel.text = profile.CardsFound.ToString("N0");

            // Spells come before troops, and a null list is skipped rather than added.
            var cards = new System.Collections.Generic.List<PublicCard>();
            if (profile.ActiveDeck != null)
            {
                if (profile.ActiveDeck.SpellCards != null)
                {
                    cards.AddRange(profile.ActiveDeck.SpellCards);
                }
                if (profile.ActiveDeck.TroopCards != null)
                {
                    cards.AddRange(profile.ActiveDeck.TroopCards);
                }
            }
            for (int i = 0; i < deckCards.Length; i++)
            {
                // For example, with 8 slots and 6 cards the last 2 slots are hidden. Cards beyond
                // the number of slots are not shown.
                deckCards[i].gameObject.SetActive(i < cards.Count);
                if (i < cards.Count)
                {
                    // Each slot gets both the card's level and the profile owner's level.
                    deckCards[i].Initialize(GameMaster.instance.pmc, cards[i].CardId, cards[i].Level, profile.Level);
                }
            }
            // The popup opens only after every field is filled.
            disabler.Show();
        }

        public void Hide()
        {
            disabler.Hide();
        }
    }
}
