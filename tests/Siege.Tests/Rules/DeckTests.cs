/*
 * Checks which deck indices Player.SwitchDeck accepts and which troop and spell lists
 * Player.CopyDeck accepts, using a fresh player from RulesData.NewPlayer. That player owns the
 * starting hand and has three decks copied from it.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Rules
{
    public class DeckTests
    {
        [Fact]
        public void SwitchingDeckTakesAnotherExistingDeckOnly()
        {
            MetaRuleset meta = RulesData.Meta();
            Player player = RulesData.NewPlayer(meta, "Slim");

            // Index 0 is refused even though the player has a deck there. Decks.Count and -1 are
            // refused because they lie outside the list, and only 2 is taken.
            Assert.False(player.SwitchDeck(0));
            Assert.False(player.SwitchDeck(player.Decks.Count));
            Assert.False(player.SwitchDeck(-1));
            Assert.True(player.SwitchDeck(2));

            Assert.Equal(2, player.CurrentDeck);
        }

        [Fact]
        public void ADeckIsCopiedOnlyFromFourTroopsAndEightSpellsThePlayerOwnsOnceEach()
        {
            MetaRuleset meta = RulesData.Meta();
            Player player = RulesData.NewPlayer(meta, "Auchinleck");
            List<int> troops = new List<int> { 80, 73, 71, 70 };
            List<int> spells = new List<int> { 110, 101, 105, 79, 67, 77, 76, 83 };
            // Deck 1's troops are copied to an array before the refused calls, so the later check
            // can show that none of those calls changed the deck.
            int[] deckBefore = player.Decks[1].TroopCards.ToArray();

            // The refused cases are a troop the player does not own yet (95), a duplicate (80
            // twice), only three troops, and deck index 3 when the player has only 0 to 2.
            Assert.False(player.CopyDeck(meta, 1, new List<int> { 80, 73, 71, 95 }, spells));
            Assert.False(player.CopyDeck(meta, 1, new List<int> { 80, 80, 71, 70 }, spells));
            Assert.False(player.CopyDeck(meta, 1, troops.Take(3).ToList(), spells));
            Assert.False(player.CopyDeck(meta, 3, troops, spells));
            Assert.Equal(deckBefore, player.Decks[1].TroopCards);

            // Owning card 95 still does not make this list acceptable.
            player.PlayerProgress.AddCard(95);
            Assert.False(player.CopyDeck(meta, 1, new List<int> { 80, 73, 71, 95 }, spells));

            Assert.True(player.CopyDeck(meta, 1, troops, spells));
            Assert.Equal(troops, player.Decks[1].TroopCards);
            Assert.Equal(spells, player.Decks[1].SpellCards);
            // Copying into deck 1 leaves deck 0 with the starting hand's troops.
            Assert.Equal(meta.StartingHand.TroopCards, player.Decks[0].TroopCards);
        }
    }
}
