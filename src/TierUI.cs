/*
 * Builds and animates a scrolling ladder of eighteen tier entries (tiers 0 to 17) with
 * season-reset markers between them. Show rebuilds the entries from tier 17 down, so list index
 * equals 17 minus tier, which is the mapping InverseTierPosition relies on. When the static
 * pending flag is set and the wait flag is clear, Update starts a delayed tier-change animation.
 * That animation calls Show with the animation flag, then plays an up or a down sequence that
 * scrolls from the previous tier to the current one. Each frame, Update also decides whether a
 * sticky footer should show the nearest season-reset marker below the footer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

public class TierUI : MonoBehaviour
{
    public TierEntryUI tierEntryPrefab;
	public SeasonResetMarkerUI seasonResetMarkerPrefab;
    public RectTransform tierEntryContainer;
    public ScrollRect scroll;
    public ScrollRect backgroundScroll;
    /// <summary>
    /// Multiplier from the main scroll's normalized y to the background's, e.g. 0.5 with an amount
    /// of 0.3 puts the background at 0.15.
    /// </summary>
    public float backgroundScrollAmount;
    /// <summary>
    /// Added to a tier's centre y in GetTierScrollPos to shift where that tier lands in the
    /// viewport.
    /// </summary>
    public float scrollPositionOffset;
    public PopupHandler disabler;
    public CanvasGroup contentGroup;
    public SeasonResetMarkerUI seasonResetFooter;
    public RectTransform footer;
    public PopupHandler prestigeBattleChestInfo;

    public bool TierShowPending {get;set;}

    /// <summary>
    /// When pending is set and wait is clear, the next Update starts the delayed animation and
    /// clears pending; PreviousTier is the tier it animates from.
    /// </summary>
    public static bool tierChangeAnimationPending;
    public static bool tierChangeAnimationWait;
    public static int PreviousTier;
    public float fadeInDuration = 0.5f;
    public float tierChangeLoadDelay = 1f;
    public float tierUpAnimDuration = 0.2f;
    public Ease tierUpAnimEase = Ease.Linear;
    public Vector3 glowPunchSize;
    public Vector3 iconPunchSize;
    public float tierUpGlowScale = 1.2f;
    public Ease tierUpGlowEase = Ease.Linear;
    public float tierUpGlowScaleDuration = 0.35f;
    public float punchDuration = 0.4f;
    public Color greyscaleGlowColor;
    public float cardSaturationDelay;
    public AnimationCurve tierScrollAnimationCurve;
    public string tierSectionLevelupSfx;
    public string tierCardLevelupSfx;

    private List<TierEntryUI> tierEntries = new List<TierEntryUI>();
    private List<SeasonResetMarkerUI> seasonResetMarkers = new List<SeasonResetMarkerUI>();
    private Sequence tierUpSequence;
    private Sequence tierDownSequence;
    /// <summary>
    /// -1 until Show reads the player's tier; Reset sets it back before rebuilding.
    /// </summary>
    private int playerTier = -1;
    /// <summary>
    /// Root canvas whose world camera projects the footer and markers into viewport space in
    /// Update.
    /// </summary>
    private Canvas canv;

    void Awake()
    {
        // Walks to the topmost ancestor and takes the Canvas found there.
        Transform t = transform;

        while(t.parent != null)
            t = t.parent;

        canv = t.GetComponent<Canvas>();
        scroll.onValueChanged.AddListener(ScrollValueChanged);
    }

    public void ScrollValueChanged(Vector2 value)
    {
        backgroundScroll.verticalNormalizedPosition = value.y * backgroundScrollAmount;
    }

    public void Update()
    {
        // Pending is cleared as soon as the coroutine starts, so one request gives one animation;
        // the wait flag holds the request back without losing it.
        if(tierChangeAnimationPending && !tierChangeAnimationWait)
        {
            StartCoroutine(DoTierChangeDelayed());
            tierChangeAnimationPending = false;
        }

        // A marker counts as above when its viewport y lies between the footer and the top of the
        // screen, and as below when it is at or under the footer. bestVpY keeps the last above
        // marker seen, and bestSeasonReset keeps the first below marker in list order, which is
        // the one created for the highest tier.
        bool foundAbove = false;
        bool foundBelow = false;
        int bestSeasonReset = -1;
        float bestVpY = 0f;

        Vector2 coords = canv.worldCamera.WorldToViewportPoint(footer.position);        

        for(int i=0; i<seasonResetMarkers.Count; i++)
        {
            RectTransform rt = seasonResetMarkers[i].trans;
            Vector2 footerCoords = canv.worldCamera.WorldToViewportPoint(rt.position);

            if(footerCoords.y > coords.y && footerCoords.y < 1.0f)
            {
                foundAbove = true;
                bestVpY = footerCoords.y;
            }

            if(footerCoords.y <= coords.y)
            {
                foundBelow = true;

                if(bestSeasonReset == -1)
                    bestSeasonReset = i;
            }
        }
            
        // The footer hides once a marker is visible above it or none lies below; if that visible
        // marker sits in the lower half of the screen, the alpha drops to 0 at once.
        if(seasonResetFooter.isShowing && (foundAbove || !foundBelow))
        {
            if(foundAbove && bestVpY < 0.5f)
                seasonResetFooter.canvG.alpha = 0f;
            
            seasonResetFooter.FadeOut();
        }
        else if(!seasonResetFooter.isShowing && !foundAbove && foundBelow && bestSeasonReset != -1)
        {
            if((foundAbove && bestVpY < 0.5f) || !foundAbove)
                seasonResetFooter.canvG.alpha = 1f;

            seasonResetFooter.FadeIn();
            seasonResetFooter.Initialize(seasonResetMarkers[bestSeasonReset].victoryPointReset);
        }
    }

    private IEnumerator DoTierChangeDelayed()
    {
        // TierShowPending stays true through the load delay and the start of the animation.
        TierShowPending = true;

        yield return new WaitForSeconds(tierChangeLoadDelay);

        DoTierChangeAnimation(GameMaster.instance.pmc, PreviousTier);

        TierShowPending = false;
    }

    public void Reset()
    {
        // Rebuilds without the animation flag, so Show scrolls straight to the current tier.
        playerTier = -1;
		Show(GameMaster.instance.pmc, false);
    }

    public void ShowPrestigeBattleChestInfo()
    {
        prestigeBattleChestInfo.Show();
    }

    public void HidePrestigeBattleChestInfo()
    {
        prestigeBattleChestInfo.Hide();
    }

    public void Show(PlayerModelCoordinator pmc, bool doingTierChangeAnim = false)
    {
        MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;
        disabler.Show();

        // seasonReset starts at the last TierResetRules value. Walking from tier 17 down, a marker
        // is placed above a tier whenever that tier's rule drops below the running value, and
        // always above tier 8; the marker shows the value before the drop. E.g. rules of 10 for
        // tiers 17 to 12 and 7 for tier 11 put a marker reading 10 above tier 11, and the running
        // value becomes 7.
        int seasonReset = metaRuleset.TierResetRules[metaRuleset.TierResetRules.Count-1];
        playerTier = pmc.player.PlayerProgress.Tier;

        tierEntryContainer.localPosition = Vector3.zero;

        ClearTierEntries();
        
		List<int> upcomingCards = Card.GetUpcomingCards(GameMaster.instance.MetaRuleset, GameMaster.instance.ClientTimeUTC(), CardType.Any);

        // Tier count is fixed at 18, and tierEntries[0] is tier 17.
        for(int i=17; i >= 0; i--)
        {
            if(metaRuleset.TierResetRules[i] < seasonReset || i == 8)
            {
                SeasonResetMarkerUI seasonReset_ = Instantiate(seasonResetMarkerPrefab, tierEntryContainer);
                seasonReset_.Initialize(seasonReset);
                seasonResetMarkers.Add(seasonReset_);
                seasonReset = metaRuleset.TierResetRules[i];
            }
            TierEntryUI tierEntry = Instantiate(tierEntryPrefab, tierEntryContainer);
            tierEntry.transform.localScale = Vector3.one;
            tierEntry.Initialize(i, pmc, playerTier, doingTierChangeAnim, upcomingCards);
            tierEntries.Add(tierEntry);
        }

        // Content starts hidden: the plain path fades it in from SetScrollPosition, and the
        // animated paths fade it in within their sequences.
        contentGroup.alpha = 0f;

        if(!doingTierChangeAnim)
        {
            StartCoroutine(SetScrollPosition());
        }
            
        // The main menu header stays hidden while the ladder is open; Hide turns it back on.
        pmc.mainMenu.headerUI.gameObject.SetActive(false);
    }

    private IEnumerator SetScrollPosition()
    {
        //scroller is switched off when tierui is shown in mainmenu.show below (in awake)
        //wait a frame for it to be switched back for the first time
        yield return null; 
        scroll.verticalNormalizedPosition = GetTierScrollPos(playerTier);
        // Scroll is set first, then 0.25 s pass before the content fades in, so it appears already
        // positioned.
        yield return new WaitForSeconds(0.25f);
        contentGroup.DOFade(1f, fadeInDuration);
    }

    public void Hide()
    {
        // Kills a running tier-up sequence so it stops tweening after the ladder closes.
        if(tierUpSequence != null)
        {
            tierUpSequence.Kill();
            tierUpSequence = null;
        }

        disabler.Hide();
        GameMaster.instance.pmc.mainMenu.headerUI.gameObject.SetActive(true);
    }

    private void ClearTierEntries()
    {
        // Destroy removes objects at the end of the frame, but the lists are cleared now so new
        // entries index from 0.
        for(int i=tierEntries.Count-1; i>=0; i--)
        {
            Destroy(tierEntries[i].gameObject);
        }

        tierEntries.Clear();

        for(int i=seasonResetMarkers.Count-1; i>=0; i--)
        {
            Destroy(seasonResetMarkers[i].gameObject);
        }
            
        seasonResetMarkers.Clear();      
    }

    public void DoTierChangeAnimation(PlayerModelCoordinator pmc, int previousTier)
    {
        Show(pmc, true);

        // Equal tiers take the tier-down path.
        if(playerTier > previousTier)
        {
            StartCoroutine(StartTierUpAnimation(pmc, previousTier));
        }
        else
        {
            StartCoroutine(StartTierDownAnimation(pmc, previousTier));
        }
    }

    private IEnumerator StartTierUpAnimation(PlayerModelCoordinator pmc, int previousTier)
    {
        // Waits one frame after Show built the entries before reading their positions.
        yield return null;

        List<int> upcoming = Card.GetUpcomingCards(GameMaster.instance.MetaRuleset, GameMaster.instance.ClientTimeUTC(), CardType.Any);

        AudioManager.instance.PlayUISound(tierSectionLevelupSfx, 1f);
        // Starts at the previous tier and greys the new tier with every card unfound, so they can
        // be revealed.
        scroll.verticalNormalizedPosition = GetTierScrollPos(previousTier);
        tierEntries[InverseTierPosition(playerTier)].SetGrayscale(pmc, true, false);

        for(int i=0; i<tierEntries[InverseTierPosition(playerTier)].cards.Count; i++)
            tierEntries[InverseTierPosition(playerTier)].cards[i].MarkCardUnfound();

        // Timeline: fade from 0 to 0.25 s, a 0.25 s gap, the scroll for tierUpAnimDuration
        // (restoring the new tier's colour when it ends), then the icon punch. The shine sweeps
        // from x -280 to 280 over 0.5 s, starting at 1.6 s absolute.
        tierUpSequence = DOTween.Sequence();
        Tweener fadeTween = contentGroup.DOFade(1f, 0.25f);
        Tweener scrollTween = scroll.DOVerticalNormalizedPos(GetTierScrollPos(playerTier), tierUpAnimDuration).SetEase(tierScrollAnimationCurve).OnComplete(
            delegate {tierEntries[InverseTierPosition(playerTier)].SetGrayscale(pmc, false, true);}
        );
        Tweener iconPunch = tierEntries[InverseTierPosition(playerTier)].battlefieldRect.DOPunchScale(iconPunchSize, punchDuration);
        tierEntries[InverseTierPosition(playerTier)].iconShine.gameObject.SetActive(true);
        tierEntries[InverseTierPosition(playerTier)].iconShine.anchoredPosition = new Vector2(-280f, 0f);
        Tweener tierShineMove = tierEntries[InverseTierPosition(playerTier)].iconShine.DOAnchorPosX(280f, 0.5f);

        tierUpSequence.Append(fadeTween);
        tierUpSequence.AppendInterval(0.25f);
        tierUpSequence.Append(scrollTween);
        tierUpSequence.Append(iconPunch);
        tierUpSequence.Insert(1.6f, tierShineMove);
        tierUpSequence.Play();

        // Card reveals begin after tierUpAnimDuration + 0.9 s (1.1 s at the default 0.2) and then
        // come one every 0.22 s.
        yield return new WaitForSeconds(tierUpAnimDuration+0.9f);

        for(int i=0; i<tierEntries[InverseTierPosition(playerTier)].cards.Count; i++)
        {
            float delay = 0.22f;

            yield return new WaitForSeconds(delay);

            AudioManager.instance.PlayUISound(tierCardLevelupSfx, 1f); //play level up sfx for every new card

            // A card that is upcoming and not yet owned becomes coming soon; any other card is
            // marked found.
            if(upcoming.Contains(tierEntries[InverseTierPosition(playerTier)].cards[i].cardId) && !pmc.player.HasCard(tierEntries[InverseTierPosition(playerTier)].cards[i].cardId))
                tierEntries[InverseTierPosition(playerTier)].cards[i].MarkCardComingSoon();
            else
                tierEntries[InverseTierPosition(playerTier)].cards[i].MarkCardFound();

            tierEntries[InverseTierPosition(playerTier)].cards[i].contentRoot.GetComponent<RectTransform>().DOPunchScale(new Vector3(0.05f, 0.05f, 0.05f), 0.2f, 1, 1f);
            tierEntries[InverseTierPosition(playerTier)].cards[i].tierOpenParticles.Play();
        }

        // Prestige rewards are ungreyed only when the new tier equals the season best and the
        // chest is still grey.
        if(playerTier == pmc.player.PlayerProgress.CurrentSeasonBestTier && tierEntries[InverseTierPosition(playerTier)].prestigeChestReward.isGray)
        {
            tierEntries[InverseTierPosition(playerTier)].prestigeChestReward.SetGrayscale(false);
            tierEntries[InverseTierPosition(playerTier)].prestigeChestFanfare.Play();
            tierEntries[InverseTierPosition(playerTier)].prestigeBattleReward.SetGrayscale(false);
        }
    }

    private IEnumerator StartTierDownAnimation(PlayerModelCoordinator pmc, int previousTier)
    {
        yield return null;

        scroll.verticalNormalizedPosition = GetTierScrollPos(previousTier);

        tierDownSequence = DOTween.Sequence();

        List<int> upcoming = Card.GetUpcomingCards(GameMaster.instance.MetaRuleset, GameMaster.instance.ClientTimeUTC(), CardType.Any);

        Tweener fadeTween = contentGroup.DOFade(1f, 0.25f);
        Tweener scrollTween = scroll.DOVerticalNormalizedPos(GetTierScrollPos(playerTier), tierUpAnimDuration).SetEase(tierScrollAnimationCurve);
        Tweener iconPunch = tierEntries[InverseTierPosition(playerTier)].battlefieldRect.DOPunchScale(new Vector3(0.05f, 0.05f, 0.05f), punchDuration);
        // The tier just lost is the previous tier, or playerTier + 1 when the tiers are equal;
        // at the top tier there is none above.
        int lostTier = Mathf.Max(previousTier, playerTier + 1);
        bool hasLostTier = InverseTierPosition(lostTier) >= 0;
        Tweener oldIconPunch = null;
        if(hasLostTier)
            oldIconPunch = tierEntries[InverseTierPosition(lostTier)].battlefieldRect.DOPunchScale(new Vector3(0.05f, 0.05f, 0.05f), punchDuration);
        Tweener newContainerPunch = tierEntries[InverseTierPosition(playerTier)].GetComponent<RectTransform>().DOPunchScale(new Vector3(0.02f, 0.02f, 0.02f), punchDuration);

        // Timeline: fade, a gap until 1.45 s, the old tier's icon punch at 0.3 s, the scroll from
        // 1.45 s, then a 0.7 s gap, the new icon punch at 2.2 s and the container punch at 2.3 s.
        // OnComplete greys the lost tier when everything ends.
        tierDownSequence.Append(fadeTween);
        tierDownSequence.AppendInterval(1.2f);
        if(oldIconPunch != null)
            tierDownSequence.Insert(0.3f, oldIconPunch);
        tierDownSequence.OnComplete(delegate { if(hasLostTier) tierEntries[InverseTierPosition(lostTier)].SetGrayscale(pmc, true, false);}); //override grayscale as a safety precaution
        tierDownSequence.Append(scrollTween);
        tierDownSequence.AppendInterval(0.7f);
        tierDownSequence.Insert(2.2f, iconPunch);
        tierDownSequence.Insert(2.3f, newContainerPunch);
        tierDownSequence.Play();

        // After 0.6 s, each card of the lost tier flips every 0.2 s: upcoming cards become coming
        // soon, and the rest become unfound.
        yield return new WaitForSeconds(0.6f);

        for(int i=0; hasLostTier && i<tierEntries[InverseTierPosition(lostTier)].cards.Count; i++)
        {
            float delay = 0.2f;
            yield return new WaitForSeconds(delay);
            tierEntries[InverseTierPosition(lostTier)].cards[i].contentRoot.GetComponent<RectTransform>().DOPunchScale(new Vector3(0.05f, 0.05f, 0.05f), 0.2f, 0, 0f);

            if(upcoming.Contains(tierEntries[InverseTierPosition(lostTier)].cards[i].cardId))
                tierEntries[InverseTierPosition(lostTier)].cards[i].MarkCardComingSoon();
            else
                tierEntries[InverseTierPosition(lostTier)].cards[i].MarkCardUnfound();   
        }
    }

    public float GetTierScrollPos(int tier)
    {
        // The two ends are pinned, so no layout is read for tiers 0 and 17.
        if(tier == 0)
            return 0;
        else if(tier == 17)
            return 1f;

        // Example: content 3000 and viewport 1000 give 2000 of scroll. A tier at anchored y -1500
        // with height 200 and zero offset gives -1400; adding 2000 gives 600, and 600 / 2000 =
        // 0.3.
        RectTransform scrollContent = scroll.content.GetComponent<RectTransform>();

        //determine total amount of scrollable distance
        float totalScrollHeight = scrollContent.rect.height - scroll.viewport.rect.height;

        //get scroll content y coordinate for this tier in 
        //coordinate space of the scroll content
        RectTransform tierRect = tierEntries[InverseTierPosition(tier)].GetComponent<RectTransform>();
        float anchoredTierY = tierRect.anchoredPosition.y;
        float anchoredTierHeightHalf = tierRect.rect.height * 0.5f;
        float desiredScrollY = anchoredTierY + anchoredTierHeightHalf + scrollPositionOffset;

        //get scroll content y position in coordinate space of the SCROLLVIEW
        //by comparison of bottoms of scrollContent and scrollBox,
        //since both should have same top and bottom ancestors
        desiredScrollY = totalScrollHeight + desiredScrollY;

        //finally, convert to normalized value
        return desiredScrollY / totalScrollHeight;
    }

    private int InverseTierPosition(int tier)
    {
        // Maps a tier to its list index, e.g. tier 17 to 0 and tier 0 to 17; tier 18 gives -1,
        // which hasLostTier uses to detect that no tier lies above.
        return 17 - tier;
    }
}
