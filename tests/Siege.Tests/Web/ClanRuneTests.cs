using System;
using System.Collections.Generic;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Siege.Tests.Coordinators;
using UnityEngine.UI;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// The client against the server stand-in on a copy of data/ whose runes are chosen from the
    /// first level and whose new players hold 110 rune points.
    /// </summary>
    public sealed class ClanRuneGame : ChangedRulesGame
    {
        public ClanRuneGame() : base("meta.json", meta =>
        {
            meta["RuneUnlockLevel"] = 0;
            meta["SeasonRule"]["StartingRunePointsByTier"][0] = 110;
        })
        {
        }
    }

    /// <summary>
    /// Clan runes (ids 1 and 6 in the rules) fed with the members' rune points, in a clan another
    /// device's player founded and the player of this device joined.
    /// </summary>
    [Collection("Engine")]
    public class ClanRuneTests : IClassFixture<ClanRuneGame>, IDisposable
    {
        readonly OnlineGame game;

        public ClanRuneTests(ClanRuneGame fixture)
        {
            game = fixture.Game;
        }

        public void Dispose()
        {
            if (GameCoordinator.instance != null)
            {
                GameCoordinator.instance.LeaveBattle();
                OnlineGame.RunUntil(() => GameMaster.instance.ReadyToJoinBattle && GameCoordinator.instance == null);
            }
        }

        /// <summary>
        /// Another device's player founds a clan and the player of this device joins it; returns
        /// the founder's session.
        /// </summary>
        string FoundClanAndJoin(string device)
        {
            Clan clan;
            string token = game.FoundClan(device, device, "_International", out clan);
            game.JoinClan(clan);
            return token;
        }

        /// <summary>
        /// Two contributions of 50 from the rune popup lower the player's 110 points as each is
        /// accepted, in the popup too; then the 50 button is greyed, the 10 one still on.
        /// </summary>
        [Fact]
        public void ContributionsLowerTheContributorsPointsAndGreyTheButtonShortOfPoints()
        {
            FoundClanAndJoin("runes-contributor");
            RuneSelectionUI runes = game.Pmc.mainMenu.runeSelectionUI;
            runes.Show(false, null);
            runes.entryContainer.GetComponentsInChildren<RuneProgressEntryUI>()[0].OnRuneProgressPress();
            RuneInfoPopupUI popup = runes.runeInfoPopup;
            foreach (string left in new[] { "60", "10" })
            {
                Assert.True(popup.contributeButtons[1].interactable);
                popup.OnContributePress(1);
                OnlineGame.RunUntil(() => popup.runePointsLabel.text == left && popup.contributeButtons[0].interactable);
            }
            Assert.Equal(10, game.Player.Season.RunePoints);
            Assert.False(popup.contributeButtons[1].interactable);
            Assert.Same(popup.grayscaleMaterial, popup.contributeButtons[1].GetComponent<Image>().material);
            runes.Hide();
        }

        /// <summary>
        /// The founder's 50 points unlock clan rune 6; the player of this device, a member, selects
        /// it before a relay battle, battles with it and plays it.
        /// </summary>
        [Fact]
        public void AClanRuneTheFounderUnlockedIsSelectedAndPlayedByAMember()
        {
            string founder = FoundClanAndJoin("runes-founder");
            Assert.Contains("\"Succeeded\":true", game.Post("api/clans/sendmessage/" + founder, new Dictionary<string, string>
            {
                { "message", JsonConvert.SerializeObject(new ClanMessage { messageType = ClanMessageType.SpendRunePoints, RuneId = 6, RunePoints = 50 }) }
            }));
            OnlineGame.RunUntil(() => game.Player.IsRuneUnlocked(6));
            using (RelayOpponent opponent = new RelayOpponent(game, "runes-opponent"))
            {
                game.Pmc.mainMenu.battleScreen.StartBattle();
                RuneSelectionUI runes = game.Pmc.mainMenu.runeSelectionUI;
                runes.entryContainer.GetComponentsInChildren<RuneProgressEntryUI>()[1].OnRuneProgressPress();
                Assert.True(runes.runeInfoPopup.selectButton.gameObject.activeSelf);
                runes.runeInfoPopup.OnSelectPress();
                runes.OnBattlePress();
                OnlineGame.RunUntil(() => GameCoordinator.instance is BattleRelayGameCoordinator
                    && ((BattleRelayGameCoordinator)GameCoordinator.instance).state >= BattleRelayGameCoordinator.CoordinatorState.WaitingForOpponent);
                opponent.Join();
                OnlineGame.RunUntil(() => GameCoordinator.instance.gameSimulationContext != null && GameCoordinator.instance.gameSimulationContext.gameRunning);
                GameSimulationContext context = GameCoordinator.instance.gameSimulationContext;
                int me = 1 - opponent.index;
                Assert.Equal(6, context.playerProfiles[me].ActiveDeck.RuneId);
                OnlineGame.RunUntil(() => context.manaManager.GetPlayerManaFloat(me) >= 3);
                game.Pmc.gameplayUI.PlayRune();
                OnlineGame.RunUntil(() => context.runeFactory.runePlayed[me]);
            }
        }
    }
}
