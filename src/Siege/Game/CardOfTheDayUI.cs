/*
 * Shows a once-per-day popup with the featured card, its description and a countdown to the next
 * change. While enabled, it listens to two coordinator events. A card change goes through
 * ShowIfNotChangingSoon, which checks for other pending popups, the stored last-shown date and the
 * time remaining before Show rebuilds the view and plays a DOTween open sequence. A refresh only
 * rebuilds the card and description. A coroutine updates the countdown once per real-time second,
 * and Hide is ignored while the open sequence is still running.
 */
using System;
using System.Collections;
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class CardOfTheDayUI : MonoBehaviour
	{
		/// <summary>
		/// Set true when the open sequence starts and cleared by its completion callback, so Hide
		/// cannot close the popup mid-animation.
		/// </summary>
		public bool openAnimating { get; set; }

		private void OnEnable()
		{
			StartCoroutine(TimerRefresh());
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			// Removal with -= in OnDisable matches these handlers because delegate equality
			// compares target and method, not the delegate instance.
			pmc.OnCardOfTheDayChanged += new Action<CardOfTheDayPayload>(ShowIfNotChangingSoon);
			pmc.OnCardOfTheDayRefreshed += new Action<CardOfTheDayPayload>(RefreshUI);
		}

		private void OnDisable()
		{
			// Stops the TimerRefresh loop started in OnEnable.
			StopAllCoroutines();
			if (GameMaster.instance == null || GameMaster.instance.pmc == null)
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			pmc.OnCardOfTheDayChanged -= new Action<CardOfTheDayPayload>(ShowIfNotChangingSoon);
			pmc.OnCardOfTheDayRefreshed -= new Action<CardOfTheDayPayload>(RefreshUI);
		}

		public void ShowIfNotChangingSoon(CardOfTheDayPayload payload)
		{
			if (GameMaster.instance == null || GameMaster.instance.pmc == null)
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			// Returning here writes no date, so a later change event can still show the card.
			if (CardReleasePopup.instance != null && CardReleasePopup.instance.pendingNewCardReleasePopup)
			{
				return;
			}
			// Any of these other main-menu displays being visible or pending defers the popup. A
			// pending special offer blocks it only until that offer has been shown once.
			if ((pmc.mainMenu.victoryRewardUI.visible || TierUI.tierChangeAnimationPending || pmc.mainMenu.tierUI.TierShowPending || pmc.mainMenu.tierUI.disabler.IsDisplayed) || (pmc.mainMenu.launchCarousel.showSpecialOfferPending && !pmc.mainMenu.launchCarousel.shownOnce) || pmc.mainMenu.launchCarousel.specialOfferShowing)
			{
				return;
			}
			string lastDateString = PlayerPrefs.GetString("LastCOTDDate", string.Empty);
			DateTime lastShownDate = DateTime.MaxValue;
			// A missing key yields the default string, which fails to parse. TryParse then sets
			// lastShownDate to DateTime.MinValue, replacing the MaxValue initializer, so the check
			// below passes.
			DateTime.TryParse(lastDateString, out lastShownDate);
			// Only the date part is compared, so once today's date is stored, further changes on
			// the same day stop here.
			if (lastShownDate >= GameMaster.instance.pmc.cardOfTheDayTime.Date)
			{
				return;
			}
			DateTime cardOfTheDayTime = GameMaster.instance.pmc.cardOfTheDayTime;
			DateTime dateTime = cardOfTheDayTime.Date.AddDays(1.0);
			// Skips the popup when fewer than 10 minutes remain until the midnight after
			// cardOfTheDayTime. For example, at 23:52 the gap is 8 minutes and nothing shows,
			// while at 23:45 it is 15 and the popup opens.
			if ((dateTime - cardOfTheDayTime).TotalMinutes < 10.0)
			{
				return;
			}
			Show(payload);
		}

		public void Show(CardOfTheDayPayload payload)
		{
			BattleRuleset ruleset = GameMaster.instance.BattleRuleset;
			int cardOfTheDay = payload.CardOfTheDay;
			// When the player's display level is under the ruleset minimum or the card is not
			// playable, nothing opens and no date is stored.
			if (GameMaster.instance.pmc.player.DisplayLevel() < ruleset.MatchRuleset.CardOfTheDayMinPlayerDisplayLevel || !GameMaster.instance.MetaRuleset.IsCardPlayable(cardOfTheDay))
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			// Uses the daily deal at index 1. The deal notice is shown only when that deal is for
			// this card and not yet purchased.
			DailyDeal dailyDeal = pmc.player.StoreContents.DailyDeals[1];
			bool showDealNotice = dailyDeal.CardId == payload.CardOfTheDay && !dailyDeal.Purchased;
			cardOfDayDealNotification.gameObject.SetActive(showDealNotice);
			RefreshUI(payload);
			popupHandler.Show();
			DateTime cardOfTheDayTime = GameMaster.instance.pmc.cardOfTheDayTime;
			// Both ToString and the TryParse in ShowIfNotChangingSoon use the current culture, so
			// the stored date reads back the same way.
			PlayerPrefs.SetString("LastCOTDDate", cardOfTheDayTime.Date.ToString());
			// The sequence runs a short delay, a background fade, the card growing and fading in,
			// an effect-and-sound callback, the card settling with the title and name fading in, a
			// description punch, an optional deal notice, then the timer and button. Each
			// element's configured colour or scale is captured before being reset, so the tweens
			// return it to that value.
			openSequence = DOTween.Sequence();
			openSequence.AppendInterval(0.1f);
			Color backgroundColor = background.color;
			background.color = new Color(0f, 0f, 0f, 0f);
			openSequence.Append(background.DOColor(backgroundColor, backgroundFadeDuration));
			openSequence.AppendInterval(pauseBeforeCard);
			Vector3 cardScale = cardRect.localScale;
			cardRect.localScale = Vector3.one * 0.5f;
			// The card starts at half scale, overshoots by cardPunchScale on every axis, then
			// settles. For example, scale 1 with a punch of 0.1 goes 0.5, then 1.1, then 1.
			openSequence.Append(cardRect.DOScale(cardScale + Vector3.one * cardPunchScale, cardScaleInDuration).SetEase(Ease.InSine));
			cardCanvasGroup.alpha = 0f;
			openSequence.Join(cardCanvasGroup.DOFade(1f, cardScaleInDuration));
			openSequence.AppendCallback(delegate()
			{
				cardEffect.Play();
				AudioManager.instance.PlayUISound(cardDisplaySound, 1f);
			});
			openSequence.Append(cardRect.DOScale(cardScale, cardScaleOutDuration).SetEase(Ease.OutSine));
			Color titleColor = title.color;
			// Only alpha is zeroed, so the tween back to titleColor fades the text in without
			// changing its hue.
			title.color = new Color(title.color.r, title.color.g, title.color.b, 0f);
			openSequence.Join(title.DOColor(titleColor, cardScaleOutDuration));
			Color cardNameColor = cardName.color;
			cardName.color = new Color(cardName.color.r, cardName.color.g, cardName.color.b, 0f);
			openSequence.Join(cardName.DOColor(cardNameColor, cardScaleOutDuration));
			openSequence.AppendInterval(pauseBeforeDesc);
			Vector3 descScale = descRect.localScale;
			descRect.localScale = Vector3.one * descStartScale;
			// The punch takes descPunchDuration in total: half growing past the stored scale by
			// descPunchScale, and half shrinking back.
			openSequence.Append(descRect.DOScale(descScale + Vector3.one * descPunchScale, descPunchDuration * 0.5f).SetEase(Ease.InCubic));
			Color descriptionColor = description.color;
			description.color = new Color(description.color.r, description.color.g, description.color.b, 0f);
			openSequence.Join(description.DOColor(descriptionColor, descPunchDuration * 0.5f));
			openSequence.Append(descRect.DOScale(descScale, descPunchDuration * 0.5f).SetEase(Ease.OutCubic));
			openSequence.AppendInterval(pauseBeforeTimer);
			// When present, the notice fade adds buttonFadeDuration before the timer fades in.
			if (showDealNotice)
			{
				Color dealNotificationColor = cardOfDayDealNotification.color;
				cardOfDayDealNotification.color = new Color(cardOfDayDealNotification.color.r, cardOfDayDealNotification.color.g, cardOfDayDealNotification.color.b, 0f);
				openSequence.Append(cardOfDayDealNotification.DOColor(dealNotificationColor, this.buttonFadeDuration));
			}
			Color countdownTimerColor = countdownTimer.color;
			countdownTimer.color = new Color(countdownTimer.color.r, countdownTimer.color.g, countdownTimer.color.b, 0f);
			openSequence.Append(countdownTimer.DOColor(countdownTimerColor, buttonFadeDuration));
			buttonCanvas.alpha = 0f;
			openSequence.Join(buttonCanvas.DOFade(1f, buttonFadeDuration));
			openSequence.OnComplete(delegate()
			{
				openAnimating = false;
			});
			openSequence.Play();
			// Set after Play; the OnComplete callback clears it once every step has finished.
			openAnimating = true;
		}

		public void Hide()
		{
			if (openAnimating)
			{
				return;
			}
			popupHandler.Hide();
		}

		/// <summary>
		/// Called by the refresh event as well as Show. It rebuilds the card view and description
		/// text without opening the popup or writing the stored date.
		/// </summary>
		public void RefreshUI(CardOfTheDayPayload payload)
		{
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			MetaCardRule cardRule = GameMaster.instance.MetaRuleset.GetCardRule(payload.CardOfTheDay);
			CardRule cardRule2 = GameMaster.instance.BattleRuleset.GetCardRule(payload.CardOfTheDay);
			cardUI.Initialize(pmc, cardRule, cardRule2, -1, DeckBuildingCardUI.DisplayLocation.CardOfDay);
			// The localized text receives the ruleset's level boost as its first format argument.
			description.text = string.Format(ScriptLocalization.Get("CardOfTheDayDesc"), GameMaster.instance.BattleRuleset.MatchRuleset.CardOfTheDayLevelBoost);
		}

		public void OnButtonPress()
		{
			Hide();
		}

		/// <summary>
		/// Loops until OnDisable stops it, waiting in real time so it keeps ticking when the time
		/// scale is zero. The text shows the span from cardOfTheDayTime to the next midnight; for
		/// example, 18:30 gives 5 hours 30 minutes. If the coordinator is absent, the previous text
		/// stays.
		/// </summary>
		private IEnumerator TimerRefresh()
		{
			for (;;)
			{
				if (GameMaster.instance != null && GameMaster.instance.pmc != null)
				{
					DateTime cardOfTheDayTime = GameMaster.instance.pmc.cardOfTheDayTime;
					DateTime dateTime = cardOfTheDayTime.Date.AddDays(1.0);
					TimeSpan t = dateTime - cardOfTheDayTime;
					if (t.TotalSeconds >= 0.0)
					{
						countdownTimer.text = UIStringUtils.TimeStringForSeconds(t, true, true);
					}
				}
				yield return new WaitForSecondsRealtime(1f);
			}
		}

		public DeckBuildingCardUI cardUI;

		public TextMeshProUGUI title;

		public TextMeshProUGUI description;

		public TextMeshProUGUI countdownTimer;

		public PopupHandler popupHandler;

		public Image background;

		public float backgroundFadeDuration;

		public TextMeshProUGUI cardName;

		public RectTransform cardRect;

		public CanvasGroup cardCanvasGroup;

		public float cardScaleInDuration;

		public float cardScaleOutDuration;

		public float cardPunchScale;

		public ParticleSystem cardEffect;

		public RectTransform descRect;

		public float descStartScale;

		public float descPunchDuration;

		public float descPunchScale;

		public CanvasGroup buttonCanvas;

		public float buttonFadeDuration;

		public float pauseBeforeCard;

		public float pauseBeforeDesc;

		public float pauseBeforeTimer;

		public string cardDisplaySound;

		public TextMeshProUGUI cardOfDayDealNotification;

		/// <summary>
		/// Built anew on each Show call.
		/// </summary>
		private Sequence openSequence;
	}
}
