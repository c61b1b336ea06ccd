using System;
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The menu hub: a row of pages (shop, deck, battle, clan, challenges) scrolled sideways by
    /// the footer buttons, the header with the player's stats, the popups every page shares, and
    /// short floating messages. Screens that must not be left lock the page scroll under their own
    /// id until they release it.
    /// </summary>
    public class MainMenuUI : MonoBehaviour
    {
        public const int ShopPage = 0;
        public const int DeckBuildingPage = 1;
        public const int BattlePage = 2;
        public const int ClanPage = 3;
        public const int ChallengesPage = 4;

        /// <summary>
        /// The page the menu opens on when it comes back from a battle or a replay.
        /// </summary>
        public static int startingPage = BattlePage;

        /// <summary>
        /// Set when matchmaking was cancelled, so coming back does not pop the card of the day up.
        /// </summary>
        public static bool DisableCOTDVoteTrigger;

        public RectTransform pageContainer;
        public float pageWidth = 1080f;
        public float pageScrollDuration = 0.3f;
        public float slowPageScrollDuration = 1f;
        public MainMenuFooterButtonUI[] pageButtons;
        public HeaderStatAnimationUI headerUI;

        public BattleScreenUI battleScreen;
        public DeckBuildingUI deckBuilder;
        public ShopUI Shop;
        public ClanUI clanScreen;
        public ChallengesUI challengeUI;
        public TierUI tierUI;
        public VictoryRewardUI victoryRewardUI;
        public ChestPopupUI chestPopupUI;
        public UnlockChestPopupUI unlockChestPopup;
        public CardInfoPanelUI infoPanel;
        public CardLevelUpUI cardLeveUpUI;
        public PlayerProfileUI playerProfileUI;
        public RuneSelectionUI runeSelectionUI;
        public SpecialOfferCarouselUI launchCarousel;
        public CardOfTheDayUI cardOfTheDayUI;

        public CanvasGroup floatingTextGroup;
        public TextMeshProUGUI floatingText;
        public float floatingTextDuration = 2f;
        public GameObject specialChallengeCallout;
        public RectTransform flyingStatIconPrefab;

        public bool newsFetched;
        public bool levelUpPending;
        public bool socialAuthDone;
        public bool ShopHasBundleOffer;
        public bool scrollToGold;
        public bool scrollToGems;
        public bool scrollToDeals;
        public bool scrollToChests;

        public int currentTierPage { get; private set; }
        public bool IsScrollLocked { get { return scrollLocks.Count > 0; } }

        private PlayerModelCoordinator pmc;
        private readonly HashSet<int> scrollLocks = new HashSet<int>();
        private Tweener pageTween;
        private Sequence floatingTextSequence;
        private bool scrollToGemsSlow;
        private int headerCountsRunning;

        /// <summary>
        /// Sets every page up for the player; UIFactory calls it once the menu is built.
        /// </summary>
        public void Initialize(PlayerModelCoordinator pmc)
        {
            this.pmc = pmc;
            floatingTextGroup.alpha = 0f;
            headerUI.Refresh(pmc.player);
            deckBuilder.Initialize(pmc);
            Shop.Initialize(pmc);
            clanScreen.Initialize(pmc);
            battleScreen.Initialize(pmc);
            runeSelectionUI.Initialize(pmc);
            if (GameMaster.instance.CurrentChallenges != null)
            {
                RefreshSpecialChallengeCallout(GameMaster.instance.CurrentChallenges.Challenges);
                challengeUI.RefreshUI(GameMaster.instance.CurrentChallenges.Challenges);
            }
            challengeUI.ShowChallengeSelectionScreen();
            ScrollToPage(startingPage, 0f);
        }

        /// <summary>
        /// The menu scene is showing again: the first time after login, or after a battle or a
        /// replay.
        /// </summary>
        public void OnMenuSceneActivated(bool firstActivation)
        {
            if (!firstActivation)
            {
                RefreshUIs();
            }
            ScrollToPage(startingPage, 0f);
            startingPage = BattlePage;
            if (launchCarousel.showSpecialOfferPending && pmc.player.currentActiveTutorial == Tutorial.None)
            {
                launchCarousel.ShowSpecialOffer();
            }

            if (!DisableCOTDVoteTrigger && pmc.cardOfTheDayInfo != null)
            {
                cardOfTheDayUI.ShowIfNotChangingSoon(pmc.cardOfTheDayInfo);
            }
            DisableCOTDVoteTrigger = false;
        }

        /// <summary>
        /// Redraws every page from the current player.
        /// </summary>
        public void RefreshUIs()
        {
            if (pmc == null || pmc.player == null)
            {
                return;
            }
            // A count into the header runs from the totals it shows up to the new ones.
            if (!battleScreen.pendingHeaderUpdate && headerCountsRunning == 0)
            {
                headerUI.Refresh(pmc.player);
            }
            deckBuilder.RefreshUI(true);
            clanScreen.RefreshUI();
            for (int i = 0; i < battleScreen.chests.Length; i++)
            {
                battleScreen.InitializeChestSlot(i, false);
            }
            battleScreen.SetNewsNotification();
            battleScreen.RefreshPlayerBanner();
            runeSelectionUI.runeInfoPopup.SetContributeButtonsGreyscale();
        }

        public void SetScrollLock(bool locked, int id = 0)
        {
            if (locked)
            {
                scrollLocks.Add(id);
            }
            else
            {
                scrollLocks.Remove(id);
            }
        }

        /// <summary>
        /// A footer button: moves to its page unless a screen holds the scroll lock.
        /// </summary>
        public void OnPageButtonPress(int page)
        {
            if (IsScrollLocked)
            {
                return;
            }
            ScrollToPage(page, pageScrollDuration);
        }

        public void ScrollToShopPage(bool slow)
        {
            ScrollToPage(ShopPage, slow ? slowPageScrollDuration : pageScrollDuration);
        }

        public void GotoGemShopSlow()
        {
            scrollToGemsSlow = true;
            ScrollToPage(ShopPage, slowPageScrollDuration);
        }

        public void ScrollToDeckBuildingPage()
        {
            ScrollToPage(DeckBuildingPage, pageScrollDuration);
        }

        public void ScrollToBattlePage()
        {
            ScrollToPage(BattlePage, pageScrollDuration);
        }

        public void ScrollToClanPage()
        {
            ScrollToPage(ClanPage, pageScrollDuration);
        }

        public void ScrollToChallengesPage()
        {
            ScrollToPage(ChallengesPage, pageScrollDuration);
        }

        void ScrollToPage(int page, float duration)
        {
            currentTierPage = page;
            for (int i = 0; i < pageButtons.Length; i++)
            {
                if (i == page)
                {
                    pageButtons[i].ActivateSelectionVisuals();
                }
                else
                {
                    pageButtons[i].DeactivateSelectionVisuals();
                }
            }

            if (pageTween != null)
            {
                pageTween.Kill();
                pageTween = null;
            }
            float x = -page * pageWidth;
            if (duration <= 0f)
            {
                pageContainer.anchoredPosition = new Vector2(x, pageContainer.anchoredPosition.y);
                OnPageReached(page);
                return;
            }
            pageTween = pageContainer.DOAnchorPosX(x, duration).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                pageTween = null;
                OnPageReached(page);
            });
        }

        /// <summary>
        /// Runs the scroll a deep link or a popup asked for once the shop page is in view.
        /// </summary>
        void OnPageReached(int page)
        {
            if (page != ShopPage || GameMaster.instance.offlineMode)
            {
                return;
            }
            Shop.OnScrollToComplete();
            if (scrollToGemsSlow)
            {
                scrollToGemsSlow = false;
                Shop.ScrollToGemsSlow();
            }
            if (scrollToGold)
            {
                scrollToGold = false;
                Shop.ScrollToGold();
            }
            if (scrollToGems)
            {
                scrollToGems = false;
                Shop.ScrollToGems();
            }
            if (scrollToDeals)
            {
                scrollToDeals = false;
                Shop.ScrollToDeals();
            }
            if (scrollToChests)
            {
                scrollToChests = false;
                Shop.ScrollToChests();
            }
        }

        void OnDisable()
        {
            // The counts stop with the menu, which refreshes the header when it shows again.
            headerCountsRunning = 0;
        }

        void Update()
        {
            if (SocialManager.instance != null && SocialManager.instance.isReadyForRatingPrompt)
            {
                SocialManager.instance.DoAppRating();
            }
            // Deep links set their flag just after asking for the shop page, which may already be
            // in view.
            if (currentTierPage == ShopPage && pageTween == null && !GameMaster.instance.offlineMode && (scrollToGold || scrollToGems || scrollToDeals || scrollToChests))
            {
                OnPageReached(ShopPage);
            }
        }

        public void ShowFloatingText(string text, Color color)
        {
            floatingText.text = text;
            floatingText.color = color;
            if (floatingTextSequence != null)
            {
                floatingTextSequence.Kill();
            }
            floatingTextGroup.alpha = 0f;
            floatingTextSequence = DOTween.Sequence();
            floatingTextSequence.Append(floatingTextGroup.DOFade(1f, 0.2f));
            floatingTextSequence.AppendInterval(floatingTextDuration);
            floatingTextSequence.Append(floatingTextGroup.DOFade(0f, 0.3f));
            floatingTextSequence.Play();
        }

        /// <summary>
        /// Adds rewards to the header: an icon flies from each given position (zero: none) to the
        /// header and the totals count up; onComplete runs once the counting is done.
        /// </summary>
        public void AddHeaderStats(int gold, int gems, int xp, int dust, int runes, Vector3 goldFrom, Vector3 gemsFrom = default(Vector3), Vector3 xpFrom = default(Vector3), Vector3 dustFrom = default(Vector3), Vector3 runesFrom = default(Vector3), Action onComplete = null)
        {
            FlyStatIcon(gold, goldFrom, headerUI.goldLabel.transform);
            FlyStatIcon(gems, gemsFrom, headerUI.gemLabel.transform);
            FlyStatIcon(xp, xpFrom, headerUI.xpLabel.transform);
            FlyStatIcon(dust, dustFrom, deckBuilder.dustAmt.transform);
            FlyStatIcon(runes, runesFrom, battleScreen.runePointIcon);
            headerCountsRunning++;
            StartCoroutine(CountHeaderStats(gold, gems, xp, dust, runes, onComplete));
        }

        void FlyStatIcon(int amount, Vector3 from, Transform target)
        {
            if (amount == 0 || from == Vector3.zero)
            {
                return;
            }
            RectTransform icon = Instantiate(flyingStatIconPrefab, transform);
            icon.position = from;
            icon.DOMoveX(target.position.x, pageScrollDuration * 2f).SetEase(Ease.InCubic);
            icon.DOMoveY(target.position.y, pageScrollDuration * 2f).SetEase(Ease.OutCubic);
            Destroy(icon.gameObject, pageScrollDuration * 2f);
        }

        IEnumerator CountHeaderStats(int gold, int gems, int xp, int dust, int runes, Action onComplete)
        {
            yield return new WaitForSeconds(pageScrollDuration * 2f);
            headerUI.AddGoldDiff(gold);
            headerUI.AddGemDiff(gems);
            headerUI.AddXPDiff(xp);
            if (dust != 0)
            {
                deckBuilder.dustAmt.text = pmc.player.PlayerProgress.CraftingDust.ToString("N0");
            }
            if (runes != 0)
            {
                battleScreen.RefreshRunePoints(pmc.player.Season.RunePoints + pmc.player.PlayerProgress.PermanentRunePoints, true);
            }
            yield return new WaitForSeconds(headerUI.countDuration);
            headerCountsRunning--;
            if (headerCountsRunning == 0 && !battleScreen.pendingHeaderUpdate)
            {
                headerUI.Refresh(pmc.player);
            }
            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Marks the challenges button while a challenge is running.
        /// </summary>
        public void RefreshSpecialChallengeCallout(List<ChallengeRule> challenges)
        {
            DateTime now = GameMaster.instance.ClientTimeUTC();
            bool running = challenges != null && challenges.Exists(rule => rule.StartDate <= now && now < rule.EndDate);
            specialChallengeCallout.SetActive(running);
        }
    }
}
