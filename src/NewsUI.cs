using DG.Tweening;
using Newtonsoft.Json.Linq;
using SRF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

/// <summary>
/// News and inbox panel. It keeps unread flags and seen markers in PlayerPrefs and rebuilds its
/// lists only while the panel is displayed.
/// </summary>
public class NewsUI : MonoBehaviour
{
    public enum Tabs
    {
        None = 0,
        News,
        Inbox
    };


    /// <summary>
    /// Starts as None, so the first SetTab call always applies.
    /// </summary>
    Tabs currentTab;

    public GameObject NewsItemPrefab;
    public GameObject InboxItemPrefab;

    public PopupHandler disabler;
    public GameObject newsNotification;
    public GameObject inboxNotification;
    public ScrollRect newsScroll;
    public RectTransform pageContainer;
    public RectTransform newsContentContainer;
    public ScrollRect inboxScroll;
    public RectTransform inboxContentContainer;
    public List<GameObject> tabs;
    public List<GameObject> tabShadows;

    public List<Image> darkBackgroundImages;
    public List<Image> lightBackgroundImages;
    public Color blueLightBackground;
    public Color blueDarkBackground;
    public Color greenLightBackground;
    public Color greenDarkBackground;

    public Image newsTab;
    public Image inboxTab;

    public float tabScaleDuration;
    public float tabScaleX;
    public float tabScaleY;

    public float tabGlowDuration;

    public RectTransform newsButtonRect;
    public Image newsButtonGlow;
    public Color newsGlowColor;

    public RectTransform inboxButtonRect;
    public Image inboxButtonGlow;
    public Color inboxGlowColor;

    Tweener tabPunchTween;
    Tweener tabGlowTween;

    public static NewsUI instance;

    private PlayerModelCoordinator pmc;
    public bool hasMessages { get; set; }
    public bool hasCollectMessages { get; set; }
    public bool hasNews { get; set; }
    public int latestSeenNews { get; set; }
    public int latestSeenInbox { get; set; }
    public GameObject inboxEmptyMsg;

    public float lastCheckedNews { get; set; }

    public void Awake() 
    {
        instance = this;
        // Starting 300 seconds in the past makes Update fetch on the first frame. At unscaledTime
        // 0.1 the gap is 300.1, which is over the limit.
        lastCheckedNews = -300f;
    }

    public void OnDestroy() 
    {
        if (instance == this) 
        {
            instance = null;
        }
    }

    Sequence openSequence;

    public void FetchTheNews()
    {
        if (GameMaster.instance == null || GameMaster.instance.offlineMode) 
        {
            return;
        }
        // Stamped before sending, so Update does not fire a second request while this one is
        // pending.
        lastCheckedNews = Time.unscaledTime;
        new GetNewsWebRequest().Send();
    }

    void Update()
    {
        // Refetches after 300 seconds of unscaled time, but not during a battle. In offline mode
        // FetchTheNews returns without stamping, so this check passes every frame and returns
        // early each time.
        if (GameMaster.instance != null && Time.unscaledTime - lastCheckedNews > 300f && !GameMaster.instance.IsInABattle())
        {
            FetchTheNews();
        }
    }

	public void Show(PlayerModelCoordinator pmc, bool forceTabAnimation = false)
	{
        this.pmc = pmc;
        disabler.Show();
        RefreshUI();
        // Opens on Inbox whenever there are unread messages or rewards to collect.
        SetTab(hasMessages || hasCollectMessages ? Tabs.Inbox : Tabs.News, forceTabAnimation);
		if (!disabler.IsDisplayed)
		{
            PlayOpenTween();
		}
	}

    string theNewsJson;
    public void RefreshUI() 
    {
        if (GameMaster.instance.offlineMode) {
            return;
        }
        DisplayInboxMessages();
        GotTheNews(theNewsJson);
    }

	public void Hide()
	{
		if (disabler.IsDisplayed)
		{
            disabler.Hide();
            // 1 is the top, so the next open starts at the top of both lists.
            newsScroll.verticalNormalizedPosition = 1f;
            inboxScroll.verticalNormalizedPosition = 1f;
            GameMaster.instance.pmc.mainMenu.battleScreen.SetNewsNotification();
        }
	}    

