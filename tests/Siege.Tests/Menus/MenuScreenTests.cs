/*
 * Drives the offline scene's menus through the same handler methods their buttons call, then
 * checks what each screen shows: the login name and kingdom banner on the battle screen, the
 * upgrade price against the gold actually charged, a card's release popup, and the replay share
 * window. Each test builds its own OfflineGame inside a using block, so every test starts from a
 * fresh scene. Frames are advanced with EngineLoop.Run, or with OfflineGame.RunUntil where a
 * screen must wait for time to pass.
 */
using System;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Menus
{
    /// <summary>
    /// Menu screens of an offline player that UIFactory builds, and the values they show, each
    /// driven through the screen's own handlers as its buttons call them.
    /// </summary>
    [Collection("Engine")]
    public class MenuScreenTests
    {
        [Fact]
        public void NameFromTheNameScreenAndTheChosenKingdomShowOnTheBattleScreen()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                BattleScreenUI battleScreen = offline.Menu.battleScreen;
                LoginUI login = LoginUI.instance;
                // The login screen starts hidden; Show turns its disabler object on, and a
                // successful login turns it off again.
                Assert.False(login.disabler.activeSelf);
                login.Show();
                Assert.True(login.disabler.activeSelf);
                login.usernameField.text = "Sidebyside";
                // The text is set directly, so the change handler is called by hand before the
                // button press, in the order a typed name would trigger them.
                login.ValueChanged();
                login.OnLoginButtonClick();
                Assert.False(login.disabler.activeSelf);
                Assert.Equal("Sidebyside", battleScreen.playerNameLabel.text);

                // Picks whichever of France or Egypt the player is not already in, so the banner
                // must really change: a player in France moves to Egypt, any other player to
                // France.
                KingdomId kingdom = offline.Pmc.player.CurrentKingdom == KingdomId.France ? KingdomId.Egypt : KingdomId.France;
                offline.Pmc.SetPlayerKingdom(kingdom);
                // The banner table is indexed by the KingdomId's integer value, and Assert.Same
                // requires that exact sprite object, not just an equal one.
                Assert.Same(SpriteManager.instance.kingdomBanners[(int)kingdom], battleScreen.kingdomBanner.sprite);
            }
        }

        [Fact]
        public void UpgradePriceShownIsThePriceCharged()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                MetaRuleset rules = GameMaster.instance.MetaRuleset;
                Player player = offline.Pmc.player;
                // The first spell card of the active deck, so that GetDeckCard on the spell tab
                // finds it.
                int cardId = player.Decks[player.CurrentDeck].SpellCards[0];
                Card card = player.GetCardById(cardId, false);
                // Sets the copies to exactly the count the card's rarity needs for the next
                // displayed level; for example, a card displayed at level 2 gets
                // CardLevelCounts[rarity][3] copies.
                card.Quantity = rules.CardLevelCounts[rules.GetCardRule(cardId).Rarity][card.DisplayLevel() + 1];
                // A large gold balance, so gold does not limit the upgrade here.
                player.PlayerProgress.Gold = 100000;

                offline.Menu.deckBuilder.spellTabUI.GetDeckCard(cardId).OnCardPress();
                CardInfoPanelUI infoPanel = offline.Menu.infoPanel;
                Assert.True(infoPanel.upgradeButton.interactable);
                // The label is formatted with thousands separators, so it is parsed with
                // AllowThousands; "1,000" reads as 1000 under a culture that uses commas.
                int shown = int.Parse(infoPanel.upgradeCostLabel.text, System.Globalization.NumberStyles.AllowThousands);
                int level = card.Level;
                infoPanel.UpgradeCard();
                // Re-reads the card through the player and expects exactly one level gained.
                Assert.Equal(level + 1, player.GetCardById(cardId, false).Level);
                // The gold drop must equal the shown price exactly, which ties the label to the
                // actual charge.
                Assert.Equal(100000 - shown, player.PlayerProgress.Gold);
            }
        }

        /// <summary>
        /// A card still to come shows on the tier ladder; once its release date passes the
        /// release popup shows it.
        /// </summary>
        [Fact]
        public void CardReleasedWhileTheLadderIsOpenShowsTheReleasePopup()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                MetaRuleset rules = GameMaster.instance.MetaRuleset;
                Player player = offline.Pmc.player;
                Deck deck = player.Decks[player.CurrentDeck];
                // The first rule card that is playable and not in the current deck, so removing it
                // from the collection leaves the deck untouched.
                MetaCardRule upcoming = rules.Cards.Find(card => rules.IsCardPlayable(card.CardId) && !deck.ContainsCard(card.CardId, card.CardType));
                // Removing every owned copy makes the card one the player lacks.
                player.PlayerProgress.Cards.RemoveAll(card => card.CardId == upcoming.CardId);
                // Release is set one second away, so the card is still upcoming when the ladder
                // opens and passes its date during the RunUntil below.
                upcoming.ReleaseDate = DateTime.UtcNow.AddSeconds(1);
                offline.Menu.tierUI.Show(offline.Pmc);
                EngineLoop.Run(5);
                CardReleasePopup popup = CardReleasePopup.instance;
                // Five frames in, still before the release time, the popup must not be showing.
                Assert.False(popup.disabler.IsDisplayed);

                OfflineGame.RunUntil(() => popup.disabler.IsDisplayed);
                Assert.Equal(upcoming.CardId, popup.newCard.cardId);
                popup.Hide();
                // The check waits 60 frames after Hide, so it reads the state once the popup has
                // finished closing.
                EngineLoop.Run(60);
                Assert.False(popup.disabler.IsDisplayed);
            }
        }

        [Fact]
        public void ReplaySharePopupOpensItsWindow()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                ReplayUI replays = offline.Menu.battleScreen.replayPopup;
                replays.ShowSharePopup(0);
                EngineLoop.Run(20);
                Assert.True(replays.shareReplayPopup.activeSelf);
                // The window's first child is expected at unit scale by now, so any scaling
                // applied while opening has completed.
                Assert.Equal(Vector3.one, replays.shareReplayPopup.transform.GetChild(0).localScale);
                replays.HideSharePopup();
                Assert.False(replays.shareReplayPopup.activeSelf);
            }
        }
    }
}
