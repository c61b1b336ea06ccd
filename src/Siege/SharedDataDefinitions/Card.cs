/*
 * Tracks how many of one card a player holds, its zero-based level and its total received, and
 * derives upgrade eligibility and progress-bar value and text from a MetaRuleset. Each derived
 * value looks up the card's rarity with GetCardRule and reads
 * CardLevelCounts[rarity][DisplayLevel() + 1]. A displayed level of 20 is the cap: it blocks
 * upgrades and pins the progress bar to full. A static helper lists the ids of cards released
 * after a given time, sorted by release date and filtered by card type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class Card
    {
        private const float normalSizeThreshold = 1.1f;
        private const float largeSizeThreshold = 2.1f;

        public int CardId { get; set; }
        public int Quantity { get; set; }
        public int Level { get; set; }
        public int TotalReceived { get; set; }

        public Card()
        {

        }

        // This is just for the displayed level as well in the collection - it starts at 1 instead of 0 because the displayed text starts at level 1.
        public int DisplayLevel()
        {
            return Level + 1;
        }

        // This returns whether the card is at max level in the current ruleset
        public bool IsMaxLevel()
        {
            // The cap is display level 20, which is stored Level 19.
            if (DisplayLevel() == 20)
            {
                return true;
            }

            return false;
        }

        public bool CanUpgrade(MetaRuleset rules)
        {
            if (IsMaxLevel())
            {
                return false;
            }

            MetaCardRule cardRule = rules.GetCardRule(CardId);
            // For example, Level 3 gives display level 4, so this reads
            // CardLevelCounts[rarity][5].
            int nextLevelCardsNeeded = rules.CardLevelCounts[cardRule.Rarity][DisplayLevel() + 1];
            // Holding exactly the required count is enough to upgrade.
            if (Quantity < nextLevelCardsNeeded)
            {
                return false;
            }

            return true;
        }

        public float ProgressBarValue(MetaRuleset rules)
        {
            return ProgressBarValue(rules, Quantity);
        }


        public float ProgressBarValue(MetaRuleset rules, int count)
        {
            // At the cap the bar is full whatever count is passed.
            if(DisplayLevel() == 20)
            {
                return 1.0f;
            }
            MetaCardRule cardRule = rules.GetCardRule(CardId);
            int nextLevelCardsNeeded = rules.CardLevelCounts[cardRule.Rarity][DisplayLevel() + 1];

            // For example, 5 held with 10 needed gives 0.5. Values above 1 are not clamped. Float
            // division means a zero requirement gives infinity, not an exception.
            return count/((float)nextLevelCardsNeeded);
        }

        public string ProgressBarDisplayText(MetaRuleset rules)
        {
            return ProgressBarDisplayText(rules, Quantity);
        }

        public string ProgressBarDisplayText(MetaRuleset rules, int count)
        {
            if (DisplayLevel() == 20)
            {
                // At the cap the text is the localized "MaxedOut" string followed by the count in
                // parentheses.
                return I2.Loc.ScriptLocalization.Get("MaxedOut") + " (" + count + ")";
            }
            MetaCardRule cardRule = rules.GetCardRule(CardId);
            int nextLevelCardsNeeded = rules.CardLevelCounts[cardRule.Rarity][DisplayLevel() + 1];
            // For example, "5/10".
            return count + "/" + nextLevelCardsNeeded;
        }

        public static List<int> GetUpcomingCards(MetaRuleset ruleset, System.DateTime utcTime, CardType cardType = CardType.Unknown)
        {
            List<int> nextCards = new List<int>();
            // GetRange copies the list, so the sort below does not reorder ruleset.Cards.
            List<MetaCardRule> upcomingCards = ruleset.Cards.GetRange(0, ruleset.Cards.Count);
            upcomingCards.Sort(delegate (MetaCardRule a, MetaCardRule b)
            {
                // Sorts by ascending release date. List.Sort is not stable, so cards with equal
                // dates may come out in any order.
                return a.ReleaseDate.CompareTo(b.ReleaseDate);
            });

            foreach (var card in upcomingCards)
            {
                // Asking for Unplayable skips every card, so the result is empty.
                if (cardType == CardType.Unplayable) // Right now we do not have an option to show any non playable cards
                {
                    continue;
                }

                // Any turns off type filtering. The default, Unknown, keeps only cards whose type
                // is Unknown.
                if (cardType != CardType.Any)
                {
                    if (card.CardType != cardType)
                    {
                        continue;
                    }
                }

                // Only releases strictly later than utcTime count as upcoming.
                if (card.ReleaseDate > utcTime)
                {
                    nextCards.Add(card.CardId);
                }
            }

            return nextCards;
        }
    }
}