    public void PlayOpenTween()
    {
        // Kills any running open animation so repeated Show calls do not stack scale tweens.
        if (openSequence != null) 
        {
            openSequence.Kill();
            openSequence = null;
        }
        openSequence = DOTween.Sequence();
        // Grows from 85% to full size over 0.25 seconds.
        pageContainer.localScale = Vector3.one * 0.85f;
        Tweener t1 = pageContainer.DOScale(1f, 0.25f).SetEase (Ease.OutQuart);
        openSequence.Join (t1);
        openSequence.Play ();
    }

    private void SetTab(Tabs theTab, bool animateTab = false)
    {
        // Selecting the tab already shown does nothing. Badges, seen markers and the tab animation
        // only change when the tab actually switches.
        if (currentTab == theTab)
        { 
            return;        
        }
        currentTab = theTab;

        newsScroll.gameObject.SetActive(false);
        inboxScroll.gameObject.SetActive(false);
        newsNotification.SetActive(hasNews);
        inboxNotification.SetActive(hasMessages);

        switch(theTab)
        {
            case Tabs.News:
            {
                newsScroll.gameObject.SetActive(true);
                newsNotification.SetActive(false);
                // 0 is the PlayerPrefs default meaning nothing seen, so it is never saved. The
                // marker is saved only while there is unread news.
                if (hasNews && latestSeenNews != 0) 
                {
                    PlayerPrefs.SetInt ("LatestNewsSeen", latestSeenNews);
                }
                // The badge flag is cleared only while the panel is showing. A tab switch while it
                // is hidden keeps the flag.
                if (disabler.IsDisplayed) 
                {
                    hasNews = false;
                }

                // Each SetAsFirstSibling pushes the earlier ones back. When these share a parent,
                // tab 1 and its shadow end up behind tab 0 and its shadow.
                tabs[0].transform.SetAsFirstSibling ();
                tabShadows[0].transform.SetAsFirstSibling ();
                tabs[1].transform.SetAsFirstSibling ();
                tabShadows[1].transform.SetAsFirstSibling ();


                foreach (var img in darkBackgroundImages) 
                {
                    img.color = blueDarkBackground;
                }

                foreach (var img in lightBackgroundImages) 
                {
                    img.color = blueLightBackground;
                }

                if (animateTab) 
                {
                    StartCoroutine(AnimateTab(newsButtonRect, newsButtonGlow, newsGlowColor)); 
                }

                break;
            }
            case Tabs.Inbox:
            {
                inboxScroll.gameObject.SetActive(true);
                inboxNotification.SetActive(false);

                if (hasMessages && latestSeenInbox != 0) 
                {
                    PlayerPrefs.SetInt ("LatestInboxSeen", latestSeenInbox);
                }
                if (disabler.IsDisplayed) 
                {
                    hasMessages = false;
                }
                // Mirror of the News order: tab 0 and its shadow end up behind tab 1.
                tabs[1].transform.SetAsFirstSibling ();
                tabShadows[1].transform.SetAsFirstSibling ();
                tabs[0].transform.SetAsFirstSibling ();
                tabShadows[0].transform.SetAsFirstSibling ();

                foreach (var img in darkBackgroundImages) 
                {
                    img.color = greenDarkBackground;
                }

                foreach (var img in lightBackgroundImages) 
                {
                    img.color = greenLightBackground;
                }

                if (animateTab) 
                {
                    StartCoroutine(AnimateTab(inboxButtonRect, inboxButtonGlow, inboxGlowColor)); 
                }

                break;
            }
        }
    }

    private IEnumerator AnimateTab(RectTransform buttonRect, Image buttonGlow, Color buttonGlowColor)
    {
        // The tweens start one frame after SetTab.
        yield return null;

        // Both buttons go back to rest scale and colour, so a punch on one tab never leaves the
        // other mid-animation.
        ResetTabTweens();
        tabPunchTween = buttonRect.DOPunchScale (new Vector3(tabScaleX, tabScaleY, 0f), tabScaleDuration, 5, 1f);
        // The glow jumps to full alpha, then fades back to the configured colour over
        // tabGlowDuration.
        buttonGlow.color = new Color(buttonGlowColor.r, buttonGlowColor.g, buttonGlowColor.b, 1f);
        tabGlowTween = buttonGlow.DOColor(buttonGlowColor, tabGlowDuration).SetEase(Ease.Linear);

    }

    private void ResetTabTweens()
    {
        if (tabPunchTween != null) 
        {
            tabPunchTween.Kill ();
        }

        if (tabGlowTween != null) 
        {
            tabGlowTween.Kill ();
        }
        newsButtonRect.localScale = Vector3.one;
        newsButtonGlow.color = newsGlowColor;
        inboxButtonRect.localScale = Vector3.one;
        inboxButtonGlow.color = inboxGlowColor;
    }

