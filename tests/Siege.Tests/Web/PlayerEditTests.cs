/*
 * Tests that drive the shared OnlineGame's player through a name change and deck edits. Each step
 * is sent through the coordinator or a request, and frames run with RunUntil until the server's
 * answer shows on the client's player. Deck steps first wait for the server's log line with a 200
 * status.
 */
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// The player's own edits, each sent through its request and taken back from the server's
    /// player.
    /// </summary>
    [Collection("Engine")]
    public class PlayerEditTests : IClassFixture<OnlineGame>
    {
        readonly OnlineGame game;

        public PlayerEditTests(OnlineGame game)
        {
            this.game = game;
        }

        [Fact]
        public void ChosenNameComesBackOnThePlayerAndIsRemembered()
        {
            game.Pmc.SetPlayerName("Webtester");
            // The name is read only after the server's reply has reached the player, and the prefs
            // key is checked after that.
            OnlineGame.RunUntil(() => game.Player.DisplayName == "Webtester");
            Assert.Equal("Webtester", PlayerPrefs.GetString("Username"));
        }

        [Fact]
        public void DecksSwitchCopyAndSwapOnTheServer()
        {
            game.Pmc.SwitchDeck(1);
            // The log wait shows the switch was answered with 200, not only applied on the client.
            game.RunUntilServed("/switchdeck/1 -> 200");
            OnlineGame.RunUntil(() => game.Player.CurrentDeck == 1);

            Deck first = game.Player.Decks[0];
            // The spells go to deck 1 in reverse order, so its first spell equals deck 0's last
            // only if the server kept the order sent.
            new CopyDeckWebRequest().Send(1, first.SpellCards.Reverse().ToList(), first.TroopCards.ToList());
            OnlineGame.RunUntil(() => game.Player.Decks[1].SpellCards[0] == first.SpellCards.Last());

            game.Pmc.SwapCardForCard(110, 0);
            game.Pmc.SwapTroop(80, 0);
            // Only the later swaptroop is waited for in the server's log; the spell swap into deck
            // 1 is asserted after it.
            game.RunUntilServed("/swaptroop/80/0 -> 200");
            OnlineGame.RunUntil(() => game.Player.Decks[1].TroopCards[0] == 80);
            Assert.Equal(110, game.Player.Decks[1].SpellCards[0]);
        }
    }
}
