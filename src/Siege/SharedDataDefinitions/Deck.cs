/*
 * Holds a deck as two arrays of card ids: spells in cast-bar order and troops in priority order.
 * It offers membership checks, single-slot replacement, and an average mana cost taken from a
 * BattleRuleset. Each Swap method runs its matching CanSwap check first and only then overwrites
 * one slot in place, so the arrays never change length and a card never appears twice within one
 * array.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class Deck
    {
        public Deck()
        {

        }

        public int[] SpellCards { get; set; } // Ordered for how it appears in the cast bar
        public int[] TroopCards { get; set; } // Ordered for priority when multple cards are available

        /// <summary>
        /// Only the array matching the given type is searched. Any other type returns false.
        /// </summary>
        public bool ContainsCard(int card, CardType type)
        {
            if (type == CardType.Spell)
            {
                for (int j = 0; j < SpellCards.Length; j++)
                {
                    if (SpellCards[j] == card)
                    {
                        return true;
                    }
                }
            }

            if (type == CardType.Troop)
            {
                for (int j = 0; j < TroopCards.Length; j++)
                {
                    if (TroopCards[j] == card)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool CanSwapCardForCard(int newCard, int cardIndex)
        {
            // The card is refused if it already sits anywhere in the spell array, including the
            // target slot itself.
            for (int i = 0; i < SpellCards.Length; i++)
            {
                if (SpellCards[i] == newCard)
                {
                    return false;
                }
            }

            // The index must be below the spell count.
            if (cardIndex < SpellCards.Length)
            {
                return true;
            }

            return false;
        }

        public bool SwapCardForCard(int newCard, int cardIndex)
        {
            if (!CanSwapCardForCard(newCard, cardIndex))
            {
                return false;
            }

            // The card that was in this slot is simply dropped from the deck.
            SpellCards[cardIndex] = newCard;

            return true;
        }

        public bool CanSwapTroop(int troopCard, int troopIndex)
        {
            // Same rules as the spell check, applied to the troop array.
            for (int i = 0; i < TroopCards.Length; i++)
            {
                if (TroopCards[i] == troopCard)
                {
                    return false;
                }
            }

            if (troopIndex < TroopCards.Length)
            {
                return true;
            }

            return false;
        }

        public bool SwapTroop(int troopCard, int troopIndex)
        {
            if (!CanSwapTroop(troopCard, troopIndex))
            {
                return false;
            }

            TroopCards[troopIndex] = troopCard;

            return true;
        }

        public float AverageMana(BattleRuleset rules)
        {
            float totalMana = 0;
            int totalCards = 0;
            foreach(var card in TroopCards)
            {
                var cardRule = rules.GetCardRule(card);
                // Cards with no rule are left out of both the sum and the count.
                if (cardRule == null)
                {
                    continue;
                }

                totalMana += cardRule.ManaCost;
                totalCards += 1;
            }

            foreach (var card in SpellCards)
            {
                var cardRule = rules.GetCardRule(card);
                if (cardRule == null)
                {
                    continue;
                }

                totalMana += cardRule.ManaCost;
                totalCards += 1;
            }
            // For example, troops costing 3 and 5 plus a spell costing 4 give 12 / 3 = 4.0. If no
            // card has a rule, this is 0 / 0 and yields NaN.
            return totalMana / totalCards;
        }
    }
}