    public void NewsTabClick() 
    {
        SetTab(Tabs.News, true);
    }

    public void InboxTabClick() 
    {
        SetTab(Tabs.Inbox, true);
    }

    public void DisplayInboxMessages() 
    {
        Player player = GameMaster.instance.pmc.player;
        if (disabler.IsDisplayed)
        {
            // Destroy takes effect at the end of the frame, so the child indices stay valid while
            // this loop runs. The EmptyLabel child is kept.
            for (int i = 0; i < inboxContentContainer.childCount; i++)
            {
                if (inboxContentContainer.GetChild (i).gameObject.name != "EmptyLabel") 
                {
                    GameObject.Destroy (inboxContentContainer.GetChild (i).gameObject);
                }
            }
        }

        // Inbox entries are stamped in minutes since this date to compare with the int in
        // LatestInboxSeen. An entry created 2001-01-02 00:00 gives 1440.
        DateTime since = new DateTime(2001, 1, 1);
        latestSeenInbox = PlayerPrefs.GetInt("LatestInboxSeen", 0);
        // Newest first. The first entry newer than the saved marker sets latestSeenInbox to the
        // newest stamp.
        var sortedList = from entry in player.Inbox.entries orderby entry.Created descending select entry;
        hasCollectMessages = false;
        inboxEmptyMsg.SetActive (true);
        foreach(PlayerInboxEntry ie in sortedList)
        {
            DateTime checkTime = ie.Created;
            TimeSpan span = new TimeSpan(checkTime.Ticks - since.Ticks);
            int minutes = (int)span.TotalMinutes;
            // hasMessages is only ever set here, never cleared, so it stays true until SetTab
            // clears it with the panel showing. Redundant clan invites and daily login bonuses
            // advance the marker but never raise the badge.
            if (minutes > latestSeenInbox)
            {
                latestSeenInbox = minutes;
                if (!IsRedundantClanInviteMessage(ie) && ie.EntryType != InboxEntryType.DailyLoginBonus)
                {
                    hasMessages = true;
                }
            }
            // Invites to the clan the player is already in are never shown. They are deleted on
            // the server below.
            if (disabler.IsDisplayed && !IsRedundantClanInviteMessage(ie))
            {
                inboxEmptyMsg.SetActive (false);
                GameObject newDisplayItem = GameObject.Instantiate(NewsItemPrefab, inboxContentContainer);
                newDisplayItem.transform.localScale = Vector3.one;

                NewsItem newInboxItem = newDisplayItem.GetComponent<NewsItem>();

                switch(ie.EntryType)
                {
                    case InboxEntryType.ClanInvite:
                        {
                            DisplayClanInviteMessage(ie, newInboxItem);
                            break;
                        }
                    case InboxEntryType.JoinClanRequest:
                        {
                            DisplayJoinClanRequest(ie, newInboxItem, player);
                            break;
                        }                        
                    case InboxEntryType.ClanMessage:
                    case InboxEntryType.ClanMessageDirect:
                        {
                            DisplayClanMessage(ie, newInboxItem);
                            break;
                        }
                    case InboxEntryType.CustomerServiceMessage:
                    {
                        DisplayCustomerServiceMessage(ie, newInboxItem);
                        hasCollectMessages = true;
                        break;
                    }
                    case InboxEntryType.KickNotification:
                    {
                        DisplayKickNotification(ie, newInboxItem);
                        break;
                    }
                    case InboxEntryType.PrestigeAward:
                    {
                        DisplayPrestigeAwardMessage(ie, newInboxItem);
                        hasCollectMessages = true;
                        break;
                    }
                    case InboxEntryType.DailyLoginBonus:
                    {
                        // The daily bonus swaps the generic item for InboxItemPrefab. Every other
                        // entry type uses NewsItemPrefab.
                        GameObject.Destroy(newDisplayItem);
                        GameObject loginBonusDisplayItem = GameObject.Instantiate(InboxItemPrefab, inboxContentContainer);
                        loginBonusDisplayItem.transform.localScale = Vector3.one;
                        NewsItem loginBonusItem = loginBonusDisplayItem.GetComponent<NewsItem>();
                        DisplayDailyLoginBonusMessage(ie, loginBonusItem);
                        hasCollectMessages = true;
                        break;
                    }

                }
            }

            if (IsRedundantClanInviteMessage(ie))
            {
                // A null item skips the collapse animation. When the request completes, the panel
                // is shown again, which rebuilds the list.
                RemoveInboxMessage(ie.id, null);
            }
        }
        GameMaster.instance.pmc.mainMenu.battleScreen.SetNewsNotification();
    }

