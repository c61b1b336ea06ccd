/*
 * Drives an offline player's menu work by calling the same handlers the screens' buttons call, and
 * steps the engine with EngineLoop.Run or OfflineGame.RunUntil between actions so animations and
 * page moves finish before state is read. Each test builds its own OfflineGame in a using block
 * and checks both UI state and the Player model behind it. Where a screen normally waits for a
 * server answer, the test hands it one directly, such as a leaderboard JArray or a ChestReward, to
 * show how the screen presents it. The deck test also reads back the stored player model to check
 * that edits were saved.
 */
using System;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Start;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Menus
{
    /// <summary>
    /// The menu jobs of an offline player, each driven through the screen's own handlers as its
    /// buttons call them.
    /// </summary>
    [Collection("Engine")]
    public class MenuJobTests
    {
        [Fact]
        public void MenuReachesEveryPageAndHonoursTheScrollLock()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                MainMenuUI menu = offline.Menu;
                // The menu is expected to open on the battle page.
                Assert.Equal(MainMenuUI.BattlePage, menu.currentTierPage);
                // The list order matters: the loop asserts that the action at index i lands on
                // page i, so Shop is 0, DeckBuilding 1, Battle 2, Clan 3 and Challenges 4.
                Action[] scrolls =
                {
                    () => menu.ScrollToShopPage(false),
                    menu.ScrollToDeckBuildingPage,
                    menu.ScrollToBattlePage,
                    menu.ScrollToClanPage,
                    menu.ScrollToChallengesPage
                };
                for (int page = 0; page < scrolls.Length; page++)
                {
                    scrolls[page]();
                    // Thirty steps let the page slide finish before its position is read.
                    EngineLoop.Run(30);
                    Assert.Equal(page, menu.currentTierPage);
                    // The container moves left one page width per index, so page 3 sits at -3 *
                    // pageWidth, compared to 3 decimal places.
                    Assert.Equal(-page * menu.pageWidth, menu.pageContainer.anchoredPosition.x, 3);
                    for (int button = 0; button < menu.pageButtons.Length; button++)
                    {
                        // Exactly one highlight may be on: the one on the current page's button.
                        Assert.Equal(button == page, menu.pageButtons[button].selectionHighlight.gameObject.activeSelf);
                    }
                }

                // Two screens hold the lock; it opens only once both let go.
                menu.SetScrollLock(true, -20);
                // After the loop the menu is on the Challenges page. Releasing only the -30 hold
                // leaves -20 holding the lock, so the Shop press is expected to leave the page
                // unchanged.
                menu.SetScrollLock(true, -30);
                menu.SetScrollLock(false, -30);
                menu.OnPageButtonPress(MainMenuUI.ShopPage);
                EngineLoop.Run(30);
                Assert.Equal(MainMenuUI.ChallengesPage, menu.currentTierPage);
                menu.SetScrollLock(false, -20);
                menu.OnPageButtonPress(MainMenuUI.ShopPage);
                EngineLoop.Run(30);
                // Position 0 is the Shop page, index 0, which shows that the press went through
                // once the last hold was released.
                Assert.Equal(0f, menu.pageContainer.anchoredPosition.x, 3);
            }
        }

        [Fact]
        public void DeckPageSwitchesDecksAndSwapsCards()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                DeckBuildingUI deckBuilder = offline.Menu.deckBuilder;
                Player player = offline.Pmc.player;
                // The array is cloned so that the later equality check proves deck 0 was not
                // changed, rather than comparing an array with itself.
                int[] firstDeckSpells = (int[])player.Decks[0].SpellCards.Clone();
                offline.Menu.ScrollToDeckBuildingPage();
                // SelectDeck switches the player's CurrentDeck as well as the page.
                deckBuilder.SelectDeck(1);
                EngineLoop.Run(30);
                Assert.Equal(1, player.CurrentDeck);

                // A spell the player owns but the deck lacks: tap it in the library, tap Use,
                // then tap the deck's first spell.
                int oldSpell = player.Decks[1].SpellCards[0];
                int newSpell = 110;
                DeckBuildingCardUI library = deckBuilder.spellTabUI.GetLibraryCard(newSpell);
                Assert.True(library.gameObject.activeSelf);
                // The swap takes three presses in this order: pick the library card, press Use,
                // then press the deck card it replaces.
                library.OnCardPress();
                deckBuilder.spellTabUI.OnUseButtonPress();
                deckBuilder.spellTabUI.GetDeckCard(oldSpell).OnCardPress();
                EngineLoop.Run(30);

                // The new spell takes the old one's slot, index 0, while deck 0 keeps its original
                // spells.
                Assert.Equal(newSpell, player.Decks[1].SpellCards[0]);
                Assert.Equal(firstDeckSpells, player.Decks[0].SpellCards);
                Assert.NotNull(deckBuilder.spellTabUI.GetDeckCard(newSpell));
                Assert.Null(deckBuilder.spellTabUI.GetDeckCard(oldSpell));
                // The library hides the card now in the deck and shows the one that was taken out.
                Assert.False(library.gameObject.activeSelf);
                Assert.True(deckBuilder.spellTabUI.GetLibraryCard(oldSpell).gameObject.activeSelf);

                // The same on the troop page.
                deckBuilder.ShowUnitScreen(true);
                int oldTroop = player.Decks[1].TroopCards[2];
                deckBuilder.warriorTabUI.GetLibraryCard(80).OnCardPress();
                deckBuilder.warriorTabUI.OnUseButtonPress();
                deckBuilder.warriorTabUI.GetDeckCard(oldTroop).OnCardPress();
                EngineLoop.Run(30);
                Assert.Equal(80, player.Decks[1].TroopCards[2]);
                Assert.NotNull(deckBuilder.warriorTabUI.GetDeckCard(80));

                // Back on the first deck the page shows that deck's cards again.
                deckBuilder.SelectDeck(0);
                EngineLoop.Run(30);
                Assert.NotNull(deckBuilder.spellTabUI.GetDeckCard(oldSpell));
                Assert.Null(deckBuilder.spellTabUI.GetDeckCard(newSpell));
                Assert.True(library.gameObject.activeSelf);

                // Reading through DemoPlayerModelProvider checks that the swaps reached the stored
                // model, not just the live Player.
                Player saved = offline.Pmc.GetComponent<DemoPlayerModelProvider>().GetPlayerModel(0);
                Assert.Equal(newSpell, saved.Decks[1].SpellCards[0]);
                Assert.Equal(80, saved.Decks[1].TroopCards[2]);
            }
        }

        [Fact]
        public void TrainerFightWaitsForRuneSelectionAndTakesTheChosenRune()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                BattleScenes.Register();
                MetaRuleset rules = GameMaster.instance.MetaRuleset;
                // Setting the level to RuneUnlockLevel makes the trainer fight stop at rune
                // selection first.
                offline.Pmc.player.PlayerProgress.Level = rules.RuneUnlockLevel;
                RuneSelectionUI runeSelection = offline.Menu.runeSelectionUI;
                offline.Menu.deckBuilder.FightTrainer();
                EngineLoop.Run(5);
                // While the rune screen waits, the fight is only pending: no
                // TrainerGameCoordinator exists yet.
                Assert.True(DeckBuildingUI.PlayTrainerPending);
                Assert.True(runeSelection.disabler.IsDisplayed);
                Assert.Null(GameCoordinator.instance as TrainerGameCoordinator);
                RuneProgressEntryUI[] entries = runeSelection.entryContainer.GetComponentsInChildren<RuneProgressEntryUI>();
                // The rune screen is expected to show one entry per rune of the season rule.
                Assert.Equal(rules.SeasonRule.RuneInfo.Length, entries.Length);

                // Tap the second rune, Select in its info popup, then Battle.
                SeasonRuneInfo chosen = rules.SeasonRule.RuneInfo[1];
                entries[1].OnRuneProgressPress();
                Assert.True(runeSelection.runeInfoPopup.selectButton.gameObject.activeSelf);
                // Select stores the rune ID on the Pmc and moves the selected glow from the first
                // entry to the tapped one.
                runeSelection.runeInfoPopup.OnSelectPress();
                Assert.Equal(chosen.RuneId, offline.Pmc.selectedRuneId);
                Assert.True(entries[1].runeSelectedGlow.activeSelf);
                Assert.False(entries[0].runeSelectedGlow.activeSelf);
                runeSelection.OnBattlePress();
                // Waits until the trainer coordinator exists and has a simulation context; the
                // rune can be checked only after that.
                OfflineGame.RunUntil(() => GameCoordinator.instance is TrainerGameCoordinator && GameCoordinator.instance.gameSimulationContext != null, 60);

                Assert.False(runeSelection.disabler.IsDisplayed);
                Assert.False(DeckBuildingUI.PlayTrainerPending);
                // The chosen rune ends up in the first player profile's active deck for the fight.
                Assert.Equal(chosen.RuneId, TrainerGameCoordinator.playerProfiles[0].ActiveDeck.RuneId);

                // The fight ends and the menus come back; a local battle still starts from them.
                OfflineGame.RunUntil(() => GameCoordinator.instance.gameSimulationContext.gameRunning, 600);
                // Ending the game with BadState cuts the fight short, and RestartGameClick leads
                // back to the menus.
                GameCoordinator.instance.gameSimulationContext.EndGameSimulation(BattleCompletedReason.BadState);
                GameMaster.instance.pmc.gameplayUI.RestartGameClick();
                OfflineGame.RunUntil(() => GameMaster.instance.ReadyToJoinBattle, 300);
                offline.Menu.battleScreen.StartBattle();
                // At this level a local battle also passes through the rune screen, so its Battle
                // press is needed before the game runs.
                runeSelection.OnBattlePress();
                OfflineGame.RunUntil(() => offline.Context != null && offline.Context.gameRunning, 3000);
            }
        }

        [Fact]
        public void TierLadderListsEveryTierWithItsCardsAndOpensACard()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                MetaRuleset rules = GameMaster.instance.MetaRuleset;
                TierUI tierUI = offline.Menu.tierUI;
                tierUI.Show(offline.Pmc);
                EngineLoop.Run(60);
                Assert.True(tierUI.disabler.IsDisplayed);
                // The header is hidden while the ladder is shown and comes back after Hide.
                Assert.False(offline.Menu.headerUI.gameObject.activeSelf);
                Assert.Equal(1f, tierUI.contentGroup.alpha, 3);

                TierEntryUI[] tiers = tierUI.tierEntryContainer.GetComponentsInChildren<TierEntryUI>();
                Assert.Equal(rules.TierRules.Count, tiers.Length);
                int listed = 0;
                for (int i = 0; i < tiers.Length; i++)
                {
                    // Entries run from the highest tier down, so index i is tier Length - 1 - i;
                    // with 5 tiers, entry 0 is tier 4.
                    int tier = tiers.Length - 1 - i;
                    // Each entry's label is that tier's TierRules value, the victory points it
                    // requires.
                    Assert.Equal(rules.TierRules[tier].ToString(), tiers[i].requiredVictoryPoints.text);
                    foreach (DeckBuildingCardUI card in tiers[i].cards)
                    {
                        Assert.Equal(tier, card.metaCardRule.AvailableTier);
                    }
                    listed += tiers[i].cards.Count;
                }
                // The total number of cards on the ladder equals the number of playable cards in
                // the rules.
                Assert.Equal(rules.Cards.FindAll(card => rules.IsCardPlayable(card.CardId)).Count, listed);

                // A card of the ladder opens the card info panel.
                DeckBuildingCardUI divebomb = Array.Find(tiers, entry => entry.cards.Exists(card => card.cardId == 110)).cards.Find(card => card.cardId == 110);
                divebomb.OnCardPress();
                Assert.True(offline.Menu.infoPanel.disabler.IsDisplayed);
                Assert.Equal(110, offline.Menu.infoPanel.cardId);
                // The info panel is closed before the ladder is hidden.
                offline.Menu.infoPanel.OnClosePress();

                tierUI.Hide();
                EngineLoop.Run(30);
                Assert.False(tierUI.disabler.IsDisplayed);
                Assert.True(offline.Menu.headerUI.gameObject.activeSelf);
            }
        }

        /// <summary>
        /// Offline the news popup opens and switches tabs but fetches nothing: news and inbox
        /// items come from the server (GetNewsWebRequest, player.Inbox).
        /// </summary>
        [Fact]
        public void NewsPopupOpensAndSwitchesBetweenNewsAndInbox()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                BattleScreenUI battleScreen = offline.Menu.battleScreen;
                NewsUI news = battleScreen.newsUI;
                // The popup is expected to open on the news tab with the inbox scroll hidden.
                battleScreen.OpenNews();
                EngineLoop.Run(20);
                Assert.True(news.disabler.IsDisplayed);
                Assert.True(news.newsScroll.gameObject.activeSelf);
                Assert.False(news.inboxScroll.gameObject.activeSelf);

                news.InboxTabClick();
                EngineLoop.Run(20);
                Assert.True(news.inboxScroll.gameObject.activeSelf);
                Assert.False(news.newsScroll.gameObject.activeSelf);
                news.NewsTabClick();
                EngineLoop.Run(20);
                Assert.True(news.newsScroll.gameObject.activeSelf);

                news.Hide();
                Assert.False(news.disabler.IsDisplayed);
                // Hiding clears the news notification. Offline, neither container gets any items.
                Assert.False(battleScreen.newsNotification.activeSelf);
                Assert.Equal(0, news.newsContentContainer.childCount + news.inboxContentContainer.childCount);
            }
        }

        /// <summary>
        /// Offline the clan page unlocks at level 2 into the browser and the creation screen;
        /// searching, creating and the clan hub go through the server. A score the filter shows
        /// with a thousands separator is read back as the same score.
        /// </summary>
        [Fact]
        public void ClanPageUnlocksAtLevelTwoIntoTheBrowserAndCreationScreen()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                ClanUI clans = offline.Menu.clanScreen;
                offline.Menu.ScrollToClanPage();
                EngineLoop.Run(30);
                // At the starting level the clan page shows its locked screen.
                Assert.True(clans.lockedScreen.gameObject.activeSelf);

                offline.Pmc.player.PlayerProgress.Level = 2;
                // RefreshUIs makes the screens re-read the player's new level; the clan page then
                // unlocks into the browser.
                offline.Menu.RefreshUIs();
                Assert.False(clans.lockedScreen.gameObject.activeSelf);
                Assert.True(clans.clanBrowser.gameObject.activeSelf);
                AdvancedOptionsUI options = clans.clanBrowser.advancedOptionsContainer;
                Assert.NotNull(options);
                options.OnShowAdvancedPress();
                Assert.True(options.expandedOptionsDisplay.activeSelf);
                // One press moves the sort order from its start to Members.
                options.OnSortIncrememntPress();
                Assert.Equal(BrowseClansUI.SortOrder.Members, clans.clanBrowser.sortOrder);
                options.OnMinScoreIncrementPress();
                options.OnMinScoreIncrementPress();
                options.OnMaxScoreDecrementPress();
                // The max index is taken after the decrement, so the later check tests only the
                // round trip through the input text.
                int maxScoreIndex = clans.clanBrowser.maxScoreIndex;
                // Each input's own text is fed back through its setter; the indices must stay
                // where the buttons put them.
                options.OnMinScoreSet(options.minScoreInput.text);
                options.OnMaxScoreSet(options.maxScoreInput.text);
                Assert.Equal(2, clans.clanBrowser.minScoreIndex);
                Assert.Equal(maxScoreIndex, clans.clanBrowser.maxScoreIndex);

                clans.ShowClanCreation();
                Assert.True(clans.clanCreation.gameObject.activeSelf);
                clans.clanCreation.OnMinimumTierIncrementPress();
                Assert.Equal("2", clans.clanCreation.minimumTierLabel.text);
                clans.clanCreation.nameInput.text = "ab";
                // Offline, confirming is expected to leave the creation screen open and show a
                // floating message.
                clans.clanCreation.OnConfirmPress();
                EngineLoop.Run(20);
                Assert.True(clans.clanCreation.gameObject.activeSelf);
                Assert.True(offline.Menu.floatingTextGroup.alpha > 0f);
            }
        }

        /// <summary>
        /// Offline the leaderboard opens empty; a list handed to it as the server's answer is
        /// shown one row per player, in rank order, and a long one scrolls through reused rows.
        /// </summary>
        [Fact]
        public void LeaderboardOpensEmptyOfflineAndListsAndScrollsAnAnsweredBoard()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                BattleScreenUI battleScreen = offline.Menu.battleScreen;
                LeaderboardUI leaderboard = battleScreen.leaderboardUI;
                battleScreen.OpenLeaderboard();
                EngineLoop.Run(5);
                Assert.True(leaderboard.disabler.IsDisplayed);
                // Offline, the board shows its empty label with no loading indicator and no rows.
                Assert.True(leaderboard.emptyLabel.activeSelf);
                Assert.False(leaderboard.loadingIndicator.activeSelf);
                Transform rows = leaderboard.listScroller.scrollRect.content;
                Assert.Equal(0, rows.childCount);

                // "me" matches Bo's PlayerProfileID, so Bo's row should carry the own-entry
                // highlight.
                offline.Pmc.player.PublicProfileID = "me";
                // Cy has no Rank, yet the test expects "3" for it, the third place in the list.
                JArray board = JArray.Parse("[{'DisplayName':'Ada','PlayerProfileID':'a','VictoryPoints':900,'Rank':1},"
                    + "{'DisplayName':'Bo','PlayerProfileID':'me','VictoryPoints':700,'Rank':2},"
                    + "{'DisplayName':'Cy','PlayerProfileID':'c','VictoryPoints':500}]");
                leaderboard.GotLeaderboardData(board, (LeaderboardView)1);
                // The answer for the view cast from 1 is expected to add no rows; only the Friends
                // answer below fills the list.
                Assert.Equal(0, rows.childCount);
                leaderboard.GotLeaderboardData(board, LeaderboardView.Friends);
                EngineLoop.Run(5);
                Assert.False(leaderboard.emptyLabel.activeSelf);
                LeaderboardEntryUI[] entries = rows.GetComponentsInChildren<LeaderboardEntryUI>();
                // Sorting by descending local y puts the rows in top-to-bottom screen order before
                // the labels are compared.
                Array.Sort(entries, (a, b) => b.transform.localPosition.y.CompareTo(a.transform.localPosition.y));
                Assert.Equal(new[] { "Ada", "Bo", "Cy" }, Array.ConvertAll(entries, entry => entry.nameLabel.text));
                Assert.Equal(new[] { "1", "2", "3" }, Array.ConvertAll(entries, entry => entry.rankLabel.text));
                Assert.Equal(new[] { false, true, false }, Array.ConvertAll(entries, entry => entry.ownEntryHighlight.activeSelf));

                // A long board keeps a screenful of rows and refills them as the view scrolls.
                JArray longBoard = new JArray();
                // Forty entries with a name and rank only.
                for (int rank = 1; rank <= 40; rank++)
                {
                    longBoard.Add(new JObject { { "DisplayName", "P" + rank }, { "Rank", rank } });
                }
                leaderboard.GotLeaderboardData(longBoard, LeaderboardView.Friends);
                SmartListScroller list = leaderboard.listScroller;
                LeaderboardEntryUI[] shown = rows.GetComponentsInChildren<LeaderboardEntryUI>();
                // Fewer than 40 row objects means the list builds only some rows and reuses them.
                Assert.InRange(shown.Length, 1, 39);
                Assert.Contains(shown, row => row.nameLabel.text == "P1");
                // Scroll down twenty rows: the view moves its content and reports the move.
                rows.localPosition = new Vector3(0f, 20 * list.itemHeight, 0f);
                list.scrollRect.verticalNormalizedPosition = 0.5f;
                // The same row objects remain, relabelled: "shown" holds those objects, so P1
                // disappearing and P21 appearing prove the rows were refilled in place.
                Assert.Equal(shown.Length, rows.GetComponentsInChildren<LeaderboardEntryUI>().Length);
                Assert.DoesNotContain(shown, row => row.nameLabel.text == "P1");
                Assert.Contains(shown, row => row.nameLabel.text == "P21");

                leaderboard.Hide();
                Assert.False(leaderboard.disabler.IsDisplayed);
            }
        }

        /// <summary>
        /// Offline the shop holds no store contents and buys nothing: a gold pack's popup opens
        /// from the rules, and confirming it, like every purchase, sends nothing and changes no
        /// balance. Store contents, deals and purchases come from the server.
        /// </summary>
        [Fact]
        public void ShopPageOfflineShowsAGoldPackButBuysNothing()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                ShopUI shop = offline.Menu.Shop;
                PlayerProgress progress = offline.Pmc.player.PlayerProgress;
                // The balances are taken before any purchase so that the end can check neither
                // changed.
                int gold = progress.Gold;
                int gems = progress.Gems;
                offline.Menu.ScrollToShopPage(false);
                EngineLoop.Run(30);
                Assert.Equal(MainMenuUI.ShopPage, offline.Menu.currentTierPage);

                GoldStoreItemRule pack = GameMaster.instance.MetaRuleset.StoreRules.GoldItems[0];
                shop.ShowPurchaseGold(0);
                Assert.True(shop.purchaseCoinsPopup.disabler.IsDisplayed);
                // The cost is formatted with "N0", the current culture's thousands separator and
                // no decimals.
                Assert.Equal(pack.GemCost.ToString("N0"), shop.purchaseCoinsPopup.goldCostText.text);
                // A gem purchase and a chest purchase are tried as well, and none of them may open
                // the not-enough-gems popup.
                shop.purchaseCoinsPopup.PurchaseClick();
                shop.PurchaseGems(0);
                shop.PurchaseChest(0);
                EngineLoop.Run(30);

                Assert.False(shop.purchaseCoinsPopup.disabler.IsDisplayed);
                Assert.False(NotEnoughGemsPopup.instance.disabler.IsDisplayed);
                Assert.Equal(gold, progress.Gold);
                Assert.Equal(gems, progress.Gems);
            }
        }

        /// <summary>
        /// A locked chest in a battle-page slot opens the unlock popup with its choices; the
        /// chest popup, handed the reward the server's open request answers with, steps through
        /// the gold and then each card, and closes after the last. Unlocking and opening for real
        /// go through the server.
        /// </summary>
        [Fact]
        public void ChestSlotOffersUnlockAndChestPopupStepsThroughTheReward()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                const int MediumChest = 2;
                MainMenuUI menu = offline.Menu;
                // The chest is put straight into slot 0, and RefreshUIs redraws the slot so it
                // shows the chest instead of the empty display.
                offline.Pmc.player.PlayerProgress.CurrentChests[0] = new ChestSlot { Rarity = MediumChest, Tier = 0 };
                menu.RefreshUIs();
                BattleChestSlotUI slot = menu.battleScreen.chests[0];
                Assert.True(slot.chestUI.gameObject.activeSelf);
                Assert.False(slot.emptyDisplay.activeSelf);

                // Opening a locked chest shows the unlock popup with both an unlock choice and an
                // open-now choice.
                menu.battleScreen.StartOpenChest(0);
                Assert.True(menu.unlockChestPopup.disabler.IsDisplayed);
                Assert.True(menu.unlockChestPopup.unlockButton.gameObject.activeSelf);
                Assert.True(menu.unlockChestPopup.openNowButton.gameObject.activeSelf);
                menu.unlockChestPopup.Hide();

                ChestPopupUI popup = menu.chestPopupUI;
                // Initialize opens the popup; the reward is then passed in as the server's answer
                // would be.
                popup.Initialize(MediumChest);
                Assert.True(popup.disabler.IsDisplayed);
                ChestReward reward = new ChestReward { ChestId = MediumChest, Gold = 120 };
                reward.CardRewards.Add(new CardRewardObject { CardId = 110, Quantity = 3, NewCard = true });
                popup.ReceiveChestReward(reward, offline.Pmc.player);
                // The gold stays hidden until the opening animation has played.
                Assert.False(popup.currencyDisplay.activeSelf);
                // Each engine step is counted as 0.02 s; a chestOpenDuration of 1.5 s would give
                // 75 + 5 = 80 steps.
                EngineLoop.Run((int)(popup.chestOpenDuration / 0.02f) + 5);
                Assert.True(popup.currencyDisplay.activeSelf);
                // StartsWith allows any text after the amount in the label.
                Assert.StartsWith("120", popup.currencyLabel.text);

                // Next moves from the gold to the first card, showing its quantity as "x3" and the
                // new-card label.
                popup.OnNextClick();
                Assert.False(popup.currencyDisplay.activeSelf);
                Assert.True(popup.cardDisplay.gameObject.activeSelf);
                Assert.Equal(110, popup.cardDisplay.cardId);
                Assert.Equal("x3", popup.cardQuantityLabel.text);
                Assert.True(popup.newCardLabel.activeSelf);

                // That was the only card, so the next press closes the popup.
                popup.OnNextClick();
                Assert.False(popup.disabler.IsDisplayed);
            }
        }

        /// <summary>
        /// After a battle that changed the player's tier (MatchRewardWebRequest sets the pending
        /// flag and the previous tier) the ladder opens by itself: a promotion reveals the new
        /// tier's cards, a demotion greys the lost tier's cards again.
        /// </summary>
        [Fact]
        public void TierLadderAnimatesPromotionAndDemotion()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                TierUI tierUI = offline.Menu.tierUI;
                // Tier 1 after a previous tier of 0 is a promotion; the pending flag makes the
                // menu open the ladder by itself.
                offline.Pmc.player.PlayerProgress.Tier = 1;
                TierUI.PreviousTier = 0;
                TierUI.tierChangeAnimationPending = true;
                EngineLoop.Run(2);
                // Two steps are enough for the ladder to register the pending show.
                Assert.True(tierUI.TierShowPending);
                EngineLoop.Run(400);
                Assert.False(tierUI.TierShowPending);
                Assert.True(tierUI.disabler.IsDisplayed);
                TierEntryUI tierOne = Tier(tierUI, 1);
                Assert.NotEmpty(tierOne.cards);
                // On promotion, the cards of the newly reached tier lose their unfound overlay.
                Assert.All(tierOne.cards, card => Assert.False(card.unfoundOverlay.activeSelf));

                tierUI.Hide();
                // The current tier is still 1, so a previous tier of 2 is a demotion.
                TierUI.PreviousTier = 2;
                TierUI.tierChangeAnimationPending = true;
                EngineLoop.Run(400);
                Assert.True(tierUI.disabler.IsDisplayed);
                TierEntryUI tierTwo = Tier(tierUI, 2);
                Assert.NotEmpty(tierTwo.cards);
                Assert.All(tierTwo.cards, card => Assert.True(card.unfoundOverlay.activeSelf));
                // The pending flag is cleared once the animation has been handled.
                Assert.False(TierUI.tierChangeAnimationPending);
            }
        }

        /// <summary>
        /// Maps a tier number to its entry index in the same reversed order as the ladder test:
        /// with 5 entries, tier 1 is index 3.
        /// </summary>
        static TierEntryUI Tier(TierUI tierUI, int tier)
        {
            TierEntryUI[] tiers = tierUI.tierEntryContainer.GetComponentsInChildren<TierEntryUI>();
            return tiers[tiers.Length - 1 - tier];
        }
    }
}
