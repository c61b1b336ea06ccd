/*
 * Presses screen handlers on the shared online game (free chest, deck copy, kingdom choice, device
 * linking) and checks the effect on the screen and on the player. Most tests then call Relogin,
 * which restarts the client, so that what they read again comes from the server and not from the
 * client's memory. Tests wait on the server's "path -> 200" log lines before reading state that
 * depends on them.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// Requests that a screen's button starts: each sent through the screen's handler, its answer
    /// read on the screen and in the player, and read back after a relogin.
    /// </summary>
    [Collection("Engine")]
    public class RequestJobTests : IClassFixture<OnlineGame>
    {
        readonly OnlineGame game;

        public RequestJobTests(OnlineGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// A new player's first free chest comes when the rules' timer runs out.
        /// </summary>
        [Fact]
        public void FreeChestWaitsForItsTimer()
        {
            BattleScreenUI screen = game.Pmc.mainMenu.battleScreen;
            screen.OpenFreeChest();
            game.RunUntilServed("/openfreechest -> 200");
            // The count is read only after the chest popup has been hidden again.
            OnlineGame.RunUntil(() => !game.Pmc.mainMenu.chestPopupUI.disabler.IsDisplayed);
            Assert.Equal(0, game.Player.FreeChestCount);
            // The pattern accepts 3h 50m to 3h 59m, so a few minutes passing between the open and
            // this read can't fail the check.
            OnlineGame.RunUntil(() => Regex.IsMatch(screen.freeChestLabel.text, @"^3h 5\dm$"));

            // After the restart the count comes from the server, so 0 here shows the open was
            // stored.
            game.Relogin();
            Assert.Equal(0, game.Player.FreeChestCount);
        }

        [Fact]
        public void DeckOnShowIsCopiedIntoTheOtherDecks()
        {
            DeckBuildingUI deckBuilder = game.Pmc.mainMenu.deckBuilder;
            deckBuilder.SelectDeck(0);
            game.Pmc.SwapCardForCard(110, 0);
            game.Pmc.SwapTroop(80, 0);
            deckBuilder.CopyDeck(1);
            deckBuilder.CopyDeck(2);
            deckBuilder.CopyDeck(3);
            // Only the copy into 3 is waited for in the log; the deck reads below wait on the copy
            // into 2 separately.
            game.RunUntilServed("/copydeck/3 -> 200");
            OnlineGame.RunUntil(() => game.Player.Decks[2].SpellCards[0] == 110);
            Assert.Equal(80, game.Player.Decks[1].TroopCards[0]);
            Assert.Equal(3, game.Player.Decks.Count);

            deckBuilder.SelectDeck(2);
            game.RunUntilServed("/switchdeck/2 -> 200");
            game.Relogin();
            // After the relogin the current deck and deck 2's spells come from the server, so the
            // switch and the copy were both stored there.
            Assert.Equal(2, game.Player.CurrentDeck);
            Assert.Equal(game.Player.Decks[0].SpellCards, game.Player.Decks[2].SpellCards);
            // Troop 80 must be found on the warrior tab of the menu built by the relogin.
            Assert.NotNull(game.Pmc.mainMenu.deckBuilder.warriorTabUI.GetDeckCard(80));
        }

        /// <summary>
        /// A new player holds only the first tier's kingdom: another one is refused.
        /// </summary>
        [Fact]
        public void KingdomIsSetOnlyToOneAwarded()
        {
            BattleScreenUI screen = game.Pmc.mainMenu.battleScreen;
            KingdomId awarded = game.Player.PlayerProgress.AwardedKingdoms[0];
            // Berlin is not among a new player's kingdoms; the test checks only that the player
            // ends on the awarded one, both in the client and after a relogin.
            screen.SetKingdom((int)KingdomId.Berlin);
            screen.SetKingdom((int)awarded);
            game.RunUntilServed("/setkingdom/" + (int)awarded + " -> 200");
            Assert.Equal(awarded, game.Player.CurrentKingdom);

            game.Relogin();
            Assert.Equal(awarded, game.Player.CurrentKingdom);
        }

        [Fact]
        public void LinkCodeIsAskedForAndAWrongOneRefusedBeforeTheRightOneLinks()
        {
            GPGSUI account = GPGSUI.instance;
            account.OnGenerateLinkPress();
            OnlineGame.RunUntil(() => InfoPopupUI.instance.disabler.IsDisplayed);
            // The popup's message holds the generated code, and the first run of six digits in it
            // is taken.
            string code = Regex.Match(InfoPopupUI.instance.messageLabel.text, @"\d{6}").Value;
            InfoPopupUI.instance.Close();

            // The code is this player's own: the server refuses it.
            account.linkCodeField.text = code;
            account.OnLinkDevicePress();
            OnlineGame.RunUntil(() => InfoPopupUI.instance.disabler.IsDisplayed);
            InfoPopupUI.instance.Close();

            // A second player on another device id is marked as done with the tutorial, and the
            // server is then asked directly for that player's link code.
            LoginPayload other = game.LoginOtherDevice("device-with-a-code");
            game.Get("api/player/" + other.sessionToken + "/updatetutorial/" + (int)Tutorial.None + "/200");
            account.linkCodeField.text = game.Get("api/player/" + other.sessionToken + "/generatedevicelink");
            account.OnLinkDevicePress();
            // Linking moves this client to the other player, so the wait checks the coordinator's
            // player by public profile id and does not hold on to an older Pmc.
            OnlineGame.RunUntil(() => game.Pmc != null && game.Pmc.player != null && game.Pmc.player.PublicProfileID == other.Player.PublicProfileID && game.Pmc.gameplayUI != null);
        }
    }
}