    bool IsRedundantClanInviteMessage(PlayerInboxEntry message)
    {
        return message.EntryType == InboxEntryType.ClanInvite && message.ClanID == GameMaster.instance.pmc.player.ClanID;
    }

    private void DisplayClanInviteMessage(PlayerInboxEntry message, NewsItem newInboxItem)
    {
        string buttonTitle = string.Format(ScriptLocalization.Get("ClanInviteHeader"), message.ClanName);
        string bodyText = string.Format(ScriptLocalization.Get("ClanInviteMessage"), message.ClanName, message.PlayerName);

        newInboxItem.Setup(message.Created, buttonTitle, bodyText, null, UIStringUtils.Text("Accept", "Accept"),
            () =>
            {
                // Accepting is refused with a popup while the player already has a clan. Otherwise
                // the server join carries the invite id.
                if (!string.IsNullOrEmpty(pmc.player.ClanID))
                {
                    InfoPopupUI.instance.ShowInfo(ScriptLocalization.Get("JoinClanFail_InClan"), ScriptLocalization.Get("JoinClanFail_Header"));
                }
                else
                {
                    new JoinClanWebRequest().Send(message.ClanID, message.id);
                }
            },
            UIStringUtils.Text("Decline", "Decline"),
            () =>
            {
                RemoveInboxMessage(message.id, newInboxItem);
            },
            0, 0, 0, 0, 0,
            message.ClanID, 0, 0, string.Empty);
    }

    private void DisplayKickNotification(PlayerInboxEntry message, NewsItem newInboxItem)
    {
        newInboxItem.Setup(message.Created, ScriptLocalization.Get("KickNotificationTitle"), string.Format(ScriptLocalization.Get("KickNotification"), message.ClanName, message.PlayerName),
            null, UIStringUtils.Text("Accept", "Accept"), () =>
            {
                RemoveInboxMessage(message.id, newInboxItem);
            });
    }

    private void DisplayCustomerServiceMessage(PlayerInboxEntry message, NewsItem newInboxItem)
    {
        int goldAward = message.GoldAward;
        int xpAward = message.ExperienceAward;
        int gemAward = message.GemAward;
        int dustAward = message.DustAward;
		int runeAward = message.RuneAward;

        newInboxItem.Setup(message.Created, ExtractLocalizedMessage.Extract(message.UserHeading), ExtractLocalizedMessage.Extract(message.UserText),
            null, UIStringUtils.Text("Accept", "Accept"), () =>
            {
                RemoveInboxMessage(message.id, newInboxItem);
                if (message.ChestAwards.Length > 0 || message.CardAwards.Length > 0)
                {
                    Hide();
                }
            }, null, 
            null, xpAward, goldAward, gemAward, dustAward, runeAward, string.Empty, message.ChestAwards.Length > 0 ? message.ChestAwards[0] : 0);
    }

