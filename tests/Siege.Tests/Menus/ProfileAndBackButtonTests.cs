/*
 * Runs an OnlineGame already logged in to the menu and drives two paths. In the first, a
 * leaderboard row for a second account opens that account's profile, and a card in the profile's
 * deck opens the info panel. In the second, the Escape key closes stacked screens one at a time.
 * LoginOtherDevice creates the second account whose profile is shown, and OnlineGame.RunUntil runs
 * frames until the fetched rows and the profile appear.
 */
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Web;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Menus
{
    /// <summary>
    /// Another player's profile reached from the leaderboard, and the back key, in the menu of a
    /// player logged in against the server stand-in.
    /// </summary>
    [Collection("Engine")]
    public class ProfileAndBackButtonTests
    {
        [Fact]
        public void LeaderboardRowOpensThatPlayersProfileWithItsDeckAndACardItsInfo()
        {
            using (OnlineGame game = new OnlineGame())
            {
                Player other = game.LoginOtherDevice("profile-owner").Player;
                MainMenuUI menu = game.Pmc.mainMenu;
                LeaderboardUI leaderboard = menu.battleScreen.leaderboardUI;
                menu.battleScreen.OpenLeaderboard();
                leaderboard.OnTabPress(1);
                // Rows arrive over several frames, so frames run until one carries the other
                // account's display name.
                OnlineGame.RunUntil(() => leaderboard.GetComponentsInChildren<LeaderboardEntryUI>().Any(row => row.nameLabel.text == other.DisplayName));
                leaderboard.GetComponentsInChildren<LeaderboardEntryUI>().First(row => row.nameLabel.text == other.DisplayName).OnEntryPress();
                PlayerProfileUI profile = menu.playerProfileUI;
                OnlineGame.RunUntil(() => profile.disabler.IsDisplayed);

                Deck deck = other.Decks[other.CurrentDeck];
                // Inactive slots are left out, so the count compares only the cards actually
                // displayed.
                ProfileCardUI[] shown = profile.deckCards.Where(card => card.gameObject.activeSelf).ToArray();
                // The profile must show the whole deck: every spell card plus every troop card.
                Assert.Equal(deck.SpellCards.Length + deck.TroopCards.Length, shown.Length);
                // The first shown slot is expected to be the deck's first spell card, as the
                // cardId check confirms.
                shown[0].OnClick();
                Assert.True(menu.infoPanel.disabler.IsDisplayed);
                Assert.Equal(deck.SpellCards[0], menu.infoPanel.cardId);
            }
        }

        [Fact]
        public void BackKeyClosesTheTopScreenOnePerPress()
        {
            using (OnlineGame game = new OnlineGame())
            {
                MainMenuUI menu = game.Pmc.mainMenu;
                LeaderboardUI leaderboard = menu.battleScreen.leaderboardUI;
                menu.battleScreen.OpenLeaderboard();
                // The ladder opens on top of the leaderboard, giving two stacked screens; five
                // frames let both settle.
                menu.tierUI.Show(game.Pmc);
                EngineLoop.Run(5);

                PressBack();
                // The first press closes only the ladder and leaves the leaderboard beneath it
                // open.
                Assert.False(menu.tierUI.disabler.IsDisplayed);
                Assert.True(leaderboard.disabler.IsDisplayed);
                PressBack();
                Assert.False(leaderboard.disabler.IsDisplayed);
            }
        }

        /// <summary>
        /// A press as a device makes one: the key is down for a few frames.
        /// </summary>
        static void PressBack()
        {
            // The key is held for three frames, then released for one, so the menu sees a single
            // down-and-up rather than a repeat.
            Input.SetKey(KeyCode.Escape, true);
            EngineLoop.Run(3);
            Input.SetKey(KeyCode.Escape, false);
            EngineLoop.Run(1);
        }
    }
}
