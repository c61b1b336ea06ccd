/*
 * Drives the pre-battle loading and matchmaking overlay. Each frame, Update mirrors changes in the
 * BattleRelayGameCoordinator state into status text and button visibility, and lets Escape or the
 * back flag cancel matchmaking while the cancel button is shown. While the overlay is up, it also
 * turns pending async load progress into the fill bar and animates the energy strips. The Display
 * methods fill the player and opponent panels from profile data. The gate-closing coroutine ends
 * by hiding the overlay and setting loadingDelayFinished. The disabler canvas's enabled flag is
 * the shared switch for whether the overlay shows and animates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using I2.Loc;
using TMPro;
using DG.Tweening;

namespace Dalvodor.Siege.Game {
	public class LoadingUI : MonoBehaviour {
		/// <summary>
		/// Set in Awake; the most recently awakened instance is the one reached through this field.
		/// </summary>
		public static LoadingUI instance;

		public Canvas disablerObject;
		public GameObject reconnectingMsg;

		/// <summary>
		/// Scrolling strips: even indices scroll at scrollspeed, odd ones at scrollspeed2, and each
		/// strip's height follows animateCurve.
		/// </summary>
		public UnityEngine.UI.RawImage[] loadingEnergy;
		public float scrollspeed;
		public float scrollspeed2;
		public AnimationCurve animateCurve;

		private float loadEndTime;
		public TextMeshProUGUI vsText;
		public TextMeshProUGUI loadingText;
		public Image loadingFill;
		/// <summary>
		/// Fill amounts for 0 (x) and 1 (y); progress values are lerped into this range before
		/// being shown.
		/// </summary>
		public Vector2 loadingFillRange;

		public GameObject[] opponentInfoObjects;
		public Image opponentClanBackground;
		public Image opponentClanBorder;
		public Image opponentClanIcon;
		public Image opponentFlag;
		public Text opponentName;
		public Text opponentClan;
		public TextMeshProUGUI opponentVPText;
		public TextMeshProUGUI opponentLevelText;
		public RuneProgressEntryUI opponentRune;

		public GameObject myGameObject;
		public Image myClanBackground;
		public Image myClanBorder;
		public Image myClanIcon;
		public Image myFlag;
		public Text myName;
		public Text myClan;
		public TextMeshProUGUI myVPText;
		public TextMeshProUGUI myLevelText;
		public RuneProgressEntryUI myRune;

		public GameObject cancelMatchButton;
		public GameObject battleABotButton;

		public TextMeshProUGUI connectionStatusValueText;

		public RectTransform gates;
		public RectTransform leftGate;
		public RectTransform rightGate;
		public ParticleSystem[] dustEffects;

		public string gatesSfx;

		/// <summary>
		/// True while the gate coroutine runs. In ReadyForBattle or Battling, it keeps the overlay
		/// up until the gates finish.
		/// </summary>
		private bool gatesAnimating = false;

		/// <summary>
		/// Cached "0%" to "100%" strings, indexed by a rounded percent, so no new string is built
		/// each frame.
		/// </summary>
		private string[] percentStrings;

		/// <summary>
		/// Load operations whose progress feeds the bar. Update clears the list once every entry is
		/// null or done.
		/// </summary>
		public List<AsyncOperation> asyncLoads {
			get;
			set;
		}

		/// <summary>
		/// Set true only when the gate closing finishes.
		/// </summary>
		public bool loadingDelayFinished {
			get;
			set;
		}

		void Awake() {
			LoadingUI.instance = this;

			// 101 entries cover every index from 0 to 100 inclusive.
			percentStrings = new string[101];
			for (int i=0; i<101; i++) {
				percentStrings[i] = i + "%";
			}

			asyncLoads = new List<AsyncOperation>();

			battleABotButton.SetActive(false);
			reconnectingMsg.SetActive(false);
			connectionStatusValueText.text = ScriptLocalization.Get("Loading");
		}

		public void ShowInitialLoad(float loadPercent) {
			HideOpponentInfo();
			ShowLoadPercent(loadPercent);
			connectionStatusValueText.text = ScriptLocalization.Get("Loading");
		}

		public void ShowLoadPercent(float loadPercent) {
            disablerObject.enabled = true;

			// For example, with a range of (0, 0.8) and loadPercent 0.5, the fill is 0.4.
			float val = Mathf.Lerp(loadingFillRange.x, loadingFillRange.y, loadPercent);
			loadingFill.fillAmount = val;

			loadingText.enabled = true;
            vsText.enabled = false;
			// loadPercent must lie in 0..1, so the rounded index stays within the 0..100 table.
			loadingText.text = percentStrings[Mathf.RoundToInt(loadPercent * 100)];

            if (TutorialUI.instance != null) {
            	TutorialUI.instance.SetSkipTutorialActive(false);
            }

            // Becomes the base that Update adds async load progress on top of.
            lastPercent = loadPercent;
		}

		public void DoneInitialLoad() {
		}

		public void CancelMatchmaking() {
            // Only a relay coordinator can cancel; with any other coordinator this does nothing.
            var gamecoord = GameCoordinator.instance as BattleRelayGameCoordinator;
            if (gamecoord != null) {
                MainMenuUI.DisableCOTDVoteTrigger = true;
                bool wasConnected = gamecoord.CancelMatchmaking();
                // Fades to black only when the coordinator reports it was connected.
                if (wasConnected && BattleTransitionUI.instance != null) {
                    BattleTransitionUI.instance.FadeToBlack();
                }
                battleABotButton.SetActive(false);
				cancelMatchButton.SetActive(false);
            }
        }

        private int loads;
		private float totalProgress;
		private float lastPercent;
		private float percent;
		private Rect currentUV;
		private float yVal;
		private Vector3 currentScale;

        public bool backbuttonhit;

        /// <summary>
        /// Last state acted on, so the switch in Update runs once per state change rather than
        /// every frame.
        /// </summary>
        private BattleRelayGameCoordinator.CoordinatorState lastCoordinatorState;

		void Update() {
			// The reconnecting message follows the rejoin flag every frame.
			if (GameMaster.instance && GameMaster.instance.pmc) {
				reconnectingMsg.SetActive(GameMaster.instance.pmc.isReJoiningBattle);
			}

          	var gamecoord = GameCoordinator.instance as BattleRelayGameCoordinator;
          	if (gamecoord != null && lastCoordinatorState != gamecoord.state) {
              	// The bot button is hidden again on every state change.
              	battleABotButton.SetActive(false);
              	switch (gamecoord.state) {
              		case BattleRelayGameCoordinator.CoordinatorState.StartingUp:
              		case BattleRelayGameCoordinator.CoordinatorState.GettingTokenFromWeb:
              		case BattleRelayGameCoordinator.CoordinatorState.ConnectingToRelay:
              		case BattleRelayGameCoordinator.CoordinatorState.GettingBattleRuleset:
              		case BattleRelayGameCoordinator.CoordinatorState.ReconnectingToRelay:
              			cancelMatchButton.SetActive(BattleRelayGameCoordinator.BattleJoinIsCancelable());
						disablerObject.enabled = true;
              			HideOpponentInfo();
                        connectionStatusValueText.text = ScriptLocalization.Get("Connecting");
              			break;
              		case BattleRelayGameCoordinator.CoordinatorState.WaitingForOpponent:
                        cancelMatchButton.SetActive(BattleRelayGameCoordinator.BattleJoinIsCancelable());
                        connectionStatusValueText.text = ScriptLocalization.Get("Waiting for Opponent");
                        loadingText.enabled = false;
                        vsText.enabled = true;
                        // While waiting, the bar is full and the versus text takes the place of
                        // the percent text.
                        loadingFill.fillAmount = 1.0f;
              			StartCoroutine(DelayedShowBattleBotButton());
              			break;
					case BattleRelayGameCoordinator.CoordinatorState.PreparingForBattle:
                        cancelMatchButton.SetActive(false);
                        connectionStatusValueText.text = ScriptLocalization.Get("Setting Up");
						break;
					case BattleRelayGameCoordinator.CoordinatorState.ReadyForBattle:
                        connectionStatusValueText.text = ScriptLocalization.Get("Opponent Getting Ready");
						break;
					case BattleRelayGameCoordinator.CoordinatorState.Battling:
					case BattleRelayGameCoordinator.CoordinatorState.HandlingBattleResults:
					case BattleRelayGameCoordinator.CoordinatorState.LeavingBattle:
					case BattleRelayGameCoordinator.CoordinatorState.DisconnectedDuringPrepare:
                        // Past the pre-battle phase the overlay is switched off. Clearing the
                        // rejoin flag also hides the reconnecting message on the next frame.
                        disablerObject.enabled = false;
                        GameMaster.instance.pmc.isReJoiningBattle = false;
						break;
              	}

                lastCoordinatorState = gamecoord.state;
			}

      		//  Rewire the cancel to initiate the disconnect this will fail if not visible
			if (disablerObject.enabled) {
				//On the loading screen this will allow back key to disconnect
				if (Input.GetKeyDown(KeyCode.Escape) || backbuttonhit) {
					// The flag latches. A press made while the cancel button is hidden stays
					// pending and triggers the cancel on a later frame once the button is active
					// and the overlay is still up.
					backbuttonhit = true;
					if (cancelMatchButton.activeInHierarchy && backbuttonhit) {
						backbuttonhit = false;
						CancelMatchmaking();
					}
				}
			}
			// In ReadyForBattle or Battling, this overrides the switch above: the overlay stays on
			// until the coordinator can display the battle and the gates have finished. So the
			// Battling branch's disable does not take effect until then.
			if (gamecoord != null) {
				if (gamecoord.state == BattleRelayGameCoordinator.CoordinatorState.ReadyForBattle || gamecoord.state == BattleRelayGameCoordinator.CoordinatorState.Battling) {
					disablerObject.enabled = !(gamecoord.ReadyToDisplayBattle && !gatesAnimating);
				} 
			}

			// Progress and strip animation run only while the overlay is visible.
			if (!disablerObject.enabled) {
				return;
			}

			loads = 0;
			totalProgress = 0f;
			foreach (var op in asyncLoads) {
				if (op == null || op.isDone) {
					continue;
				}

				loads += 1;
				totalProgress += op.progress;
			}

			// Once every operation is null or done, the list is emptied and stops driving the bar.
			if (asyncLoads.Count > 0 && loads == 0) {
				asyncLoads.Clear();
			}

			if (loads > 0) {
				// The summed progress is quartered, added to lastPercent and capped at 0.99. For
				// example, lastPercent 0.5 with loads at 0.6 and 0.2 gives 0.8 / 4 = 0.2, so 0.7
				// before mapping into the fill range.
				percent = totalProgress / 4f;

				percent = Mathf.Min(lastPercent + percent, 0.99f);
				percent = Mathf.Lerp(loadingFillRange.x, loadingFillRange.y, percent);
				// Max keeps the bar from moving backwards when a load finishes and drops out of
				// the sum.
				loadingFill.fillAmount = Mathf.Max( loadingFill.fillAmount, percent);

				// The text uses the value after mapping into loadingFillRange, not the raw
				// progress.
				loadingText.text = percentStrings[Mathf.RoundToInt(percent * 100)];
			}

			for (int i=0; i<loadingEnergy.Length; i++) {
				currentUV = loadingEnergy[i].uvRect;
				// Each strip samples the curve 1.5 seconds apart, so the strips pulse out of
				// phase.
				yVal = animateCurve.Evaluate(Time.time + (i * 1.5f));
				currentScale = loadingEnergy[i].transform.localScale;
				loadingEnergy[i].transform.localScale = new Vector3(currentScale.x, yVal, currentScale.z);

				if (i%2 == 0) {
					currentUV.x -= Time.deltaTime * scrollspeed;
				} else {
					currentUV.x -= Time.deltaTime * scrollspeed2;
				}
				// The offset only decreases. C# % keeps the sign of the left operand, so x wraps
				// within (-1, 0].
				currentUV.x = currentUV.x % 1f;
				loadingEnergy[i].uvRect = currentUV;
			}

		}

		public void StartGateClosingAnimation() {
			StartCoroutine(GameGatesClosing());
		}

		/// <summary>
		/// Shows the gates from offscreen, shakes the container, and slides both gates inward over
		/// 1.5 seconds. It waits that same 1.5 seconds before EndGameGatesClosing tears the overlay
		/// down.
		/// </summary>
		private IEnumerator GameGatesClosing() {
			gatesAnimating = true;

			// Each gate is pushed outward by its own width, so the relative tweens below bring it
			// back to its starting position.
			leftGate.anchoredPosition = leftGate.anchoredPosition + (Vector2.left * leftGate.rect.width);
			rightGate.anchoredPosition = rightGate.anchoredPosition + (Vector2.right * rightGate.rect.width);

			gates.gameObject.SetActive(true);

			AudioManager.instance.PlayUISound(gatesSfx, 1f);

			gates.DOShakeAnchorPos(0.3f, 12, 25, 90, false);

			// SetRelative makes the target an offset from the current position rather than an
			// absolute position.
			leftGate.DOAnchorPos(new Vector3(leftGate.rect.width, 0, 0), 1.5f, false).SetEase(Ease.InQuad).SetRelative();
			rightGate.DOAnchorPos(new Vector3(-rightGate.rect.width, 0, 0), 1.5f, false).SetEase(Ease.InQuad).SetRelative();

			yield return new WaitForSeconds(1.5f);

			EndGameGatesClosing();
		}

		public void EndGameGatesClosing() {
			// The container is returned to zero before it is hidden, ready for the next run.
			gates.anchoredPosition = Vector2.zero;
			gates.gameObject.SetActive(false);
			gatesAnimating = false;

			disablerObject.enabled = false;
			HideOpponentInfo();

			// Set after the overlay is disabled and the opponent info hidden.
			loadingDelayFinished = true;

            if (TutorialUI.instance != null) {
            	TutorialUI.instance.SetSkipTutorialActive(true);
            }
		}
		
		/// <summary>
		/// Fills the local player's panel from the player model coordinator's data, before any
		/// opponent is known.
		/// </summary>
		public void DisplayMyLoadingScreen() {
			Dalvodor.Siege.SharedDataDefinitions.MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;
			Dalvodor.Siege.SharedDataDefinitions.Player currentPlayer = GameMaster.instance.pmc.player;
            int runeId = GameMaster.instance.pmc.selectedRuneId;

			myName.text = currentPlayer.GetDisplayName();
			var playerClan = GameMaster.instance.pmc.playerClan;

      myVPText.text = currentPlayer.PlayerProgress.VictoryPoints.ToString();
      myLevelText.text = currentPlayer.DisplayLevel().ToString();
			SpriteManager.instance.SetClanArt(playerClan, myClanBorder, myClanBackground, myClanIcon);

			myClan.text = playerClan == null ? ScriptLocalization.Get("No Clan") : playerClan.Name;

			// With no clan, the art is set from ids 0, 0, 0.
			if (playerClan == null) {
				SpriteManager.instance.SetClanArt(0, 0, 0, myClanBorder, myClanBackground, myClanIcon);
			} else {
				SpriteManager.instance.SetClanArt(playerClan.Border, playerClan.Background, playerClan.Icon, myClanBorder, myClanBackground, myClanIcon);
			}

			// The flag is hidden when no sprite exists for the country code.
			var flag = SpriteManager.instance.GetFlag(currentPlayer.Info.CountryCode);
			if (flag != null) {
				myFlag.sprite = flag;
			}
			myFlag.gameObject.SetActive(flag != null);

            // The rune shows only for a positive id when the ruleset enables runes on load. It is
            // initialized only when the season rule lists that id.
            myRune.gameObject.SetActive(runeId > 0 && metaRuleset.ShowRunesOnLoad);
            var runeInfo = metaRuleset.SeasonRule.RuneInfo.FirstOrDefault(a => a.RuneId == runeId);
            if (runeId > 0 && runeInfo!= null) {
                myRune.InitializeSimple(runeInfo, currentPlayer.GetRuneDisplayLevel(runeId));
            }
			
			// Opponent panels stay hidden until DisplayOpponent runs.
			HideOpponentInfo();
		}

		/// <summary>
		/// playerProfiles holds both players. playerIndex picks ours and 1 - playerIndex the
		/// opponent, e.g. index 1 puts the opponent at 0.
		/// </summary>
		public void DisplayOpponent(Dalvodor.Siege.SharedDataDefinitions.PlayerProfile[] playerProfiles, int playerIndex) {
			if (BattleTransitionUI.instance != null) {
				BattleTransitionUI.instance.HideUI();
			}

			var ourPlayerProfile = playerProfiles[playerIndex];
			var opponentPlayerProfile = playerProfiles[1 - playerIndex];

			// In offline mode the text and art are left as they were; only the opponent objects
			// are shown.
			if (!GameMaster.instance.offlineMode) {
				Dalvodor.Siege.SharedDataDefinitions.MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;

				myName.text = ourPlayerProfile.GetDisplayName();
				myClan.text = string.IsNullOrEmpty(ourPlayerProfile.ClanID) ? ScriptLocalization.Get("No Clan") : ourPlayerProfile.ClanName;

				myVPText.text = ourPlayerProfile.VictoryPoints.ToString();
				myLevelText.text = ourPlayerProfile.DisplayLevel().ToString();

				SpriteManager.instance.SetClanArt(ourPlayerProfile.ClanBorder, ourPlayerProfile.ClanBackground, ourPlayerProfile.ClanIcon, myClanBorder, myClanBackground, myClanIcon);

				var flag = SpriteManager.instance.GetFlag(ourPlayerProfile.CountryCode);
				if (flag != null) {
					myFlag.sprite = flag;
				}
				myFlag.gameObject.SetActive(flag != null);

                int runeId = ourPlayerProfile.ActiveDeck.RuneId;
                myRune.gameObject.SetActive(runeId > 0 && metaRuleset.ShowRunesOnLoad);

                var runeInfo = metaRuleset.SeasonRule.RuneInfo.FirstOrDefault(a => a.RuneId == runeId);
                if (runeId > 0 && runeInfo != null) {
                    // The stored rune level is displayed plus one, e.g. a stored 0 shows as level
                    // 1.
                    myRune.InitializeSimple(runeInfo, ourPlayerProfile.ActiveDeck.RuneLevel + 1);
                }
			}

			ShowOpponentInfo();

			if (!GameMaster.instance.offlineMode) {
				Dalvodor.Siege.SharedDataDefinitions.MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;

				opponentName.text = opponentPlayerProfile.GetDisplayName();
				opponentClan.text = string.IsNullOrEmpty(opponentPlayerProfile.ClanID) ? ScriptLocalization.Get("No Clan") : opponentPlayerProfile.ClanName;

				opponentVPText.text = opponentPlayerProfile.VictoryPoints.ToString();
				opponentLevelText.text = opponentPlayerProfile.DisplayLevel().ToString();

				SpriteManager.instance.SetClanArt(opponentPlayerProfile.ClanBorder, opponentPlayerProfile.ClanBackground, opponentPlayerProfile.ClanIcon, opponentClanBorder, opponentClanBackground, opponentClanIcon);

				var flag = SpriteManager.instance.GetFlag(opponentPlayerProfile.CountryCode);
				if (flag != null) {
					opponentFlag.sprite = flag;
				}
				opponentFlag.gameObject.SetActive(flag != null);

                int runeId = opponentPlayerProfile.ActiveDeck.RuneId;
                opponentRune.gameObject.SetActive(runeId > 0 && metaRuleset.ShowRunesOnLoad);

                var runeInfo = metaRuleset.SeasonRule.RuneInfo.FirstOrDefault(a => a.RuneId == runeId);
				if (runeId > 0 && runeInfo != null) {
                    opponentRune.InitializeSimple(runeInfo, opponentPlayerProfile.ActiveDeck.RuneLevel + 1);
				}
			}
		}

		private void ShowOpponentInfo() {
			for (int i=0; i<opponentInfoObjects.Length; i++) {
				opponentInfoObjects[i].SetActive(true);
			}
		}

		/// <summary>
		/// Also hides the opponent rune, which ShowOpponentInfo does not turn back on.
		/// DisplayOpponent re-enables it through its own rune check.
		/// </summary>
		private void HideOpponentInfo() {
            for (int i = 0; i < opponentInfoObjects.Length; i++) {
                opponentInfoObjects[i].SetActive(false);
            }
            opponentRune.gameObject.SetActive(false);
		}

        IEnumerator DelayedShowBattleBotButton() {
        	yield return new WaitForSeconds(0.5f);
        }

        public void BattleABotButtonClick() {
        }

		/// <summary>
		/// Hides the overlay, fades the transition out and re-enables tutorial skipping. Resetting
		/// selectedRuneId means the next match starts without a chosen rune.
		/// </summary>
		public void CloseUI() {
			disablerObject.enabled = false;
			if (BattleTransitionUI.instance != null) {
				BattleTransitionUI.instance.FadeOut();
			}

            if (TutorialUI.instance != null) {
            	TutorialUI.instance.SetSkipTutorialActive(true);
            }
            GameMaster.instance.pmc.selectedRuneId = 0;
		}
	}
}