    private void DisplayDailyLoginBonusMessage(PlayerInboxEntry message, NewsItem newInboxItem)
    {
        MetaRuleset ruleset = GameMaster.instance.MetaRuleset;

        // DayAward is zero-based, so DayAward 0 is shown as day 1.
        string heading = string.Format(ScriptLocalization.Get("LoginRewardHeading"), message.DayAward + 1);

        string bodyText = (ScriptLocalization.Get("LoginRewardToday") + "\r\n\r\n");
        if (message.GemAward > 0) bodyText += (ScriptLocalization.Get("Gems") + " : x" + message.GemAward + "\r\n");
        if (message.GoldAward > 0) bodyText += (ScriptLocalization.Get("Gold") + " : x" + message.GoldAward + "\r\n");
        if (message.DustAward > 0) bodyText += (ScriptLocalization.Get("Dust") + " : x" + message.DustAward + "\r\n");
        if (message.CardAwards.Length > 0)
        {
            MetaCardRule card = ruleset.GetCardRule(message.CardAwards[0]);
            // Only the first card and first chest award are listed. They are skipped when the
            // ruleset has no matching rule.
            if (card != null) bodyText += (ScriptLocalization.Get(Names.CardNames[card.CardId] + "_Name") + " : x" + message.CardAwardQuantities[0] + "\r\n");
        }
        if (message.ChestAwards.Length > 0)
        {
            ChestContentsRarityRule chest = ruleset.GetChestById(message.ChestAwards[0]);
            if (chest != null) bodyText += (ScriptLocalization.Get(chest.ChestName + "_Name") + "\r\n");
        }

        bodyText += "\r\n" + string.Format(ScriptLocalization.Get("LoginRewardTomorrow")) + "\r\n\r\n";

        // Clamps to the last row of the reward table, so a streak past its end previews the final
        // day again. With 7 rows and DayAward 6 the index is min(6, 7) = 6.
        int tomorrowsIndex = Math.Min(ruleset.ConsecutiveLoginDayRewards.Count - 1, message.DayAward + 1);
        LoginDayReward nextDay = ruleset.ConsecutiveLoginDayRewards[tomorrowsIndex];

        if (nextDay.GemAward > 0) bodyText += (ScriptLocalization.Get("Gems") + ": x" + nextDay.GemAward + "\r\n");
        if (nextDay.GoldAward > 0) bodyText += (ScriptLocalization.Get("Gold") + ": x" + nextDay.GoldAward + "\r\n");
        if (nextDay.DustAward > 0) bodyText += (ScriptLocalization.Get("Dust") + ": x" + nextDay.DustAward + "\r\n");
        if (nextDay.CardAward > 0)
        {
            MetaCardRule card = ruleset.GetCardRule(nextDay.CardAward);
            if (card != null) bodyText += (ScriptLocalization.Get(Names.CardNames[card.CardId] + "_Name") + ": x" + nextDay.CardQuantity + "\r\n");
        }
        if (nextDay.ChestAward > 0)
        {
            ChestContentsRarityRule chest = ruleset.GetChestById(nextDay.ChestAward);
            if (chest != null) bodyText += (ScriptLocalization.Get(chest.ChestName + "_Name") + "\r\n");
        }

        newInboxItem.Setup(message.Created, heading, bodyText,
            null, UIStringUtils.Text("Accept", "Accept"), () =>
            {
                RemoveInboxMessage(message.id, newInboxItem);
            }, null,
            null, 0, message.GoldAward, message.GemAward, message.DustAward, message.RuneAward, string.Empty, message.ChestAwards.Length > 0 ? message.ChestAwards[0] : 0);
    }

    private void DisplayPrestigeAwardMessage(PlayerInboxEntry message, NewsItem newInboxItem)
    {
        // Expects at least one chest award and tier. Index 0 is read without a length check, both
        // here and in the Accept handler.
        string chestTier = ScriptLocalization.Get(string.Format("PrestigeTier_{0}", message.ChestAwardTiers[0]));
        string description = string.Format(ScriptLocalization.Get("PrestigeRewardDescription"), chestTier);

        newInboxItem.Setup(message.Created, ScriptLocalization.Get("PrestigeRewardTitle"), description,
            null, UIStringUtils.Text("Accept", "Accept"), () =>
            { 
                pmc.mainMenu.chestPopupUI.Initialize(message.ChestAwards[0], message.ChestAwardTiers[0]);
                RemoveInboxMessage(message.id, newInboxItem); 
            },
            null,
            null, 0, 0, 0, 0, 0, string.Empty, message.ChestAwards[0]);
    }

    private void DisplayJoinClanRequest(PlayerInboxEntry message, NewsItem newInboxItem, Player player)
    {
        string buttonTitle = string.Format(ScriptLocalization.Get("JoinRequestHeader"), message.PlayerName);
        string bodyText = string.Format(ScriptLocalization.Get("JoinRequest"), message.PlayerName);

        newInboxItem.Setup(message.Created, buttonTitle, bodyText, null, UIStringUtils.Text("Accept", "Accept"), 
            () =>
            {
                GameMaster.instance.pmc.SendInviteMessage(player, message.PlayerPublicProfileID);
                RemoveInboxMessage(message.id, newInboxItem);
            },
            UIStringUtils.Text("Decline", "Decline"), 
            () => 
            {
                RemoveInboxMessage(message.id, newInboxItem);
            },
            0, 0, 0, 0, 0,
            string.Empty, 0, 0, message.PlayerPublicProfileID);
    }


