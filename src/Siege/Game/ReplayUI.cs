/*
 * Runs the replay window. Each Initialize clears the old entries and requests replay headers for
 * the current player. When the headers arrive, OnReplaysLoaded puts replays where the player is in
 * neither slot under featured and the rest under the player's own replays, each in its own
 * container. SelectReplays and SelectFeatured switch tabs by recoloring the frame and swapping the
 * active display, and can also punch and glow the chosen tab. The share popup remembers a selected
 * entry's index, and OnSharePress sends that replay to the player's clan as a clan message with a
 * JSON payload. Viewed battle times live in a static dictionary that Awake loads from PlayerPrefs
 * and SaveViewedBattles writes back.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

// Namespace
namespace Dalvodor.Siege.Game
{
    // Class
    public class ReplayUI : MonoBehaviour
    {
        public ReplayDisplayItem replayPrefab;
        public PopupHandler disabler;
        public GameObject replayDisplay;
        public GameObject featuredDisplay;

        public RectTransform replaysContainer;
        public RectTransform featuredContainer;

        public Button replaysButton;
        public Button featuredButton;

        public RectTransform myReplayTabRect;
        public RectTransform featuredReplayTabRect;
        public RectTransform pageContainer;

        public GameObject noplayerreplays;
        public GameObject nofeaturedreplays;

        public GameObject leftTopEdge;
        public GameObject rightTopEdge;
        public GameObject shareReplayPopup;
        public GameObject loadingIcon;

        public List<Image> lightRecolorTargets;
        public List<Image> darkRecolorTargets;

        public InputField replayShareMessage;
        public ui.EmojiText replayEmojiText;

        public Color featureReplayLightColor;
        public Color featureReplayDarkColor;
        public Color selfReplayLightColor;
        public Color selfReplayDarkColor;

        public float tabScaleDuration;
        public float tabScaleX;
        public float tabScaleY;
        public float tabGlowDuration;
        public RectTransform featuredRect;
        public Image featuredGlow;
        public Color featuredGlowColor;
        public RectTransform replayRect;
        public Image replayGlow;
        public Color replayGlowColor;

        public float footerButtonsAspectRatio = 6.07f;
        private Tweener tabPunchTween;
        private Tweener tabGlowTween;

        /// <summary>
        /// Static, so it is shared by every instance. It is loaded in Awake and persisted as JSON
        /// under the "viewedBattles" PlayerPrefs key.
        /// </summary>
        public static Dictionary<string, DateTime> viewedBattles = new Dictionary<string, DateTime>();

        private PlayerModelCoordinator pmc;
        /// <summary>
        /// Holds the entries of both containers together, in header order. ShowSharePopup stores an
        /// index into this single list, not into either container.
        /// </summary>
        public List<ReplayDisplayItem> replayDisplayItems { get; set; }
        /// <summary>
        /// Stays -1 until ShowSharePopup sets it. OnSharePress returns without doing anything while
        /// it is outside the list's range.
        /// </summary>
        private int selectedReplayIndex = -1;
        
        public void Awake()
        {
            // A missing or empty stored value keeps the initial empty dictionary. Otherwise the
            // deserialized dictionary replaces it.
            string seenReplaysJSON = PlayerPrefs.GetString("viewedBattles", string.Empty);
            if (!string.IsNullOrEmpty(seenReplaysJSON))
            {
                viewedBattles = JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(seenReplaysJSON);
            }
        }

        public void Start()
        {

        }

        /// <summary>
        /// In offline mode it returns at once, leaving pmc and any existing entries untouched.
        /// Otherwise it hides both empty-state markers and starts the header fetch only when a
        /// player is known. It then destroys old entries, starts a fresh list and shows the
        /// featured tab. The fetched headers arrive later through OnReplaysLoaded.
        /// </summary>
        public void Initialize(PlayerModelCoordinator pmc)
        {
            if (GameMaster.instance.offlineMode)
            {
                return;
            }

            this.pmc = pmc;
            nofeaturedreplays.SetActive(false);
            noplayerreplays.SetActive(false);
            loadingIcon.SetActive(false);

            if (pmc != null && pmc.player != null)
            {
                new FetchReplayHeaders().Send(pmc.player.PublicProfileID, OnReplaysLoaded);
                loadingIcon.SetActive(true);
            }

            // The list is null before the first Initialize, hence the check.
            if (replayDisplayItems != null)
            {
                for (int i = 0; i < replayDisplayItems.Count; ++i)
                    Destroy(replayDisplayItems[i].gameObject);
            }

            replayDisplayItems = new List<ReplayDisplayItem>();
            
            SelectFeatured();
        }

        /// <summary>
        /// Writes the dictionary to PlayerPrefs under the same key Awake reads, after dropping
        /// entries by comparing their stored time with the client clock plus seven days.
        /// </summary>
        public static void SaveViewedBattles()
        {
            // Keys are collected first and removed in a second loop because a Dictionary cannot be
            // modified while it is being enumerated.
            List<string> removeIDs = new List<string>();
            foreach (var pair in viewedBattles)
            {
                if (pair.Value > GameMaster.instance.ClientTimeUTC() + TimeSpan.FromDays(7))
                {
                    removeIDs.Add(pair.Key);
                }
            }
            foreach (var id in removeIDs)
            {
                viewedBattles.Remove(id);
            }

            PlayerPrefs.SetString("viewedBattles", JsonConvert.SerializeObject(viewedBattles));
        }

        /// <summary>
        /// Re-initializes on every open, so headers are fetched again each time. The main menu
        /// scroll lock set here is released in Hide.
        /// </summary>
        public void Show()
        {
            Initialize(GameMaster.instance.pmc);
            GameMaster.instance.pmc.mainMenu.SetScrollLock(true);
            disabler.Show();
            PlayOpenTween();
        }
        
        /// <summary>
        /// Any running openSequence is killed first. ShowSharePopup uses the same field, so
        /// starting either animation stops the other.
        /// </summary>
        public void PlayOpenTween()
        {
			if (openSequence != null)
			{
				openSequence.Kill();
				openSequence = null;
			}
			openSequence = DOTween.Sequence();

			// The window starts at 85% scale and eases to full scale over 0.25 s, with the slight
			// overshoot of OutBack.
			disabler.transform.localScale = Vector3.one * 0.85f;
			var windowScale = disabler.transform.DOScale(1.00f, 0.25f)
				.SetEase(Ease.OutBack);
			openSequence.Join(windowScale);

			openSequence.Play();
		}

        public void Hide()
        {
            GameMaster.instance.pmc.mainMenu.SetScrollLock(false);
            disabler.Hide();
        }

        /// <summary>
        /// Unlike Initialize, this does not clear anything up front. Old entries are destroyed only
        /// when OnReplaysLoaded runs.
        /// </summary>
        public void LoadReplayHeaders()
        {
            if (GameMaster.instance.offlineMode)
            {
                return;
            }

            if (pmc != null && pmc.player != null)
            {
                new FetchReplayHeaders().Send(pmc.player.PublicProfileID, OnReplaysLoaded);
                loadingIcon.SetActive(true);
            }

        }

        /// <summary>
        /// Both empty-state markers start visible, and each is hidden once a header lands in its
        /// container, so an empty list shows both. Each header must have at least two players,
        /// because slots 0 and 1 are read. The method ends on the featured tab.
        /// </summary>
        public void OnReplaysLoaded(List<BattleHeader> replayHeaders)
        {
            for (int i = 0; i < replayDisplayItems.Count; ++i)
                Destroy(replayDisplayItems[i].gameObject);
            replayDisplayItems.Clear();

            nofeaturedreplays.SetActive(true);
            noplayerreplays.SetActive(true);
            loadingIcon.SetActive(false);

            foreach (var header in replayHeaders)
            {
                if (header.players[0].PlayerProfileID != pmc.player.PublicProfileID &&
                    header.players[1].PlayerProfileID != pmc.player.PublicProfileID)
                {
                    nofeaturedreplays.SetActive(false);

                    ReplayDisplayItem item = Instantiate(replayPrefab, featuredContainer);

                    item.transform.localScale = Vector3.one;
                    item.Initialize(header, pmc, true);
                    replayDisplayItems.Add(item);
                }
                else
                {
                    noplayerreplays.SetActive(false);

                    ReplayDisplayItem item = Instantiate(replayPrefab, replaysContainer);
                    item.transform.localScale = Vector3.one;
                    item.Initialize(header, pmc, false);
                    replayDisplayItems.Add(item);

                }
            }

            SelectFeatured();
           
        }

        /// <summary>
        /// Hides only when the window is displayed, so calling it on a closed window leaves the
        /// scroll lock alone.
        /// </summary>
        public void ResetUI()
        {
            if(disabler.IsDisplayed)
            {
                Hide();
            }
        }
  
        public void RefreshUI()
        {
            // Both containers are scrolled back to their origin on every tab switch.
            replaysContainer.anchoredPosition = Vector2.zero;
            featuredContainer.anchoredPosition = Vector2.zero;
            RefreshShareButtons();
        }

        /// <summary>
        /// Kills running tab tweens and restores both tabs' scale and glow color, so a new punch
        /// starts from rest instead of stacking on a half-finished one.
        /// </summary>
        private void ResetTabTweens()
        {
			if(tabPunchTween != null)
				tabPunchTween.Kill();
			if(tabGlowTween != null)
				tabGlowTween.Kill();

			featuredRect.localScale = Vector3.one;
			featuredGlow.color = featuredGlowColor;

			replayRect.localScale = Vector3.one;
			replayGlow.color = replayGlowColor;
		}

        /// <summary>
        /// Re-runs the entry animation of every item in both containers. It disables this tab's own
        /// button so it cannot be reselected. It then moves the other tab's parent to first
        /// sibling, which under Unity UI ordering draws it behind the active tab.
        /// </summary>
        public void SelectReplays(bool animateTab = false)
        {
			foreach (var target in lightRecolorTargets)
				target.color = selfReplayLightColor;
			foreach (var target in darkRecolorTargets)
				target.color = selfReplayDarkColor;
			
			leftTopEdge.SetActive(true);
            rightTopEdge.SetActive(false);

            for(int i = 0; i < replayDisplayItems.Count; i ++)
            {
                replayDisplayItems[i].itemAnimateIn();
            }

            replaysButton.interactable = false;
            featuredButton.interactable = true;

            replayDisplay.gameObject.SetActive(true);
            featuredDisplay.gameObject.SetActive(false);

			featuredButton.transform.parent.SetAsFirstSibling();

			RefreshUI();

			if (animateTab)
			{
				ResetTabTweens();

				// The tab punches by (tabScaleX, tabScaleY) and springs back over tabScaleDuration
				// with five oscillations. Its glow starts fully opaque and fades to the configured
				// glow color.
				tabPunchTween = replayRect.DOPunchScale(new Vector3(tabScaleX, tabScaleY, 0f), tabScaleDuration, vibrato: 5);

				replayGlow.color = new Color(replayGlowColor.r, replayGlowColor.g, replayGlowColor.b, 1f);
				tabGlowTween = replayGlow.DOColor(replayGlowColor, tabGlowDuration).SetEase(Ease.OutCubic);
			}
        }

        /// <summary>
        /// Mirrors SelectReplays for the featured tab: the other colors, the right edge, and the
        /// replays tab pushed behind.
        /// </summary>
        public void SelectFeatured(bool animateTab = false)
        {
			foreach (var target in lightRecolorTargets)
				target.color = featureReplayLightColor;
			foreach (var target in darkRecolorTargets)
				target.color = featureReplayDarkColor;

            leftTopEdge.SetActive(false);
            rightTopEdge.SetActive(true);

            for(int i = 0; i < replayDisplayItems.Count; i ++)
            {
                replayDisplayItems[i].itemAnimateIn();
            }

            replaysButton.interactable = true;
            featuredButton.interactable = false;

            replayDisplay.gameObject.SetActive(false);
            featuredDisplay.gameObject.SetActive(true);

			replaysButton.transform.parent.SetAsFirstSibling();

			RefreshUI();

			if(animateTab)
			{
				ResetTabTweens();

				tabPunchTween = featuredRect.DOPunchScale(new Vector3(tabScaleX, tabScaleY, 0f), tabScaleDuration, vibrato: 5);

				featuredGlow.color = new Color(featuredGlowColor.r, featuredGlowColor.g, featuredGlowColor.b, 1f);
				tabGlowTween = featuredGlow.DOColor(featuredGlowColor, tabGlowDuration).SetEase(Ease.OutCubic);
			}
        }

        public void RefreshShareButtons()
        {
            // Null before the first Initialize, in which case there is nothing to refresh.
            if (replayDisplayItems == null)
                return;

            foreach (var item in replayDisplayItems)
            {
                item.RefreshShareButton();
            }
        }

        private Sequence openSequence;

		/// <summary>
		/// Stores the index for OnSharePress and clears the message field. The popup's backdrop
		/// Image fades from alpha 0 to 0.75 over 0.5 s while its first child pops from 85% to full
		/// scale over 0.25 s.
		/// </summary>
		public void ShowSharePopup(int replayIndex)
        {
            selectedReplayIndex = replayIndex;
            shareReplayPopup.SetActive(true);
            replayShareMessage.text = string.Empty;

            if (openSequence != null)
            {
                openSequence.Kill();
                openSequence = null;
            }

            openSequence = DOTween.Sequence();

            var popupFade = shareReplayPopup.GetComponent<Image>();
            var windowTransform = shareReplayPopup.transform.GetChild(0);

            var startColor = popupFade.color;
            startColor.a = 0f;
            popupFade.color = startColor;

            var popupFadeIn = popupFade.DOFade(0.75f, 0.5f)
                .SetEase(Ease.OutQuint);
            openSequence.Append(popupFadeIn);

            windowTransform.localScale = Vector3.one * 0.85f;
            var popupPopIn = windowTransform.DOScale(1.00f, 0.25f)
                .SetEase(Ease.OutBack);
            openSequence.Join(popupPopIn);

            openSequence.Play();
        }

        public void HideSharePopup()
        {
            shareReplayPopup.SetActive(false);
        }

        /// <summary>
        /// Checks run in order: coordinator present, index in range, player in a clan, replay not
        /// already in the clan hub, and a non-blank message. The first two fail silently. The
        /// others show a localized floating text, and every failure leaves the popup open.
        /// </summary>
        public void OnSharePress()
        {
            if (GameMaster.instance == null || GameMaster.instance.pmc == null)
            {
                return;
            }
            if (selectedReplayIndex < 0 || selectedReplayIndex >= replayDisplayItems.Count)
            {
                return;
            }

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            if (string.IsNullOrEmpty(pmc.player.ClanID))
            {
                pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("ReplayNotInClanError"), Color.white);
                return;
            }

            if(pmc.mainMenu.clanScreen.clanHub.HasSharedReplay(replayDisplayItems[selectedReplayIndex].header.matchGUID))
            {
                pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("ReplayAlreadySharedError"), Color.white);
                return;
            }

            if(string.IsNullOrEmpty(replayShareMessage.text.Trim()))
            {
                pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("EmptyMessageWarning"), Color.white);
                return;
            }

            // Copies display name, clan name and the three clan art values for both header
            // players, so the clan message can render without fetching the replay.
            ReplayDisplayPayload payload = new ReplayDisplayPayload()
            {
                ShareMessage = replayShareMessage.text.Trim(),
                P1DisplayName = replayDisplayItems[selectedReplayIndex].header.players[0].DisplayName,
                P2DisplayName = replayDisplayItems[selectedReplayIndex].header.players[1].DisplayName,
                P1ClanName = replayDisplayItems[selectedReplayIndex].header.players[0].ClanName,
                P2ClanName = replayDisplayItems[selectedReplayIndex].header.players[1].ClanName,

                P1ClanBackground = replayDisplayItems[selectedReplayIndex].header.players[0].ClanBackground,
                P1ClanBorder = replayDisplayItems[selectedReplayIndex].header.players[0].ClanBorder,
                P1ClanIcon = replayDisplayItems[selectedReplayIndex].header.players[0].ClanIcon,

                P2ClanBackground = replayDisplayItems[selectedReplayIndex].header.players[1].ClanBackground,
                P2ClanBorder = replayDisplayItems[selectedReplayIndex].header.players[1].ClanBorder,
                P2ClanIcon = replayDisplayItems[selectedReplayIndex].header.players[1].ClanIcon
            };

            string payloadJson = JsonConvert.SerializeObject(payload);

            if (!string.IsNullOrEmpty(payloadJson))
            {
                pmc.SendClanMessage(new ClanMessage()
                {
                    messageType = ClanMessageType.ShareReplay,
                    ReplayID = replayDisplayItems[selectedReplayIndex].header.matchGUID,
                    MessageText = payloadJson
                });
            }

            // The popup closes and the menu scrolls to the clan page even when the payload JSON
            // was empty and no message was sent.
            HideSharePopup();
            pmc.mainMenu.ScrollToClanPage();
        }

        /// <summary>
        /// Mirrors the input field into the emoji text on each change, so the preview matches what
        /// will be shared.
        /// </summary>
        public void ValueChanged()
        {
            string changedText = replayShareMessage.text;
            replayEmojiText.text = changedText;          
        }

    }
}
