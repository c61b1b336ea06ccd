/*
 * Builds a player's menu and battle HUD from their prefabs, then fills in any screen, widget or
 * reference the prefab lacks. FactoryMainMenuUI instantiates the menu inactive and takes or builds
 * each page and popup through BuildScreen. It then fills the lists that are still empty, and calls
 * Complete, which walks the components' fields by reflection and builds any missing project
 * component up to MaxBuildDepth. Before building one, Shared looks for a component to reuse in
 * three places: the chain in building, the screens registered in built, and a static instance
 * field. Templates go under the inactive prefab holder. The menu is activated, and after one frame
 * it is initialized; FactoryGameUI does the same for the HUD without the wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Builds a player's menu and battle HUD from the prefabs and joins their screens: the pages
    /// and popups the hub holds, and whatever screen, widget or template a built screen still
    /// lacks. A reference to a screen the menu already has, or to a scene singleton, reuses it.
    /// Templates (fields named "...Prefab") are kept under an inactive holder so they never run.
    /// </summary>
    public class UIFactory : MonoBehaviour
    {
        /// <summary>
        /// Complete passes depth + 1 to each object it builds and builds only while depth &lt; 4.
        /// The menu, completed at 0, gets objects at depth 1; an object at depth 4 builds nothing
        /// more, so its missing references stay unset.
        /// </summary>
        const int MaxBuildDepth = 4;
        /// <summary>
        /// These counts are used only when the prefab's matching list is empty; lists authored in
        /// the prefab keep their own size.
        /// </summary>
        const int PageCount = 5;
        const int ChestSlotCount = 4;
        const int DraftRowCount = 3;
        const int DeckCount = 3;
        const int DealSlotCount = 6;
        const int HandSize = 3;
        const int TroopSlotCount = 4;
        const int SpellSlotCount = 8;
        const int ManaCrystalCount = 10;
        const int NewsTabCount = 2;
        /// <summary>
        /// Applied only when the leaderboard scroller's itemHeight is not positive, together with
        /// the extra-row count below.
        /// </summary>
        const float LeaderboardRowHeight = 100f;
        const int LeaderboardExtraRows = 5;

        public GameObject mainMenuPrefab;
        public GameObject gameplayUIPrefab;
        public Canvas menuCanvas;
        public Canvas gameCanvas;
        public Camera menuCamera;
        public Camera gameCamera;
        public SiegeCameraControl[] siegeCameraControl;

        public GameObject instantiatedMainMenuUI { get; private set; }

        /// <summary>
        /// Complete stops climbing base types at the first type outside this assembly, and
        /// IsProjectComponent accepts only types from it. So Unity's own components and the fields
        /// of engine base classes are never filled.
        /// </summary>
        private static readonly Assembly projectAssembly = typeof(UIFactory).Assembly;
        /// <summary>
        /// Maps a screen type to its one instance, looked up by exact type in Shared. It is cleared
        /// only when a menu build starts, so a HUD build also sees the screens of the last menu
        /// build.
        /// </summary>
        private readonly Dictionary<Type, Component> built = new Dictionary<Type, Component>();
        /// <summary>
        /// Components inside Build, outermost first. A nested field whose type matches one of them
        /// gets that object instead of a new one, which also keeps mutual references from building
        /// endlessly.
        /// </summary>
        private readonly List<Component> building = new List<Component>();
        private Transform prefabHolder;

        /// <summary>
        /// Builds the main menu for the coordinator's player and hands it to pmc.mainMenu.
        /// </summary>
        public IEnumerator FactoryMainMenuUI(PlayerModelCoordinator pmc)
        {
            // Emptied so a new menu build reuses no screen registered by an earlier one.
            built.Clear();
            // Screens look for their canvas at the root of their hierarchy and map through its
            // camera.
            if (menuCanvas.transform.parent != null)
            {
                // MoveGameObjectToScene accepts only root objects, so the canvas is detached
                // first; with worldPositionStays false it keeps its local values.
                menuCanvas.transform.SetParent(null, false);
                // Into the scene being shown, so a restart's scene load clears the old menus.
                UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(menuCanvas.gameObject, UnityEngine.SceneManagement.SceneManager.GetActiveScene());
            }
            // A camera already set on the canvas in the scene is kept.
            if (menuCanvas.worldCamera == null)
            {
                menuCanvas.worldCamera = menuCamera;
            }
            // The menu's own Awake runs here, but it is deactivated at once. Everything built
            // under it below stays inactive in the hierarchy until it is switched on near the end
            // of this method.
            instantiatedMainMenuUI = Instantiate(mainMenuPrefab, menuCanvas.transform);
            instantiatedMainMenuUI.SetActive(false);
            MainMenuUI menu = instantiatedMainMenuUI.GetComponent<MainMenuUI>();
            // Registered before any screen is built, so a built screen with a MainMenuUI field
            // gets this menu through Shared.
            built[typeof(MainMenuUI)] = menu;

            // Pages go under the page container; the header, overlays and popups go directly under
            // the menu.
            Transform pages = menu.pageContainer;
            // BuildScreen keeps the prefab's screen when it is set; otherwise it builds one named
            // after its type. Either way it registers the screen in built.
            menu.headerUI = BuildScreen<HeaderStatAnimationUI>(menu.headerUI, menu.transform);
            menu.Shop = BuildScreen<ShopUI>(menu.Shop, pages);
            menu.deckBuilder = BuildScreen<DeckBuildingUI>(menu.deckBuilder, pages);
            menu.battleScreen = BuildScreen<BattleScreenUI>(menu.battleScreen, pages);
            menu.clanScreen = BuildScreen<ClanUI>(menu.clanScreen, pages);
            menu.challengeUI = BuildScreen<ChallengesUI>(menu.challengeUI, pages);
            menu.tierUI = BuildScreen<TierUI>(menu.tierUI, menu.transform);
            menu.victoryRewardUI = BuildScreen<VictoryRewardUI>(menu.victoryRewardUI, menu.transform);
            menu.chestPopupUI = BuildScreen<ChestPopupUI>(menu.chestPopupUI, menu.transform);
            menu.unlockChestPopup = BuildScreen<UnlockChestPopupUI>(menu.unlockChestPopup, menu.transform);
            menu.infoPanel = BuildScreen<CardInfoPanelUI>(menu.infoPanel, menu.transform);
            menu.cardLeveUpUI = BuildScreen<CardLevelUpUI>(menu.cardLeveUpUI, menu.transform);
            menu.playerProfileUI = BuildScreen<PlayerProfileUI>(menu.playerProfileUI, menu.transform);
            menu.runeSelectionUI = BuildScreen<RuneSelectionUI>(menu.runeSelectionUI, menu.transform);
            menu.launchCarousel = BuildScreen<SpecialOfferCarouselUI>(menu.launchCarousel, menu.transform);
            menu.launchCarousel.specialOfferContainer.SetActive(false);
            menu.cardOfTheDayUI = BuildScreen<CardOfTheDayUI>(menu.cardOfTheDayUI, menu.transform);
            // Passing the singleton's static instance reuses the scene's copy when there is one,
            // and builds a new copy otherwise.
            InfoPopupUI infoPopup = BuildScreen<InfoPopupUI>(InfoPopupUI.instance, menu.transform);
            NotEnoughGemsPopup notEnoughGems = BuildScreen<NotEnoughGemsPopup>(NotEnoughGemsPopup.instance, menu.transform);
            PurchaseCoinsForGemsPopup coinsForGems = BuildScreen<PurchaseCoinsForGemsPopup>(PurchaseCoinsForGemsPopup.instance, menu.transform);
            BuildScreen<GPGSUI>(GPGSUI.instance, menu.transform);
            // Parented to the canvas after the menu, so as a later sibling it draws above the
            // whole menu.
            TutorialUI tutorial = BuildScreen<TutorialUI>(TutorialUI.instance, menuCanvas.transform);
            // Both of the tutorial's overlays start switched off.
            tutorial.clickBlock.SetActive(false);
            tutorial.darkenFrameContainer.gameObject.SetActive(false);
            BuildScreen<LoginUI>(LoginUI.instance, menu.transform).disabler.SetActive(false);
            BuildScreen<CardReleasePopup>(CardReleasePopup.instance, menu.transform);
            AssociateDeviceUI associate = BuildScreen<AssociateDeviceUI>(AssociateDeviceUI.instance, menu.transform);
            // A null or empty Name list means the prefab lacks the side-by-side layout, so all six
            // paired lists are made. Pair names the children with a suffix, such as Name0 and
            // Name1.
            if (associate.Name == null || associate.Name.Length == 0)
            {
                // This device's character and the other one, side by side.
                associate.BGColors = new[] { Color.white, Color.grey };
                associate.Name = Pair<ui.EmojiText>(associate.transform, "Name");
                associate.TierLabel = Pair<TMPro.TextMeshProUGUI>(associate.transform, "Tier");
                associate.LevelText = Pair<TMPro.TextMeshProUGUI>(associate.transform, "Level");
                // SelectButton holds GameObjects, so the pair of RectTransforms is converted to
                // their objects.
                associate.SelectButton = Array.ConvertAll(Pair<RectTransform>(associate.transform, "Select"), select => select.gameObject);
                associate.Arrow = Pair<Image>(associate.transform, "Arrow");
                associate.CharBackground = Pair<Image>(associate.transform, "Background");
            }

            // Each block below runs only for an empty list, so widgets authored in the prefab
            // survive.
            if (menu.pageButtons.Length == 0)
            {
                menu.pageButtons = new MainMenuFooterButtonUI[PageCount];
                for (int i = 0; i < PageCount; i++)
                {
                    // Built at depth 0, so their own missing references may still nest four
                    // levels. Image and LayoutElement are added before the button component.
                    menu.pageButtons[i] = Build<MainMenuFooterButtonUI>(menu.transform, "PageButton" + i, 0, typeof(Image), typeof(LayoutElement));
                }
            }
            BattleScreenUI battleScreen = menu.battleScreen;
            if (battleScreen.chests.Length == 0)
            {
                battleScreen.chests = new BattleChestSlotUI[ChestSlotCount];
                for (int i = 0; i < ChestSlotCount; i++)
                {
                    battleScreen.chests[i] = Build<BattleChestSlotUI>(battleScreen.transform, "ChestSlot" + i, 1);
                }
            }
            ChestPopupUI chestPopup = menu.chestPopupUI;
            if (chestPopup.draftCards.Length == 0)
            {
                // A card of each row of draft choices, side by side.
                chestPopup.draftCards = new DeckBuildingCardUI[DraftRowCount];
                for (int i = 0; i < DraftRowCount; i++)
                {
                    // Draft cards sit under the draft display rather than the popup root.
                    chestPopup.draftCards[i] = Build<DeckBuildingCardUI>(chestPopup.draftDisplay.transform, "DraftCard" + i, 1);
                }
            }
            ShopUI shop = menu.Shop;
            if (shop.shopCardUIs.Length == 0)
            {
                // The six deal slots, each with its lock, a gold and a gem package per rule, and
                // each chest the store sells.
                shop.shopCardUIs = new ShopCardUI[DealSlotCount];
                shop.locksprites = new GameObject[DealSlotCount];
                shop.lockTexts = new TMPro.TextMeshProUGUI[DealSlotCount];
                for (int i = 0; i < DealSlotCount; i++)
                {
                    // Each slot gets an Animator, a CanvasGroup and a Button before the card
                    // component is added.
                    shop.shopCardUIs[i] = Build<ShopCardUI>(shop.transform, "DealSlot" + i, 1, typeof(Animator), typeof(CanvasGroup), typeof(Button));
                    shop.locksprites[i] = Rect(shop.transform, "DealLock" + i).gameObject;
                    // The lock's text sits on the same object as the lock itself.
                    shop.lockTexts[i] = shop.locksprites[i].AddComponent<TMPro.TextMeshProUGUI>();
                }
                // One item per gold package in the store rules, each widget a new child of the
                // shop.
                shop.goldUIItems = Items<GoldUIItem>(GameMaster.instance.MetaRuleset.StoreRules.GoldItems.Count, shop.transform);
                shop.gemUIItems = Items<GemUIItem>(GameMaster.instance.MetaRuleset.StoreRules.GemItems.Count, shop.transform);
                // Only chests with a positive store cost are sold. Each UI item gets the chest id
                // from the same position in this filtered list.
                List<ChestContentsRarityRule> storeChests = GameMaster.instance.MetaRuleset.ChestRewardRuleset.ChestRewardsV2.FindAll(chest => chest.BaseStoreCost > 0);
                shop.chestUIItems = Items<ChestUIItem>(storeChests.Count, shop.transform);
                for (int i = 0; i < storeChests.Count; i++)
                {
                    shop.chestUIItems[i].chestId = storeChests[i].ChestId;
                }
                // A single chest item, placed under the tier bundle container.
                shop.tierBundleChest = Items<ChestUIItem>(1, shop.tierBundleContainer.transform)[0];
            }
            // All three carousels are filled the same way, including the launch carousel built
            // above.
            foreach (SpecialOfferCarouselUI carousel in new[] { shop.specialOfferCarouselA, shop.specialOfferCarouselB, menu.launchCarousel })
            {
                if (carousel.offerUIs.Length == 0)
                {
                    // An offer for each of the rules' common offer products.
                    List<string> products = GameMaster.instance.MetaRuleset.StoreRules.CommonOfferSKUs;
                    carousel.offerUIs = new SpecialOfferUI[products.Count];
                    for (int i = 0; i < products.Count; i++)
                    {
                        carousel.offerUIs[i] = Build<SpecialOfferUI>(carousel.specialOfferContainer.transform, "Offer" + i, 1);
                        carousel.offerUIs[i].productId = products[i];
                    }
                }
            }
            DeckBuildingUI deckBuilder = menu.deckBuilder;
            // Both tabs get a reference back to the deck builder.
            deckBuilder.spellTabUI.deckBuilderUI = deckBuilder;
            deckBuilder.warriorTabUI.deckBuilderUI = deckBuilder;
            if (deckBuilder.deckSelectionButton.Length == 0)
            {
                // One button per deck, each with its icon and label as children 1 and 2.
                deckBuilder.deckSelectionButton = new RectTransform[DeckCount];
                for (int i = 0; i < DeckCount; i++)
                {
                    RectTransform button = Rect(deckBuilder.transform, "DeckButton" + i);
                    for (int child = 0; child < 3; child++)
                    {
                        Rect(button, "Part" + child);
                    }
                    deckBuilder.deckSelectionButton[i] = button;
                }
            }

            // Fills every menu field still unset after the steps above, building at depth 1. It
            // comes after them, so screens already made are found as set or in built rather than
            // built twice.
            Complete(menu, 0);
            // If the prefab lacked this template, Complete built it under the inactive prefab
            // holder, because the field's name contains "prefab".
            ReplayDisplayItem replayItem = battleScreen.replayPopup.replayPrefab;
            if (replayItem.replayProfiles.Length == 0)
            {
                // The battle's two sides, each with a card per slot of its deck.
                replayItem.replayProfiles = Pair<ReplayProfileUIItem>(replayItem.transform, "Profile");
                foreach (ReplayProfileUIItem profile in replayItem.replayProfiles)
                {
                    profile.warriorCards = ProfileCards(profile.transform, "WarriorCard", TroopSlotCount);
                    profile.spellCards = ProfileCards(profile.transform, "SpellCard", SpellSlotCount);
                }
            }
            RuneInfoPopupUI runeInfoPopup = menu.runeSelectionUI.runeInfoPopup;
            if (runeInfoPopup.contributeButtons.Length == 0)
            {
                // A button per contribution amount, greyed through its image.
                runeInfoPopup.contributeButtons = new Button[runeInfoPopup.contributeAmounts.Length];
                for (int i = 0; i < runeInfoPopup.contributeButtons.Length; i++)
                {
                    GameObject button = Rect(runeInfoPopup.transform, "ContributeButton" + i).gameObject;
                    button.AddComponent<Image>();
                    runeInfoPopup.contributeButtons[i] = button.AddComponent<Button>();
                }
            }
            RuneProgressEntryUI runeEntry = menu.runeSelectionUI.entryPrefab;
            if (runeEntry.blips.Length == 0)
            {
                // A blip for each rune level, its centre filled up to the rune's level.
                int runeLevels = GameMaster.instance.BattleRuleset.MatchRuleset.RuneLevels;
                runeEntry.blips = new GameObject[runeLevels];
                runeEntry.blipCenters = new GameObject[runeLevels];
                for (int i = 0; i < runeLevels; i++)
                {
                    runeEntry.blips[i] = Rect(runeEntry.transform, "Blip" + i).gameObject;
                    runeEntry.blipCenters[i] = Rect(runeEntry.blips[i].transform, "BlipCenter").gameObject;
                }
            }
            GameObject sharePopup = battleScreen.replayPopup.shareReplayPopup;
            // A Window child is added only when the share popup has no children at all.
            if (sharePopup.transform.childCount == 0)
            {
                Rect(sharePopup.transform, "Window");
            }
            PlayerProfileUI playerProfile = menu.playerProfileUI;
            if (playerProfile.deckCards.Length == 0)
            {
                // 12 cards: 8 spell slots plus 4 troop slots.
                playerProfile.deckCards = ProfileCards(playerProfile.transform, "DeckCard", SpellSlotCount + TroopSlotCount);
            }
            // Each popup gets its back-key hook at most once; the close action is the popup's own
            // hide or close method.
            CloseOnBackButton(menu.tierUI.disabler, menu.tierUI.Hide);
            CloseOnBackButton(battleScreen.leaderboardUI.disabler, battleScreen.leaderboardUI.Hide);
            CloseOnBackButton(battleScreen.newsUI.disabler, battleScreen.newsUI.Hide);
            CloseOnBackButton(battleScreen.replayPopup.disabler, battleScreen.replayPopup.Hide);
            CloseOnBackButton(playerProfile.disabler, playerProfile.Hide);
            CloseOnBackButton(menu.infoPanel.disabler, menu.infoPanel.OnClosePress);
            CloseOnBackButton(menu.cardLeveUpUI.disabler, menu.cardLeveUpUI.CloseWindow);
            CloseOnBackButton(menu.unlockChestPopup.disabler, menu.unlockChestPopup.Hide);
            CloseOnBackButton(menu.runeSelectionUI.disabler, menu.runeSelectionUI.Hide);
            CloseOnBackButton(menu.runeSelectionUI.runeInfoPopup.disabler, menu.runeSelectionUI.runeInfoPopup.Close);
            CloseOnBackButton(shop.purchaseCoinsPopup.disabler, shop.purchaseCoinsPopup.Hide);
            CloseOnBackButton(infoPopup.disabler, infoPopup.Close);
            CloseOnBackButton(notEnoughGems.disabler, notEnoughGems.CloseWindow);
            CloseOnBackButton(coinsForGems.disabler, coinsForGems.CloseWindow);
            CloseOnBackButton(associate.disabler, associate.BackButton);
            ClanUI clanScreen = menu.clanScreen;
            ClanReplayPopupUI clanReplayPopup = clanScreen.clanHubPrefab.replayPopup;
            if (clanReplayPopup.replayProfiles.Length == 0)
            {
                // The same two sides as a replay item's.
                clanReplayPopup.replayProfiles = Array.ConvertAll(replayItem.replayProfiles, profile => Instantiate(profile, clanReplayPopup.transform));
                clanReplayPopup.gameObject.SetActive(false);
            }
            // The clan screen shows its sub-screens one at a time, each once it is asked for.
            foreach (Component clanSubScreen in new Component[] { clanScreen.clanHubPrefab, clanScreen.browseClansPrefab, clanScreen.clanInfoPrefab, clanScreen.clanCreationPrefab, clanScreen.clanOptionsPrefab, clanScreen.cardRequestPrefab, clanScreen.languageSelectionPrefab })
            {
                // All seven start hidden.
                clanSubScreen.gameObject.SetActive(false);
            }
            NewsUI news = battleScreen.newsUI;
            // Both templates are built fresh on each call under the prefab holder, with no check
            // for existing ones.
            news.NewsItemPrefab = NewsItemTemplate("NewsItem");
            news.InboxItemPrefab = NewsItemTemplate("InboxItem");
            // Adds a tab and its shadow together until there are two of each; they are named by
            // the current count, e.g. Tab1 when one already exists.
            while (news.tabs.Count < NewsTabCount)
            {
                news.tabs.Add(Rect(news.transform, "Tab" + news.tabs.Count).gameObject);
                news.tabShadows.Add(Rect(news.transform, "TabShadow" + news.tabShadows.Count).gameObject);
            }
            SmartListScroller leaderboardList = battleScreen.leaderboardUI.listScroller;
            if (leaderboardList.itemHeight <= 0f)
            {
                leaderboardList.itemHeight = LeaderboardRowHeight;
                leaderboardList.extraLeaderboardUIEntryCount = LeaderboardExtraRows;
                // The scroll listener is added only inside this check, so only when the height was
                // unset.
                leaderboardList.scrollRect.onValueChanged.AddListener(leaderboardList.OnScroll);
            }
            // Scroll views both in the menu and among the templates get a viewport and content.
            CompleteScrollViews(instantiatedMainMenuUI.transform);
            CompleteScrollViews(PrefabHolder());
            // Switching the menu on runs Awake and OnEnable of everything built under it; the
            // victory reward screen is hidden right afterwards.
            instantiatedMainMenuUI.SetActive(true);
            menu.victoryRewardUI.gameObject.SetActive(false);

            // Set before the frame wait, so the menu is already assigned when its screens run
            // Start.
            pmc.mainMenu = menu;
            // One frame lets the new screens run Start before they are filled in.
            yield return null;
            // Runs only after that frame, once every screen has run Start.
            menu.Initialize(pmc);
            // Set again at the end: a second coordinator may have used this factory meanwhile.
            instantiatedMainMenuUI = menu.gameObject;
        }

        /// <summary>
        /// Builds a battle HUD on the game canvas.
        /// </summary>
        public GameplayUI FactoryGameUI()
        {
            // The HUD is switched off at once, so what is built under it stays inactive until the
            // end of this method.
            GameObject hud = Instantiate(gameplayUIPrefab, gameCanvas.transform);
            hud.SetActive(false);
            GameplayUI gameplayUI = hud.GetComponent<GameplayUI>();
            // Registered so HUD parts that refer to GameplayUI get this one. Screens left in built
            // by the last menu build are reused too.
            built[typeof(GameplayUI)] = gameplayUI;
            Complete(gameplayUI, 0);
            if (gameplayUI.cardDisplays.Length == 0)
            {
                // The hand's cards, a spawn button per troop card of the deck, and the mana bar's crystals.
                gameplayUI.cardDisplays = new CardUI[HandSize];
                gameplayUI.spawnButtons = new SpawnUnitButton[TroopSlotCount];
                for (int i = 0; i < HandSize; i++)
                {
                    gameplayUI.cardDisplays[i] = Build<CardUI>(hud.transform, "Card" + i, 1);
                    // Each card display knows its position in the hand, 0 to 2.
                    gameplayUI.cardDisplays[i].cardIndex = i;
                }
                for (int i = 0; i < TroopSlotCount; i++)
                {
                    gameplayUI.spawnButtons[i] = Build<SpawnUnitButton>(hud.transform, "SpawnButton" + i, 1);
                }
                // Ten crystals, each made of two new images: the filled slot and the crystal's
                // fill.
                gameplayUI.filledManaSlots = new Image[ManaCrystalCount];
                gameplayUI.manaCrystalFill = new Image[ManaCrystalCount];
                for (int i = 0; i < ManaCrystalCount; i++)
                {
                    gameplayUI.filledManaSlots[i] = Rect(hud.transform, "FilledManaSlot" + i).gameObject.AddComponent<Image>();
                    gameplayUI.manaCrystalFill[i] = Rect(hud.transform, "ManaCrystalFill" + i).gameObject.AddComponent<Image>();
                }
            }
            CompleteScrollViews(hud.transform);
            hud.SetActive(true);
            return gameplayUI;
        }

        /// <summary>
        /// Plain items of a screen's list, each widget of theirs a new object under parent.
        /// </summary>
        static T[] Items<T>(int count, Transform parent) where T : new()
        {
            // Each field is filled by type: a GameObject field gets a new child under parent, and
            // a Component field gets that child's component of the field's type. The child is
            // named type, index and field name, e.g. GoldUIItem2 followed by the field's name.
            // Other fields keep what new T() gave them.
            T[] items = new T[count];
            for (int i = 0; i < count; i++)
            {
                items[i] = new T();
                foreach (FieldInfo field in typeof(T).GetFields())
                {
                    GameObject widget = field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType) ? Rect(parent, typeof(T).Name + i + field.Name).gameObject : null;
                    if (widget != null)
                    {
                        field.SetValue(items[i], field.FieldType == typeof(GameObject) ? (object)widget : (widget.GetComponent(field.FieldType) ?? widget.AddComponent(field.FieldType)));
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// A news or inbox item; its reward chest sits in two holders, which the item shows and hides.
        /// </summary>
        GameObject NewsItemTemplate(string name)
        {
            // The template lives under the prefab holder, so it never becomes active itself.
            NewsItem item = Build<NewsItem>(PrefabHolder(), name, 1);
            // The reward chest is moved into a Chest Holder nested in another Chest Holder,
            // keeping its local values.
            item.chestRewardChestUI.transform.SetParent(Rect(Rect(item.transform, "Chest Holder"), "Chest Holder"), false);
            return item.gameObject;
        }

        ProfileCardUI[] ProfileCards(Transform parent, string name, int count)
        {
            ProfileCardUI[] cards = new ProfileCardUI[count];
            for (int i = 0; i < count; i++)
            {
                // Named name0 to name(count - 1), each built at depth 1.
                cards[i] = Build<ProfileCardUI>(parent, name + i, 1);
            }
            return cards;
        }

        /// <summary>
        /// The back key closes the popup while it is up: the popup starts hidden and its
        /// BackButtonComponent registers each time it shows.
        /// </summary>
        static void CloseOnBackButton(PopupHandler popup, UnityAction close)
        {
            // The check makes repeat calls add no second listener.
            if (popup.GetComponent<BackButtonComponent>() == null)
            {
                // The popup's active state is matched to its IsDisplayed flag before the back-key
                // component is attached.
                popup.gameObject.SetActive(popup.IsDisplayed);
                popup.gameObject.AddComponent<BackButtonComponent>().OnBackButton.AddListener(close);
            }
        }

        static T[] Pair<T>(Transform parent, string name) where T : Component
        {
            T[] pair = new T[2];
            for (int i = 0; i < pair.Length; i++)
            {
                GameObject go = Rect(parent, name + i).gameObject;
                // For Pair<RectTransform> the new object's own RectTransform is taken; for other
                // types the component is added.
                pair[i] = go.GetComponent<T>() ?? go.AddComponent<T>();
            }
            return pair;
        }

        static RectTransform Rect(Transform parent, string name)
        {
            // A bare child with only a RectTransform, left active. With worldPositionStays false
            // it keeps its local values under parent.
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.GetComponent<RectTransform>();
        }

        T BuildScreen<T>(T existing, Transform parent) where T : MonoBehaviour
        {
            // Unity's != treats a destroyed screen as missing, so one is built in its place.
            T screen = existing != null ? existing : Build<T>(parent, typeof(T).Name, 1);
            built[typeof(T)] = screen;
            return screen;
        }

        T Build<T>(Transform parent, string name, int depth, params Type[] with) where T : Component
        {
            return (T)Build(typeof(T), parent, name, depth, with);
        }

        /// <summary>
        /// Makes the component on a new object that stays inactive while it is joined up, so its
        /// Awake sees its references.
        /// </summary>
        Component Build(Type type, Transform parent, string name, int depth, params Type[] with)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            // Deactivated before parenting, so its components' Awake waits until it is joined up.
            // Under an inactive parent it stays inactive after the SetActive at the end.
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            foreach (Type required in with)
            {
                // Required components go on before the main component is added.
                go.AddComponent(required);
            }
            Component component = go.AddComponent(type);
            // Kept in the chain while it is completed, so its nested objects that refer to its
            // type get this object.
            building.Add(component);
            Complete(component, depth);
            building.Remove(component);
            go.SetActive(true);
            return component;
        }

        /// <summary>
        /// Fills the owner's unset references to the project's components, and gives its unset
        /// arrays of plain serializable items an empty array.
        /// </summary>
        void Complete(Component owner, int depth)
        {
            // DeclaredOnly, together with the walk over base types, visits each class's own fields
            // once, private ones included.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = owner.GetType(); type != null && type.Assembly == projectAssembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    // Skips fields Unity would not serialize (non-public without SerializeField),
                    // readonly fields, and fields already holding a live value.
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || field.IsInitOnly || !IsUnset(field.GetValue(owner)))
                    {
                        continue;
                    }
                    Type fieldType = field.FieldType;
                    if (IsProjectComponent(fieldType))
                    {
                        Component reference = Shared(fieldType);
                        if (reference == null && depth < MaxBuildDepth)
                        {
                            // A name containing "prefab" in any case goes under the holder as a
                            // template; e.g. entryPrefab becomes a template, while runeInfoPopup
                            // becomes a child of its owner. Either way the new object is named
                            // after the field.
                            bool template = field.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
                            reference = Build(fieldType, template ? PrefabHolder() : owner.transform, field.Name, depth + 1);
                        }
                        // With nothing to reuse and the depth limit reached, the field stays
                        // unset.
                        if (reference != null)
                        {
                            field.SetValue(owner, reference);
                        }
                    }
                    else if (fieldType.IsArray && !typeof(UnityEngine.Object).IsAssignableFrom(fieldType.GetElementType()) && fieldType.GetElementType().IsSerializable && fieldType.GetElementType().Assembly == projectAssembly)
                    {
                        // An array of plain serializable project classes becomes an empty array,
                        // so code that loops over it sees no items rather than null.
                        field.SetValue(owner, Array.CreateInstance(fieldType.GetElementType(), 0));
                    }
                }
            }
        }

        /// <summary>
        /// Gives every scroll view its viewport and content.
        /// </summary>
        static void CompleteScrollViews(Transform root)
        {
            // Inactive scroll views are included, since most built screens are still inactive
            // here.
            foreach (ScrollRect scroll in root.GetComponentsInChildren<ScrollRect>(true))
            {
                if (scroll.viewport == null)
                {
                    scroll.viewport = Rect(scroll.transform, "Viewport");
                }
                if (scroll.content == null)
                {
                    // Content goes under the viewport, whether the viewport came from the prefab
                    // or was just made.
                    scroll.content = Rect(scroll.viewport, "Content");
                }
            }
        }

        static bool IsUnset(object value)
        {
            UnityEngine.Object unityObject = value as UnityEngine.Object;
            // A destroyed Unity object is a non-null C# reference that Unity's == reports as null;
            // casting to UnityEngine.Object applies that check.
            return value == null || (unityObject != null && unityObject == null);
        }

        static bool IsProjectComponent(Type type)
        {
            // Only concrete MonoBehaviours from this assembly can be built here; AddComponent
            // cannot add an abstract type.
            return typeof(MonoBehaviour).IsAssignableFrom(type) && !type.IsAbstract && type.Assembly == projectAssembly;
        }

        /// <summary>
        /// The object being built that holds this one, a screen this menu already has, or the
        /// scene's singleton of that type.
        /// </summary>
        Component Shared(Type type)
        {
            // Searches from the end, so the innermost enclosing object of that type or a subtype
            // wins.
            Component component = building.FindLast(b => type.IsInstanceOfType(b));
            if (component != null)
            {
                return component;
            }
            if (built.TryGetValue(type, out component))
            {
                return component;
            }
            // Looks for a public static instance field typed exactly as the field's type. Without
            // FlattenHierarchy, a static declared on a base class is not found.
            FieldInfo instance = type.GetField("instance", BindingFlags.Public | BindingFlags.Static);
            if (instance != null && instance.FieldType == type)
            {
                component = instance.GetValue(null) as Component;
                if (component != null)
                {
                    return component;
                }
            }
            return null;
        }

        Transform PrefabHolder()
        {
            if (prefabHolder == null)
            {
                // Made on first use under the factory and kept inactive, so templates placed under
                // it never run.
                GameObject holder = new GameObject("Prefabs", typeof(RectTransform));
                holder.transform.SetParent(transform, false);
                holder.SetActive(false);
                prefabHolder = holder.transform;
            }
            return prefabHolder;
        }
    }
}