    private void DisplayClanMessage(PlayerInboxEntry message, NewsItem newInboxItem)
    {
        // Falls back to Member when no clan is loaded or the sender is not in the roster.
        ClanRank rank = ClanRank.Member;
        if (GameMaster.instance.pmc.playerClan != null && GameMaster.instance.pmc.playerClan.Members.ContainsKey(message.PlayerPublicProfileID))
        {
            rank = GameMaster.instance.pmc.playerClan.Members[message.PlayerPublicProfileID];
        }

        // The rank key is "ClanRank" followed by the enum's numeric value.
        string buttonTitle = string.Format(ScriptLocalization.Get("MessageTitle"), ScriptLocalization.Get(string.Format("ClanRank{0}", (int)rank)),
                                            message.PlayerName);
        newInboxItem.Setup(message.Created, buttonTitle, message.UserText);
    }

    private void RemoveInboxMessage(string messageid, NewsItem newsItem)
    {
        if (newsItem != null)
        {
            Sequence s = DOTween.Sequence();
            RectTransform rect = newsItem.GetComponent<RectTransform>();
            VerticalLayoutGroup layout = newsItem.GetComponent<VerticalLayoutGroup>();
            CanvasGroup cg = newsItem.GetComponent<CanvasGroup>();
            // Collapses the item to zero height over 0.4 seconds before it disappears.
            Tweener t1 = rect.DOScale(new Vector3(1f, 0f, 0f), 0.4f).SetEase(Ease.InQuart);
            s.Insert(0f, t1);
            s.AppendCallback(() =>
            {
                // The item is only hidden here. The rebuild in DisplayInboxMessages destroys it.
                newsItem.gameObject.SetActive(false);
                // The server removal is sent only after the collapse finishes. Its callback
                // reopens the panel with a tab animation, and that rebuilds both lists.
                new RemoveInboxMessageRequest().Send(messageid, () => { pmc.mainMenu.battleScreen.newsUI.Show(pmc, true); });
            });
            s.Play();
        }
        else
        {
            new RemoveInboxMessageRequest().Send(messageid, () => { pmc.mainMenu.battleScreen.newsUI.Show(pmc, true); });
        }
    }

