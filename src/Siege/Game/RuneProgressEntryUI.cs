/*
 * Builds one rune entry of a rune selection list. Initialize reads the player's rune state, the
 * clan's rune progress and the rulesets, then sets the progress bar, tint colors, grayscale
 * material, level blips, labels and selection glow. If the rune is cooling down, it starts
 * CooldownCountdown, which refreshes the time label every real-time second until the time runs
 * out, then hides the label and plays the completion effect. InitializeSimple draws only blips,
 * icon and name from a given level, and ShowDowngraded redraws the blip centers one level lower.
 * runeUI, assigned only by Initialize, links RefreshSelection, the countdown and the press handler
 * to the parent selection UI.
 */
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game {
	public class RuneProgressEntryUI : MonoBehaviour {
		public Slider progressBar;
		public Image runeIcon;
		public Transform runeIconRoot {
			get;
			private set;
		}
		public Image[] visuals;
		public Image[] rankColorImages;
		public RawImage[] rankColorRawImages;
		public ParticleSystem[] rankColorParticles;
		public ParticleSystem cooldownCompleteEffect;

		public RectTransform contentParent;
		public GameObject buttonContainer;

		public GameObject[] blips;
		public GameObject[] blipCenters;
		public GameObject runeSelectedGlow;
		public ParticleSystem runeSelectedEffect;

		private RuneSelectionUI runeUI;
		public TextMeshProUGUI nameLabel;
		public TextMeshProUGUI descriptionLabel;
		public TextMeshProUGUI timeLeftLabel;
		public TextMeshProUGUI manaCostLabel;
		public CanvasGroup mainCanvasGroup;
		public string selectedSound;
		/// <summary>
		/// The progress bar's value is scaled into the range 0 to this constant rather than 0 to 1.
		/// </summary>
		const float MAX_PROGRESS_FILL = .41666666f;
		/// <summary>
		/// Blips are fanned symmetrically around zero degrees; with RuneLevels = 3 their angles
		/// come out as -20, 0 and 20.
		/// </summary>
		const float BLIP_DEGREE_SPACING = 20f;
		const int MAX_ROW_SIZE = 4;


		private SeasonRuneInfo runeInfo;
		private bool inCooldown = false;

		private bool popupEnabledTrigger = true;
		private bool donateBarTrigger = true;
		private bool donateSlideTrigger = true;

		/// <summary>
		/// Stopping coroutines here ends CooldownCountdown when the entry is hidden, and only a new
		/// Initialize call starts it again.
		/// </summary>
		public void OnDisable() {
			StopAllCoroutines();
		}

		public void Initialize(SeasonRuneInfo runeInfo, Player player, RuneSelectionUI runeUI, bool rankUnlocked, bool showDetails = true) {
			this.runeInfo = runeInfo;
			this.runeUI = runeUI;
			var clientTime = GameMaster.instance.ClientTimeUTC();
			var playerClan = runeUI.pmc.playerClan;
			BattleRuleset battleRules = GameMaster.instance.BattleRuleset;
			MetaRuleset metaRules = GameMaster.instance.MetaRuleset;
			MetaRuneRule metaRune = metaRules.GetRuneRule(runeInfo.RuneId);
			RuneRule runeRule = battleRules.GetRuneRule(runeInfo.RuneId);
			bool isUpgradeable = player.IsRuneUpgradeable(metaRules, battleRules, runeInfo.RuneId);
			bool isUnlocked = player.IsRuneUnlocked(runeInfo.RuneId);
			// A locked rune never counts as cooling down, so it never shows the timer or starts
			// the countdown.
			bool isInCooldown = !player.IsRuneReady(metaRules, metaRune, runeInfo.RuneId, clientTime) && isUnlocked;
			int effectiveLevel = player.GetRuneDisplayLevel(runeInfo.RuneId);
			int gemCostForCooldown = player.GetGemCostToBoostRuneCooldown(metaRules, runeInfo.RuneId, clientTime);

			bool playerHasRuneSelected = runeUI.pmc.selectedRuneId == runeInfo.RuneId;

			if (player.GetRuneCooldownRemaining(metaRules, metaRune, runeInfo.RuneId, clientTime).CompareTo(TimeSpan.Zero) > 0) //There is still a cooldown
            {
				// While a cooldown remains, a pending trainer or friendly battle clears the
				// cooldown flag, so the entry draws as ready, at full color and without a timer.
				if (DeckBuildingUI.PlayTrainerPending || ClanHubUI.FriendlyBattlePending) {
					isInCooldown = false;
				}
			}

			// The last matching RuneStat wins; when the player has none, playerRune stays null,
			// which also stops the countdown from starting.
			RuneStat playerRune = null;
			foreach (RuneStat rune in player.Season.Runes) {
				if (rune.RuneId == runeInfo.RuneId) {
					playerRune = rune;
                }
            }

			// Levels are zero-based, so the top level is RuneLevels - 1; a rune at max level hides
			// the progress bar.
			bool runeMaxLevel = playerRune != null && playerRune.Level == battleRules.MatchRuleset.RuneLevels - 1;

			if (runeInfo.Rank == RuneRank.Clan)  /*- Update progress bar only for clan cards*/ 
			{
				if (playerClan != null && !runeMaxLevel) {
					foreach (var runeInClanParams in playerClan.Season.Runes) {
						if (runeInClanParams.RuneId == runeInfo.RuneId) {
							var newMetaRune = metaRules.GetRuneRule(runeInfo.RuneId);
							SeasonRuneInfo newInfo = null;
							for (int i = 0; i < metaRules.SeasonRule.RuneInfo.Length; i++) {
								if (metaRules.SeasonRule.RuneInfo[i].RuneId == runeInfo.RuneId) {
									newInfo = metaRules.SeasonRule.RuneInfo[i];
									break;
								}
							}

							// Adding one when the rune is unlocked gives the index of the next
							// level's price in Cost.
							var newEffectiveLevel = runeInClanParams.Level + (runeInClanParams.Unlocked ? 1 : 0);

							// Indices past the end of Cost reuse its last entry. Example: Cost
							// {10, 20, 30}, Level 1, unlocked gives 2, so runeCost is 30; 45
							// points spent minus 10 and 20 leaves 15, so the bar shows 0.5 of
							// MAX_PROGRESS_FILL.
							int runeCost = newInfo.Cost[Math.Min(newEffectiveLevel, newInfo.Cost.Length - 1)];
							float runePointsSpent = runeInClanParams.RunePointsSpent;
							for (int i = 0; i < newEffectiveLevel; ++i) {
								runePointsSpent -= newInfo.Cost[Math.Min(i, newInfo.Cost.Length - 1)];
							}
							// A cost of zero or less shows an empty bar instead of dividing by it.
							if (runeCost <= 0) {
								progressBar.value = 0f;
							} else {
								progressBar.value = Mathf.Clamp01(runePointsSpent / runeCost) * MAX_PROGRESS_FILL;
							}
							break;
						}
					}
				}
			}
			// The bar shows only for clan-rank runes below max level when the player has a clan;
			// otherwise the content moves up 10 units to fill the gap.
			if (playerClan == null || runeInfo.Rank != RuneRank.Clan || runeMaxLevel) {
				progressBar.gameObject.SetActive(false);
				contentParent.anchoredPosition = new Vector2(0, 10);
			} else {
				progressBar.gameObject.SetActive(true);
				contentParent.anchoredPosition = Vector2.zero;
			}

			/*- Default rune color*/ 
			Color color = SpriteManager.instance.runeRankColors[(int)runeInfo.Rank];
			// Brightness is halved for locked or cooling runes only when details are shown; clan
			// runes are then scaled to 65%, so a cooling clan rune at value 1 ends at 0.325. A
			// locked rank overrides everything with gray.
			if (showDetails) {
				if (isInCooldown || !isUnlocked)
				{
					Color.RGBToHSV(color, out float h, out float s, out float v);
					color = Color.HSVToRGB(h, s, v/2);  
				}
			}
            if(runeInfo.Rank == RuneRank.Clan)
            {
                Color.RGBToHSV(color, out float h, out float s, out float v);
                color = Color.HSVToRGB(h, s, v*.65f);
            }
            color = rankUnlocked ? color : Color.gray;

            foreach (var v in rankColorImages)
                v.color = color;
            foreach (var v in rankColorRawImages)
                v.color = color;
            foreach (var v in rankColorParticles) {
                var particlePS = v.main;
                particlePS.startColor = (ParticleSystem.MinMaxGradient)color;
            }
            // A null material restores the default look; grayscale applies while the rune is
            // locked or cooling, whatever showDetails is.
            foreach (var v in visuals) {
				v.material = (isUnlocked && !isInCooldown) ? null : SpriteManager.instance.grayscaleMat;
			}

			// The first effectiveLevel centers light up and the rest up to RuneLevels turn off;
			// centers past RuneLevels are left unchanged.
			for (int i = 0; i < effectiveLevel && i < blipCenters.Length; ++i) {
				blipCenters[i].SetActive(true);
			}
			for (int i = effectiveLevel; i < battleRules.MatchRuleset.RuneLevels && i < blipCenters.Length; ++i) {
				blipCenters[i].SetActive(false);
			}
			for (int i = 0; i < battleRules.MatchRuleset.RuneLevels && i < blips.Length; ++i) {
				blips[i].transform.localEulerAngles = Vector3.forward * ((battleRules.MatchRuleset.RuneLevels - 1) * -BLIP_DEGREE_SPACING / 2f + BLIP_DEGREE_SPACING * i);
				blips[i].SetActive(true);
			}
			// Blips beyond the ruleset's level count are hidden.
			for (int i = battleRules.MatchRuleset.RuneLevels; i < blips.Length; ++i) {
				blips[i].SetActive(false);
			}

			RefreshSelection();

			// RuneId is 1-based against runeIcons; clamping maps out-of-range ids to the first or
			// last icon.
			runeIcon.sprite = SpriteManager.instance.runeIcons[Mathf.Clamp(runeInfo.RuneId - 1, 0, SpriteManager.instance.runeIcons.Count - 1)];
			nameLabel.text = ScriptLocalization.Get(string.Format("RuneName_{0}", runeInfo.RuneId));
			timeLeftLabel.gameObject.SetActive(isInCooldown && showDetails);

			manaCostLabel.text = runeRule.ManaCost.ToString("N0");
			// The whole mana badge, the label's parent, is hidden when the cost is zero.
			manaCostLabel.transform.parent.gameObject.SetActive(runeRule.ManaCost > 0);
			runeIconRoot = runeIcon.transform.parent;
			gameObject.SetActive(true);

			// A coroutine can't be started on an inactive object, so the check avoids that when a
			// parent is hidden.
			if (playerRune != null && isInCooldown && showDetails && gameObject.activeInHierarchy) {
				StartCoroutine(CooldownCountdown());
            }
		}

		/// <summary>
		/// runeUI is not set here, so RefreshSelection shows no glow unless an earlier Initialize
		/// call set it.
		/// </summary>
		public void InitializeSimple(SeasonRuneInfo runeInfo, int runeCurrentLevel) {
			
			this.runeInfo = runeInfo;

			BattleRuleset battleRules = GameMaster.instance.BattleRuleset;

			for (int i = 0; i < runeCurrentLevel && i < blipCenters.Length; ++i) {
				blipCenters[i].SetActive(true);
			}
			for (int i = runeCurrentLevel; i < battleRules.MatchRuleset.RuneLevels && i < blipCenters.Length; ++i) {
				blipCenters[i].SetActive(false);
			}
			for (int i = 0; i < battleRules.MatchRuleset.RuneLevels && i < blips.Length; ++i) {
				blips[i].transform.localEulerAngles = Vector3.forward * ((battleRules.MatchRuleset.RuneLevels - 1) * -BLIP_DEGREE_SPACING / 2f + BLIP_DEGREE_SPACING * i);
				blips[i].SetActive(true);
			}
			for (int i = battleRules.MatchRuleset.RuneLevels; i < blips.Length; ++i) {
				blips[i].SetActive(false);
			}

			RefreshSelection();

			// This lookup isn't clamped, so RuneId must lie between 1 and the number of icons.
			runeIcon.sprite = SpriteManager.instance.runeIcons[runeInfo.RuneId - 1];
			nameLabel.text = ScriptLocalization.Get(string.Format("RuneName_{0}", runeInfo.RuneId));
			timeLeftLabel.gameObject.SetActive(false);
		}

		/// <summary>
		/// Lights one fewer center than the display level; blips, colors and runeInfo stay as they
		/// were.
		/// </summary>
		public void ShowDowngraded(SeasonRuneInfo runeInfo, Player player) {
			
			BattleRuleset battleRules = GameMaster.instance.BattleRuleset;
			int effectiveLevel = player.GetRuneDisplayLevel(runeInfo.RuneId);
			effectiveLevel--;

			for (int i = 0; i < effectiveLevel && i < blipCenters.Length; ++i) {
				blipCenters[i].SetActive(true);
			}
			for (int i = effectiveLevel; i < battleRules.MatchRuleset.RuneLevels && i < blipCenters.Length; ++i) {
				blipCenters[i].SetActive(false);
			}
		}

		/// <summary>
		/// The player and the rulesets are read again on every tick, so a boost or reset shows up
		/// within a second. The real-time wait keeps the tick rate independent of Time.timeScale.
		/// </summary>
		IEnumerator CooldownCountdown() {
			TimeSpan timeRemaining;
			do {
				inCooldown = true;
				Player player = runeUI.pmc.player;
				MetaRuleset metaRules = GameMaster.instance.MetaRuleset;
				MetaRuneRule runeRule = metaRules.GetRuneRule(runeInfo.RuneId);
				timeRemaining = player.GetRuneCooldownRemaining(metaRules, runeRule, runeInfo.RuneId, GameMaster.instance.ClientTimeUTC());

				var maxCooldownReduction = new TimeSpan(0, runeRule.CooldownMinutes / 2, 0);      //Use the same logic in Rune.Boost to determine how much time is freed up by Boost
				var boostBenefit = new TimeSpan(Math.Min(timeRemaining.Ticks, maxCooldownReduction.Ticks));



				timeLeftLabel.text = UIStringUtils.TimeStringForSeconds(timeRemaining, true, true);
				yield return new WaitForSecondsRealtime(1f);
			} while (timeRemaining.TotalSeconds > 0);
			Player p = runeUI.pmc.player;
			BattleRuleset battleRules = GameMaster.instance.BattleRuleset;
			RuneStat playerRune = null;
			foreach (RuneStat r in p.Season.Runes) {
				if (r.RuneId == runeInfo.RuneId) {
					playerRune = r;
                }
            }
			bool runeMaxLevel = playerRune != null && playerRune.Level == battleRules.MatchRuleset.RuneLevels - 1;
			bool isClanRune = runeInfo.Rank == RuneRank.Clan;
			// Once the cooldown ends, the button container is hidden if the rune is at max level.
			buttonContainer.SetActive(!runeMaxLevel);
			timeLeftLabel.gameObject.SetActive(false);
			inCooldown = false;
			if (cooldownCompleteEffect != null) {
				cooldownCompleteEffect.Play();
			}

		}
		
		public void OnRuneProgressPress() {
			// Entries set up only by InitializeSimple have no runeUI, so pressing them does
			// nothing.
			if (runeUI == null) {
				return;
			}

			// The popup's donate state is reset before Initialize, and the open sequence plays
			// from contentParent.
			runeUI.runeInfoPopup.lastDonateButtonPressed = -1;

			runeUI.runeInfoPopup.pendingRunePointAnimations = 0;
			runeUI.runeInfoPopup.SetContributeButtonsGreyscale();

			runeUI.runeInfoPopup.Initialize(runeInfo, runeUI);
			runeUI.runeInfoPopup.PlayOpenSequence( contentParent );
		}

		public void RefreshSelection() {
			// The glow shows only while a battle is pending and this rune is the player's
			// selection. Each call on a selected entry replays the effect, a 15% punch scale over
			// 0.2 seconds, and the sound.
			bool playerSelected = runeUI != null && runeUI.battlePending && runeInfo.RuneId == runeUI.pmc.selectedRuneId;

			runeSelectedGlow.SetActive(playerSelected);
			if (playerSelected) {
				runeSelectedEffect.Play();
				runeIconRoot.DOPunchScale(Vector3.one * .15f, .2f, 10, 1f);
				AudioManager.instance.PlayUISound(selectedSound, 1f);
			}
		}
	}
}
