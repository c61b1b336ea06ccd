/*
 * Drives the logged-in client of a shared OnlineGame fixture to move the device to a second
 * player. That player is made on the server through LoginOtherDevice and prepared with direct Get
 * and Post calls. Each test ends by waiting until the restarted client holds that player's
 * PublicProfileID and shows the main menu.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// Moving this device between players: by a link code, and by a sign-in that the server knows
    /// as another player's. Either ends in a restart that logs in as the chosen player.
    /// </summary>
    [Collection("Engine")]
    public class AccountTests : IClassFixture<OnlineGame>
    {
        /// <summary>
        /// One fixture instance serves the whole class, so a test starts as whichever player an
        /// earlier test in the class moved the device to.
        /// </summary>
        readonly OnlineGame game;

        public AccountTests(OnlineGame game)
        {
            this.game = game;
        }

        [Fact]
        public void LinkCodeIsShownAndAnotherPlayersCodeMovesThisDevice()
        {
            new GenerateDeviceLinkWebRequest().Send();
            OnlineGame.RunUntil(() => InfoPopupUI.instance.disabler.IsDisplayed);
            // The check only needs six digits in a row somewhere in the popup's message.
            Assert.Matches(new Regex(@"\d{6}"), InfoPopupUI.instance.messageLabel.text);

            LoginPayload other = game.LoginOtherDevice("device-to-link");
            // The code is generated under the other player's session and then sent by this client,
            // which must switch the client over to that player.
            string code = game.Get("api/player/" + other.sessionToken + "/generatedevicelink");
            new LinkDeviceWebRequest().Send(code);
            // The condition runs on every frame through the restart, so Pmc, its player and the
            // main menu are each checked for null before they are read.
            OnlineGame.RunUntil(() => game.Pmc != null && game.Pmc.player != null && game.Pmc.player.PublicProfileID == other.Player.PublicProfileID && game.Pmc.mainMenu != null);
        }

        [Fact]
        public void SignInOwnedByAnotherPlayerLetsThePlayerChooseThatOne()
        {
            LoginPayload other = game.LoginOtherDevice("signed-in-elsewhere");
            // The social ID "local-player" is moved onto the other player under GP, and that
            // player's session is then cleared. The client's next sign-in is then one the server
            // knows as the other player's.
            game.Post("api/player/" + other.sessionToken + "/movesocialidtoplayer/GP", new Dictionary<string, string> { { "socialID", "local-player" } });
            game.Get("api/clearsessiontoken/" + other.sessionToken);

            SocialManager.instance.DoSocialAuthentication();
            OnlineGame.RunUntil(() => AssociateDeviceUI.instance.disabler.IsDisplayed);
            // Slot 1 of the association screen shows the other player's name, and
            // OtherCharButtonClick chooses it before Confirm.
            Assert.Equal(other.Player.DisplayName, AssociateDeviceUI.instance.Name[1].text);
            AssociateDeviceUI.instance.OtherCharButtonClick();
            AssociateDeviceUI.instance.ConfirmButtonClick();
            OnlineGame.RunUntil(() => game.Pmc != null && game.Pmc.player != null && game.Pmc.player.PublicProfileID == other.Player.PublicProfileID && game.Pmc.mainMenu != null);
        }
    }
}