    public void GotTheNews(string json) 
    {
        // Null or empty JSON leaves the cached news, the flags and the list unchanged.
        if (json == null || json == "") 
        {
            return;
        }
        // Cached so RefreshUI can rebuild the list without fetching again.
        theNewsJson = json;
        DateTime since = new DateTime(2001, 1, 1);
        if (disabler.IsDisplayed) 
        {
            newsContentContainer.DestroyChildren ();
        }

        // Unlike hasMessages, hasNews is recomputed from scratch on every parse.
        hasNews = false;
        JObject obj = JObject.Parse(json);
        IList<JToken> news = obj["news"].Children().ToList();
        latestSeenNews = PlayerPrefs.GetInt("LatestNewsSeen", 0);
        foreach (JToken token in news) 
        {
            string headline = null;
            string txt = null;
            string btnTxt = null;
            string buttonDoTxt = null;
            string imgURL = null;

            string culture = LocalizationManager.CurrentLanguageCode.ToLower();

            DateTime createdAt = token["date"].Value<DateTime>();
            // Items dated after the client's UTC clock are skipped.
            if(DateTime.Compare(GameMaster.instance.ClientTimeUTC(), createdAt) < 0)
            {
                continue;
            }
            // Items without an end date expire 365 days after their date. An item is hidden once
            // the clock reaches endDate.
            DateTime endDate = createdAt + TimeSpan.FromDays(365);
            JToken tokenEndDate = token["endDate"];
            if (tokenEndDate != null)
            {
                endDate = token["endDate"].Value<DateTime>();
            }
            if (DateTime.Compare(GameMaster.instance.ClientTimeUTC(), endDate) >= 0)
            {
                continue;
            }

            JToken tokenPlatform = token["platform"];
            string platform = string.Empty;
            if (tokenPlatform != null)
            {
                platform = tokenPlatform.Value<string>().ToLower();
                // The editor shows every platform. "all" matches any platform, and the comparison
                // is lowercase.
                if (GameMaster.GetPlatform() != "EDITOR" && platform != "all" && platform != GameMaster.GetPlatform().ToLower())
                {
                    continue;
                }
            }

            JToken tokenBuild = token["build"];
            string build = string.Empty;
            if (tokenBuild != null)
            {
                build = tokenBuild.Value<string>().ToLower();
                // Items whose build is "chinaonly" are skipped outside the editor. Any other build
                // value is shown.
                if (GameMaster.GetPlatform() != "EDITOR" && build == "chinaonly")
                {
                    continue;
                }
            }

            // Items are stamped as minutes since 2001-01-01, the same scale as the LatestNewsSeen
            // pref. An item dated 2001-01-02 00:00 gives 1440. The newest stamp becomes
            // latestSeenNews and raises hasNews even while the panel is hidden, so the badge works
            // without drawing anything.
            TimeSpan span = new TimeSpan(createdAt.Ticks - since.Ticks);
            int minutes = (int)span.TotalMinutes;
            if (minutes > latestSeenNews) // Something new
            {                
                latestSeenNews = minutes;
                hasNews = true;
            }

            if (disabler.IsDisplayed) 
            {
                // Languages are matched in array order and every match overwrites the previous
                // one, so whichever of "en" or the current language comes last wins. Fields the
                // later match lacks keep the earlier match's value; an image from "en" survives if
                // the local entry has none.
                IList<JToken> languages = token["languages"].Children().ToList();
                foreach (JToken l in languages) 
                {
                    string code = l["language"].Value<string>();
                    if (code == "en" || code == culture) 
                    {
                        headline = l["headline"].Value<string>();
                        txt = l["text"].Value<string>();
                        var btnToken = l["button"];
                        var linkToken = l["link"];
                        if (btnToken != null && linkToken != null)
                        {
                            btnTxt = btnToken.Value<string>();
                            buttonDoTxt = linkToken.Value<string>();
                        }
                        var imageToken = l["image"];
                        if (imageToken != null)
                        {
                            imgURL = imageToken.Value<string>();
                        }
                    }
                }

                // An item with no "en" or current-language entry is not listed but still counts
                // toward hasNews.
                if (headline != null) 
                {
                    Debug.Log("News Item: " + headline);
                    GameObject go = GameObject.Instantiate(NewsItemPrefab, newsContentContainer);
                    go.transform.localScale = Vector3.one; // prefab sometimes gets messed up for some reason... this should hopefully fix it
                    NewsItem item = go.GetComponent<NewsItem>();
                    if (btnTxt != null) 
                    {
                        item.Setup(createdAt, headline, txt, buttonDoTxt, btnTxt, () =>
                        { 
                            Application.OpenURL(buttonDoTxt);
                        }, null, null, 0, 0, 0, 0, 0, string.Empty, 0, 0, string.Empty, imgURL);
                    }
                    else 
                    {
                        item.Setup(createdAt, headline, txt, null, null, null, null, null, 0, 0, 0, 0, 0, string.Empty, 0, 0, string.Empty, imgURL);
                    }
                }
            }
        }

        // The social-page prompt is listed until its button is pressed. hasViewedFB is set on the
        // first parse, so it raises the news badge only once.
        if (FB.IsInitialized)
        {
            int visitedFB = PlayerPrefs.GetInt("hasVisitedFB", 0);
            int viewedFB = PlayerPrefs.GetInt("hasViewedFB", 0);
            if (visitedFB == 0)
            {
                if (disabler.IsDisplayed)
                {
                    GameObject go = GameObject.Instantiate(NewsItemPrefab, newsContentContainer);
                    go.transform.localScale = Vector3.one; // prefab sometimes gets messed up for some reason... this should hopefully fix it
                    NewsItem item = go.GetComponent<NewsItem>();
                    item.Setup(DateTime.MinValue, 
                               ScriptLocalization.Get("LikeOnFBTitle"), 
                               ScriptLocalization.Get("LikeOnFBMessage"), 
                               null,
                               ScriptLocalization.Get("LikeOnFBButton"), () =>
                               {
                                   PlayerPrefs.SetInt("hasVisitedFB", 1);
                                   Application.OpenURL("https://www.facebook.com/SiegeWorldWarII");
                                   // Removes the prompt at once instead of waiting for the next
                                   // rebuild.
                                   GameObject.Destroy(go);
                               });
                }
                if (viewedFB == 0)
                {
                    hasNews = true;
                }
                PlayerPrefs.SetInt("hasViewedFB", 1);
            }
        }
        // Only reached after a non-empty response has been parsed.
        GameMaster.instance.pmc.mainMenu.newsFetched = true;
        GameMaster.instance.pmc.mainMenu.battleScreen.SetNewsNotification();
    }
}
