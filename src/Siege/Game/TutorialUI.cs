/*
 * Drives the scripted onboarding, which is two guided battles and two menu walkthroughs, through
 * one MonoBehaviour singleton that shows pointers, labels, darkened frames and camera moves while
 * limiting what the player can press. Other code reports events through TriggerTutorialEvent. It
 * drops events for any tutorial that is not active, checks stored progress with
 * B17TutorialProvider, and then hands the event to a per-tutorial switch keyed on
 * completedTutorialActions. Each case waits for one specific TutorialAction, does its UI setup and
 * advances the counter. The counter is one shared sequence: 0–9 first battle, 10–34 first menu
 * walkthrough, 35–41 second battle, 42–66 second menu walkthrough, with checkpoints sent to the
 * server as web requests. Pacing runs in coroutines and DOTween tweens, and several steps pause
 * the game with Time.timeScale = 0, so waits that must still run use real time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game {
	/// <summary>
	/// Scene-level tutorial controller. The static fields activeTutorial and lostSecondTutorial
	/// keep their values across scene loads, as statics do in C#. Instance fields such as
	/// completedTutorialActions are loaded again from the player model by
	/// RegisterPlayerModelCoordinator, or set by the Reset methods, before a tutorial resumes.
	/// </summary>
	public class TutorialUI : MonoBehaviour {
		/// <summary>
		/// Events fed to TriggerTutorialEvent. A step case reacts only to the value it waits for
		/// and ignores every other, so an unexpected action leaves the step unchanged. None is the
		/// kick-off action that opening steps such as 0, 10, 35 and 42 respond to.
		/// </summary>
		public enum TutorialAction {
			None,
			Timeout,
			UnitOne,
			UnitTwo,
			UnitFour,
			ScrollToBase,
			ScrollToFight,
			StageFireball,
			PlayFirebomb,
			OpenKingdomBenefit,
			StageParatroopers,
			PlayParatroopers,
			StageArtilleryBarrage,
			PlayArtilleryBarrage,
			DebugResetPlayer,
			ReceiveFirstTutorialChest,
			ReceiveSecondTutorialChest,
			FauxButtonPress,
			ChestUnlocked,
			ChestUnlockUIClosed,
			ChestUnlocking,
			ChestOpened,
			CardSwapped,
			CardUpgraded,
			CardPurchased,
			CardUpgradeUIClosed,
			MatchComplete,
			ReceivedTutorialGems,
			PlayerLogin
		}
		
		// Main //
		public static TutorialUI instance;
		/// <summary>
		/// Set by RegisterGameplayUI. The battle steps dereference it without checks, so battle
		/// events must not arrive before a battle UI is registered.
		/// </summary>
		private GameplayUI gameplayUI;
		/// <summary>
		/// Set by RegisterMainMenuUI. Initialize and the metagame dispatch return early while it is
		/// null, so menu events are dropped until the menu registers.
		/// </summary>
		private MainMenuUI mainMenuUI;
		/// <summary>
		/// Found in Initialize. Its worldCamera and scaleFactor turn rect sizes into screen pixels
		/// for every darkened frame, so framing steps need Initialize to have run first.
		/// </summary>
		private Canvas canvas;
		/// <summary>
		/// Battle simulation context, used for mana checks before prompts, for unit scans in the
		/// prompt loop, and for reading the match winner at step 41.
		/// </summary>
		private GameSimulationContext context;
		/// <summary>
		/// When set, every TriggerTutorialEvent validates progress against this player before
		/// acting. While it is null, validation is skipped and events go straight to the step
		/// switches.
		/// </summary>
		private PlayerModelCoordinator pmc;
		
		
		// Prefab references //
		public UIPointer pointerPrefab;
		/// <summary>
		/// Spawned and destroyed by SpawnTemporaryArrow.
		/// </summary>
		public RectTransform arrowPrefab;
		public int tutorialVersion = 1;
		
		// UI elements //
		public CanvasGroup battleInfoContainer;
		public TextMeshProUGUI battleInfoText;
		/// <summary>
		/// The four arrows used by the opening banners. Each one needs a CanvasGroup for fading and
		/// an Image whose color the tower banners copy.
		/// </summary>
		public RectTransform playerCastleArrow;
		public RectTransform enemyCastleArrow;
		public RectTransform towerArrowLeft;
		public RectTransform towerArrowRight;
		/// <summary>
		/// For each banner, exactly one of these two icons is set to alpha 1 to mark whether the
		/// target is to be defended or destroyed.
		/// </summary>
		public CanvasGroup destroyIcon;
		public CanvasGroup protectIcon;
		/// <summary>
		/// Used only for their positions. Upward swipe pointers start at swipeArrow and downward
		/// swipe pointers start at swipeUpArrow.
		/// </summary>
		public RectTransform swipeArrow;
		public RectTransform swipeUpArrow;
		/// <summary>
		/// Turned on for the menu walkthroughs and turned off when control returns to the player:
		/// at the end of the opening sequences, at step 34 and at step 66.
		/// </summary>
		public GameObject clickBlock;
		/// <summary>
		/// Both are toggled together by SetSkipTutorialActive. The default branch of Initialize
		/// also hides leavePopup.
		/// </summary>
		public GameObject exitButton;
		public GameObject leavePopup;
		/// <summary>
		/// Parent of four dark panels around a rectangular hole and of the faux button placed in
		/// that hole. EnableDarkenedFrame lays them out and DisableDarkenedFrame hides them.
		/// </summary>
		public RectTransform darkenFrameContainer;
		/// <summary>
		/// Full-screen overlay faded during both battle openings. Its rect also serves as the
		/// anchor for pointers that prompt the player to tap anywhere.
		/// </summary>
		public Image darkenBackground;
		public Image darkenFrameLeft;
		public Image darkenFrameRight;
		public Image darkenFrameTop;
		public Image darkenFrameBottom;
		/// <summary>
		/// Stretched by EnableDarkenedFrame to its own pixel bounds, which by default match the
		/// hole.
		/// </summary>
		public Button fauxButton;
		/// <summary>
		/// The label text. Its parent is the panel that SetLabel positions, shows and scales, and
		/// that DisableLabel hides.
		/// </summary>
		public TextMeshProUGUI textLabel;
		/// <summary>
		/// Screen spot the pointer taps to cast the staged tactic in both battles, at steps 7 and
		/// 39.
		/// </summary>
		public RectTransform castFireballPointer;
		/// <summary>
		/// Shown and blinked by DoTimerBorderBlink during the second battle's opening, then hidden
		/// again.
		/// </summary>
		public Image timerBorder;
		/// <summary>
		/// Deck borders faded in at steps 21 and 61 and faded out and disabled at steps 22 and 62.
		/// </summary>
		public CanvasGroup orcDeckBorder;
		public CanvasGroup phantomDeckBorder;
		/// <summary>
		/// Leave confirmation popup, shown by ShowLeaveConfirmation and hidden by
		/// HideLeaveConfirmation.
		/// </summary>
		public PopupHandler popupDisabler;
		/// <summary>
		/// The single persistent pointer. CreatePointer destroys the old one before making a new
		/// one, and most steps destroy it when their action arrives.
		/// </summary>
		private UIPointer pointer;
		
		
		// Play state //
		public static Tutorial activeTutorial;
		/// <summary>
		/// Flags that are only written here, for other UI to read. Initialize sets them per
		/// tutorial, and the tactic steps 6 and 38 clear delayCardUI when the cards appear.
		/// </summary>
		public bool delayCardUI { get; set; }
		public bool delayKingdomBenefitUI { get; set; }
		public bool delayTimerUI { get; set; }
		/// <summary>
		/// True from CheckForTutorialFight until RegisterGameplayUI registers the UI of a tutorial
		/// battle.
		/// </summary>
		public bool loadingTutorialBattle { get; set; }
		/// <summary>
		/// Static, so the replayed second battle still knows it follows a loss and shows a
		/// different opening label.
		/// </summary>
		public static bool lostSecondTutorial { get; set; }
		/// <summary>
		/// Shared step counter that selects the switch case. The first battle starts at 0 and the
		/// second battle at 35; see ResetSecondMatchState.
		/// </summary>
		private int completedTutorialActions = 0;
		/// <summary>
		/// Loop flag for BlinkEnemyUnits. Steps 8 and 40 clear it once the staged tactic is played.
		/// </summary>
		private bool blinkEnemies = false;
		private Transform tempParent;
		/// <summary>
		/// Handles to the looping arrow bounces. Each OnComplete reads its own handle to count
		/// loops, then kills the tween and clears the handle.
		/// </summary>
		private Tweener bounceTween;
		private Tweener bounceProtectCastle;
		private Tweener bounceDestroyCastle;
		private Tweener bounceProtectTowers;
		private Tweener bounceDestroyTowers;
		/// <summary>
		/// Slow banner zoom. It is killed before each new banner starts so that two zoom tweens
		/// never fight over the text scale.
		/// </summary>
		private Tweener battleInfoZoom;
		/// <summary>
		/// Loop flag for DoTimerBorderBlink.
		/// </summary>
		private bool doTimerBorderBlink = false;
		/// <summary>
		/// Set when a tutorial is entered or resumed. Resumable steps accept it in place of their
		/// usual action, so a restart redraws the current prompt, and each such step clears it.
		/// </summary>
		private bool initializationTrigger = false;
		/// <summary>
		/// Set by every accepted faux press. SpawnPointerIfNotProgressed clears it when it starts
		/// and skips its pointer if the flag was set during the wait.
		/// </summary>
		private bool fauxButtonTrigger = false;
		/// <summary>
		/// Set when validation fails and never cleared here, so every later event is dropped for
		/// the life of this object.
		/// </summary>
		private bool lockTutorialUpdates = false;
		/// <summary>
		/// Limits the capture tip of the second battle to one showing per instance.
		/// </summary>
		private bool capturePointMessageSent = false;
		/// <summary>
		/// Delayed pointer that prompts the player to tap through the chest popup. Step 18 stops it
		/// and starts a new one on each press.
		/// </summary>
		private Coroutine pointerWaitingCoroutine = null;
		/// <summary>
		/// Handle to the newest copy of the self-restarting prompt loop, so the match-end steps can
		/// stop it.
		/// </summary>
		private Coroutine siegeUnitCheckCoroutine = null;
		/// <summary>
		/// Tutorial and step of the last accepted faux press. OnFauxButtonPress uses them to drop a
		/// repeat press on the same step.
		/// </summary>
		private Tutorial previousPressTutorial = Tutorial.None;
		private int previousPressStep = 0;


		/// <summary>
		/// Only the first instance registers itself as the singleton.
		/// </summary>
		void Awake() {
			if (instance == null) {
				instance = this;
			}
		}
		
		/// <summary>
		/// Escape, which Unity also reports for the Android back key, runs the back handler only
		/// while the main menu object is inactive. If GameMaster, its coordinator or the menu is
		/// missing, nothing happens.
		/// </summary>
		void Update() {
			if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null && !GameMaster.instance.pmc.mainMenu.gameObject.activeInHierarchy) {
				if (Input.GetKeyDown(KeyCode.Escape)) {
					BackButtonComponent.ActivateBackButton();
				}
			}
		}
		
		/// <summary>
		/// Clears only the on-screen aids: pointer, frame, label, click blocker and skip UI. It
		/// leaves activeTutorial and the step counter as they are, so later events still advance
		/// the tutorial.
		/// </summary>
		public void DisableTutorial() {
			if (this.pointer != null) {
				Destroy(this.pointer.gameObject);
			}
			DisableDarkenedFrame();
			DisableLabel();
			this.clickBlock.SetActive(false);
			SetSkipTutorialActive(false);
		}
		
		/// <summary>
		/// Does nothing when no tutorial is active. Otherwise it logs a completion with method skip
		/// to the two analytics services, turns capture point visualizers back on, sends the server
		/// Tutorial.None with step 0, and asks GameMaster to restart.
		/// </summary>
		public void ExitTutorial() {
			if (activeTutorial != Tutorial.None) {
				AppsFlyer.trackRichEvent("af_tutorial_completion", new Dictionary<string, string> {{"method", "skip" }});
				if (Facebook.Unity.FB.IsInitialized) {
					Dictionary<String,object> data = new Dictionary<String,object>();
					data["fb_content_id"] = "skip";
					data["fb_success"] = 1;
					Facebook.Unity.FB.LogAppEvent("fb_mobile_tutorial_completion", parameters: data);
				}
				CapturePointEffectVisualizer.SetVisualizersDisabled(false);
				(new FixTutorialWebRequest()).Send(Tutorial.None, 0);
				GameMaster.instance.TryARestart();
			}
		}
		
		/// <summary>
		/// Prepares the UI for whichever tutorial activeTutorial names, so
		/// RegisterPlayerModelCoordinator or a Reset method must set that first. Both register
		/// methods call this, and a case returns early when the UI it needs is not registered yet.
		/// </summary>
		public void Initialize() {
			this.canvas = GetComponentInParent<Canvas>();
			switch (activeTutorial) {
				// First battle: hides or disables card, timer and spawn controls. The opening
				// sequence and the later steps reveal them one at a time.
				case Tutorial.TutorialFirstMatch:
					this.delayCardUI = true;
					this.delayKingdomBenefitUI = true;
					this.delayTimerUI = true;
					this.initializationTrigger = true;
					SetSkipTutorialActive(true);
					// The flags above are already set when this returns early, and the button
					// setup below waits for a later Initialize with the gameplay UI present.
					if (this.gameplayUI == null) {
						return;
					}
					for (int i = 0; i < this.gameplayUI.spawnButtons.Length; i++) {
						this.gameplayUI.spawnButtons[i].SetButtonInteractability(false);
					}
					// Moves the spawn button strip 320 units down, out of view. Step 1 and the
					// second battle's opening tween it back to y = 0.
					this.gameplayUI.spawnButtonScroll.anchoredPosition = new Vector2(0.0f, -320.0f);
					for (int i = 0; i < this.gameplayUI.cardDisplays.Length; i++) {
						this.gameplayUI.cardDisplays[i].gameObject.SetActive(false);
					}
					break;
				// Second battle: cards and timer stay available, and delayKingdomBenefitUI keeps
				// whatever value it had before.
				case Tutorial.TutorialSecondMatch:
					this.delayCardUI = false;
					this.delayTimerUI = false;
					this.initializationTrigger = true;
					SetSkipTutorialActive(true);
					break;
				// First menu walkthrough. It needs the main menu, and its kick-off also sets the
				// initialization trigger so a resumed step redraws its prompt.
				case Tutorial.TutorialFirstMetagame:
					if (this.mainMenuUI == null) {
						return;
					}
					InitializeFirstMetagame();
					// Turns on the click blocker for the walkthrough. Only step 34 turns it off
					// again.
					this.clickBlock.gameObject.SetActive(true);
					SetSkipTutorialActive(true);
					break;
				case Tutorial.TutorialSecondMetagame:
					if (this.mainMenuUI == null) {
						return;
					}
					this.clickBlock.gameObject.SetActive(true);
					SetSkipTutorialActive(true);
					this.initializationTrigger = true;
					// Fires a None event. At step 42 this awards the chest; at a later resumable
					// step the trigger set above lets that step redraw its prompt.
					TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialAction.None);
					break;
				// Any other tutorial, including none: benefit UI may show and the leave popup is
				// hidden.
				default:
					this.delayKingdomBenefitUI = false;
					this.leavePopup.SetActive(false);
					break;
			}
		}
		
		/// <summary>
		/// Shows the skip UI only when asked to, a tutorial is active and the meta ruleset allows
		/// the skip button. Without GameMaster or its ruleset, both objects stay as they were.
		/// </summary>
		public void SetSkipTutorialActive(bool isActive) {
			if (GameMaster.instance != null && GameMaster.instance.MetaRuleset != null) {
				exitButton.SetActive(isActive && activeTutorial != Tutorial.None && GameMaster.instance.MetaRuleset.ShowSkipTutorialButton);
				leavePopup.SetActive(isActive && activeTutorial != Tutorial.None && GameMaster.instance.MetaRuleset.ShowSkipTutorialButton);
			}
		}
		
		/// <summary>
		/// Sets the trigger before firing the event, so step 11 or a later resumable step runs even
		/// when its usual action never comes.
		/// </summary>
		private void InitializeFirstMetagame() {
			this.initializationTrigger = true;
			TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialAction.None);
		}

		/// <summary>
		/// Restarts the first battle from its opening step.
		/// </summary>
		public void ResetFirstMatchState() {
			activeTutorial = Tutorial.TutorialFirstMatch;
			completedTutorialActions = 0;
		}
		
		/// <summary>
		/// Step 35 is where the numbering in DoNextSecondTutorialAction starts. Step 41 calls this
		/// after a lost match so the battle replays from its opening.
		/// </summary>
		public void ResetSecondMatchState() {
			activeTutorial = Tutorial.TutorialSecondMatch;
			completedTutorialActions = 35;
		}
		
		/// <summary>
		/// For a tutorial battle, clears the loading flag and locks camera scrolling for the local
		/// player until a step unlocks it, then runs Initialize for the current tutorial.
		/// </summary>
		public void RegisterGameplayUI(GameplayUI ui, GameSimulationContext context) {
			this.gameplayUI = ui;
			this.context = context;
			if (activeTutorial == Tutorial.TutorialFirstMatch || activeTutorial == Tutorial.TutorialSecondMatch) {
				this.loadingTutorialBattle = false;
				SiegeCameraControl.siegeCameras[this.gameplayUI.playerId].SetScrollingState(false);
			}
			Initialize();
		}
		
		/// <summary>
		/// Stores the menu UI and runs Initialize again, so a menu tutorial that was waiting for
		/// the menu can start.
		/// </summary>
		public void RegisterMainMenuUI(MainMenuUI ui, PlayerModelCoordinator pmc) {
			this.mainMenuUI = ui;
			Initialize();
		}
		
		/// <summary>
		/// Loads both the step counter and the active tutorial from the player model. This must run
		/// before Initialize, which switches on activeTutorial.
		/// </summary>
		public void RegisterPlayerModelCoordinator(PlayerModelCoordinator pmc) {
			this.pmc = pmc;
			this.completedTutorialActions = pmc.player.completedTutorialActions;
			activeTutorial = pmc.player.currentActiveTutorial;
		}
		
		/// <summary>
		/// Starts a pending tutorial battle. The stored state is checked at step 0 of that battle
		/// tutorial, using client UTC time. If it is valid, tutorial battle 0 or 1 is played; if
		/// not, the server is sent that tutorial with step 0 instead. Any other activeTutorial does
		/// nothing.
		/// </summary>
		public void CheckForTutorialFight() {
			MetaRuleset tutorialRuleset = GameMaster.instance.MetaRuleset;
			if (activeTutorial == Tutorial.TutorialFirstMatch) {
				this.loadingTutorialBattle = true;
				if ((new B17TutorialProvider()).TutorialStateIsValid(tutorialRuleset, pmc.player, Tutorial.TutorialFirstMatch, 0, GameMaster.instance.ClientTimeUTC())) {
					GameMaster.instance.PlayTutorial(0);
				} else {
					(new FixTutorialWebRequest()).Send(Tutorial.TutorialFirstMatch, 0);
				}
			} else if (activeTutorial == Tutorial.TutorialSecondMatch) {
				this.loadingTutorialBattle = true;
				if ((new B17TutorialProvider()).TutorialStateIsValid(tutorialRuleset, pmc.player, Tutorial.TutorialSecondMatch, 0, GameMaster.instance.ClientTimeUTC())) {
					GameMaster.instance.PlayTutorial(1);
				} else {
					(new FixTutorialWebRequest()).Send(Tutorial.TutorialSecondMatch, 0);
				}
			}
		}
		
		
		/// <summary>
		/// Destroys any existing pointer first, so only the newest prompt shows. The new pointer is
		/// parented here without keeping its world position, then placed at the given world
		/// position with unit scale.
		/// </summary>
		public void CreatePointer(Vector2 targetWorldPosition, UIPointer.UIPointerAction action = UIPointer.UIPointerAction.Tap) {
			if (this.pointer != null) {
				Destroy(this.pointer.gameObject);
			}
			this.pointer = Instantiate(pointerPrefab, transform, false);
			RectTransform pointerRect = this.pointer.GetComponent<RectTransform>();
			pointerRect.position = targetWorldPosition;
			pointerRect.localScale = Vector3.one;
			pointer.Initialize(action);
		}
		
		/// <summary>
		/// Takes a localization key, not display text. The panel is placed by anchoredPosition and
		/// grows from half to full size over 0.4 s with an overshoot. SetUpdate(true) makes the
		/// tween ignore Time.timeScale, so labels still animate while a step has paused the game.
		/// </summary>
		public void SetLabel(string text, Vector2 screenPosition) {
			string tut = ScriptLocalization.Get(text);
			textLabel.text = tut;
			textLabel.transform.parent.GetComponent<RectTransform>().anchoredPosition = screenPosition;
			textLabel.transform.parent.gameObject.SetActive(true);
			textLabel.transform.parent.localScale = Vector3.one * 0.5f;
			textLabel.transform.parent.DOScale(1.0f, 0.4f).SetUpdate(true).SetEase(Ease.OutBack);
		}
		
		/// <summary>
		/// Shrinks the panel to 0.6 over 0.2 s of unscaled time and deactivates it when the tween
		/// finishes.
		/// </summary>
		public void DisableLabel() {
			textLabel.transform.parent.DOScale(0.6f, 0.2f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() => {
				textLabel.transform.parent.gameObject.SetActive(false);
			});
		}
		
		/// <summary>
		/// Convenience overload that passes a zero action origin.
		/// </summary>
		public void TriggerTutorialEvent(Tutorial tutorial, TutorialAction action) {
			TriggerTutorialEvent(tutorial, action, Vector2.zero);
		}
		
		/// <summary>
		/// Entry point for every tutorial event. Events for a tutorial other than activeTutorial,
		/// or arriving after a lock, are dropped. With a player model, the current step is
		/// validated first; on failure, updates lock and the server is sent the tutorial and step.
		/// Otherwise the step method for that tutorial runs. Example: OnFauxButtonPress fires for
		/// both menu tutorials, and only the active one passes the first check.
		/// </summary>
		public void TriggerTutorialEvent(Tutorial tutorial, TutorialAction action, Vector2 actionOrigin) {
			if (activeTutorial != tutorial || lockTutorialUpdates) {
				return;
			}
			if (this.pmc != null) {
				// Validation uses the meta ruleset, the player, the active tutorial, the current
				// step count and client UTC time.
				if (!(new B17TutorialProvider()).TutorialStateIsValid(GameMaster.instance.MetaRuleset, this.pmc.player, activeTutorial, this.completedTutorialActions, GameMaster.instance.ClientTimeUTC())) {
					lockTutorialUpdates = true;
					(new FixTutorialWebRequest()).Send(tutorial, this.completedTutorialActions);
					return;
				}
			}
			switch (tutorial) {
				case Tutorial.TutorialFirstMatch:
					DoNextFirstTutorialAction(action, actionOrigin);
					break;
				case Tutorial.TutorialSecondMatch:
					DoNextSecondTutorialAction(action, actionOrigin);
					break;
				case Tutorial.TutorialFirstMetagame:
					if (this.mainMenuUI == null) {
						return;
					}
					DoTutorialFirstMetagameAction(action, actionOrigin);
					break;
				case Tutorial.TutorialSecondMetagame:
					if (this.mainMenuUI == null) {
						return;
					}
					DoTutorialSecondMetagameAction(action, actionOrigin);
					break;
			}
		}
		
		/// <summary>
		/// First battle, steps 0–9. Most cases advance the counter as soon as their action arrives,
		/// before any delayed UI, so a repeated action falls to the next case instead of replaying
		/// this one.
		/// </summary>
		private void DoNextFirstTutorialAction(TutorialAction action, Vector2 actionOrigin) {
			switch (this.completedTutorialActions) {
				// Runs only on None. The opening sequence moves to step 1 from its own last tween
				// callback, not from this case.
				case 0:
					if (action == TutorialAction.None) {
						DoFirstTutorialOpeningSequence();
					}
					break;
				case 1:
					// Waits for ScrollToBase, which follows the swipe-up pointer left by the
					// opening sequence.
					if (action == TutorialAction.ScrollToBase) {
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.completedTutorialActions++;
						SetLabel("RecruitRiflemen", new Vector2(0.0f, -150.0f));
						// Brings the spawn strip back from its hidden offset. The tween is
						// unscaled, so it moves even while the game is paused.
						this.gameplayUI.spawnButtonScroll.DOAnchorPosY(0.0f, 0.5f).SetUpdate(true).SetEase(Ease.OutCubic);
						
						BattleRuleset ruleset = GameMaster.instance.BattleRuleset;						
						// Waits 1 s of game time, then each frame until the first button's card
						// costs less than player 0's mana, then points at it, enables it and
						// pauses. Example: a cost of 3 with 3.0 mana keeps waiting, because the
						// test is strictly less; at 3.01 mana it fires. The pause ends when
						// UnitOne arrives at step 2.
						StartCoroutine(InvokeInSecondsConditioinal(1.0f, () => {
							CreatePointer((Vector2)gameplayUI.spawnButtons[0].transform.position, UIPointer.UIPointerAction.Tap);
							gameplayUI.spawnButtons[0].SetButtonInteractability(true);
							Time.timeScale = 0.0f;
						}, (x) => context.cardFactory.GetCardManaCost(gameplayUI.spawnButtons[0].unitId, 0) < context.manaManager.GetPlayerManaFloat(0)));
					}
					break;
				case 2:
					// Resumes time, locks the button again and has the tutorial bot queue one
					// Warrior action, then prompts for a second unit from the same button.
					if (action == TutorialAction.UnitOne) {
						Time.timeScale = 1.0f;
						this.completedTutorialActions++;
						DisableLabel();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.gameplayUI.spawnButtons[0].SetButtonInteractability(false);
						// The bot exists only under a TrainerGameCoordinator. With any other
						// coordinator, no enemy action is queued.
						TrainerGameCoordinator trainerGameCoordinator = GameCoordinator.instance as TrainerGameCoordinator;
						if (trainerGameCoordinator != null) {
							TutorialBot tb = trainerGameCoordinator.GetTutorialBot();
							if (tb != null) {
								tb.AddOneShotAction(BotBase.NextActionType.Warrior, 0, Vector2Fixed.Zero);
							}
						}
						BattleRuleset ruleset = GameMaster.instance.BattleRuleset;
						// Label after 3 s and pointer after 3.5 s of game time. Both wait on the
						// same mana condition, and the pointer callback pauses the game again.
						StartCoroutine(InvokeInSecondsConditioinal(3.0f, () => {
							SetLabel("RecruitMoreRiflemen", new Vector2(0.0f, -150.0f));
						}, (x) => context.cardFactory.GetCardManaCost(gameplayUI.spawnButtons[0].unitId, 0) < context.manaManager.GetPlayerManaFloat(0)));
						
						StartCoroutine(InvokeInSecondsConditioinal(3.5f, () => {
							CreatePointer((Vector2)gameplayUI.spawnButtons[0].transform.position, UIPointer.UIPointerAction.Tap);
							gameplayUI.spawnButtons[0].SetButtonInteractability(true);
							Time.timeScale = 0.0f;
						}, (x) => context.cardFactory.GetCardManaCost(gameplayUI.spawnButtons[0].unitId, 0) < context.manaManager.GetPlayerManaFloat(0)));
					}
					break;
				case 3:
					// Same pattern as step 2, but the label and pointer move on to the second
					// spawn button.
					if (action == TutorialAction.UnitOne) {
						Time.timeScale = 1.0f;
						this.completedTutorialActions++;
						DisableLabel();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.gameplayUI.spawnButtons[0].SetButtonInteractability(false);
						TrainerGameCoordinator trainerGameCoordinator = GameCoordinator.instance as TrainerGameCoordinator;
						if (trainerGameCoordinator != null) {
							TutorialBot tb = trainerGameCoordinator.GetTutorialBot();
							if (tb != null) {
								tb.AddOneShotAction(BotBase.NextActionType.Warrior, 0, Vector2Fixed.Zero);
							}
						}
						
						BattleRuleset ruleset = GameMaster.instance.BattleRuleset;
						StartCoroutine(InvokeInSecondsConditioinal(1.0f, () => {
							SetLabel("RecruitRocketLaunchers", new Vector2(0.0f, -150.0f));
						}, (x) => context.cardFactory.GetCardManaCost(gameplayUI.spawnButtons[1].unitId, 0) < context.manaManager.GetPlayerManaFloat(0)));
						
						StartCoroutine(InvokeInSecondsConditioinal(1.5f, () => {
							CreatePointer((Vector2)gameplayUI.spawnButtons[1].transform.position, UIPointer.UIPointerAction.Tap);
							gameplayUI.spawnButtons[1].SetButtonInteractability(true);
							Time.timeScale = 0.0f;
						}, (x) => context.cardFactory.GetCardManaCost(gameplayUI.spawnButtons[1].unitId, 0) < context.manaManager.GetPlayerManaFloat(0)));
					}
					break;
				case 4:
					// First use of the second button. The bot call gets an extra fourth argument
					// of 1, and the prompt repeats for another unit from the same button.
					if (action == TutorialAction.UnitTwo) {
						Time.timeScale = 1.0f;
						this.completedTutorialActions++;
						DisableLabel();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.gameplayUI.spawnButtons[1].SetButtonInteractability(false);
						TrainerGameCoordinator trainerGameCoordinator = GameCoordinator.instance as TrainerGameCoordinator;
						if (trainerGameCoordinator != null) {
							TutorialBot tb = trainerGameCoordinator.GetTutorialBot();
							if (tb != null) {
								tb.AddOneShotAction(BotBase.NextActionType.Warrior, 0, Vector2Fixed.Zero, 1);
							}
						}
						
						BattleRuleset ruleset = GameMaster.instance.BattleRuleset;
						StartCoroutine(InvokeInSecondsConditioinal(1.0f, () => {
							SetLabel("RecruitMoreRocketLaunchers", new Vector2(0.0f, -150.0f));
						}, (x) => context.cardFactory.GetCardManaCost(gameplayUI.spawnButtons[1].unitId, 0) < context.manaManager.GetPlayerManaFloat(0)));
						
						StartCoroutine(InvokeInSecondsConditioinal(1.5f, () => {
							CreatePointer((Vector2)gameplayUI.spawnButtons[1].transform.position, UIPointer.UIPointerAction.Tap);
							gameplayUI.spawnButtons[1].SetButtonInteractability(true);
							Time.timeScale = 0.0f;
						}, (x) => context.cardFactory.GetCardManaCost(gameplayUI.spawnButtons[1].unitId, 0) < context.manaManager.GetPlayerManaFloat(0)));
					}
					break;
				case 5:
					// Locks every spawn button, queues a bot action, then runs a timed camera tour
					// that ends by firing ScrollToFight itself, which step 6 waits for.
					if (action == TutorialAction.UnitTwo) {
						Time.timeScale = 1.0f;
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						DisableLabel();						
						foreach (SpawnUnitButton spawnButton in this.gameplayUI.spawnButtons) {
							spawnButton.SetButtonInteractability(false);
						}
						
						TrainerGameCoordinator trainerGameCoordinator = GameCoordinator.instance as TrainerGameCoordinator;
						if (trainerGameCoordinator != null) {
							TutorialBot tb = trainerGameCoordinator.GetTutorialBot();
							if (tb != null) {
								tb.AddOneShotAction(BotBase.NextActionType.Warrior, 1, Vector2Fixed.Zero);
							}
						}
						
						// After 1 s, a temporary swipe-down pointer shows for 2 s of real time. It
						// is separate from the persistent pointer.
						StartCoroutine(InvokeInSeconds(1.0f, () => {
							StartCoroutine(SpawnTemporaryPointer(this.swipeUpArrow, 2.0f, UIPointer.UIPointerAction.SwipeDown));
						}));
						
						// At 8.75 s scrolling is locked and the camera is sent to the center. 3.75
						// s after the move's callback, ScrollToFight is fired.
						StartCoroutine(InvokeInSeconds(8.75f, () => {
							SiegeCameraControl.siegeCameras[gameplayUI.playerId].SetScrollingState(false);
							SiegeCameraControl.siegeCameras[gameplayUI.playerId].MoveToCenter(4.0f, () => {
								StartCoroutine(InvokeInSeconds(3.75f, () => {
									TriggerTutorialEvent(Tutorial.TutorialFirstMatch, TutorialAction.ScrollToFight);
								}));
							});
						}));
						
						// Advances while the tour is still running, so a second UnitTwo cannot
						// start the tour again.
						this.completedTutorialActions++;
					}
					break;
				case 6:
					// Waits until card id 82 costs less than player 0's mana, then pauses the
					// game, shows all card displays, lifts the card UI delay and locks the three
					// cards. Only the first card becomes tappable after 1 s, in step with its
					// delayed pointer.
					if (action == TutorialAction.ScrollToFight) {
						
						StartCoroutine(InvokeInSecondsConditioinal(0.0f, () => {
							Time.timeScale = 0.0f;
							foreach (CardUI card in this.gameplayUI.cardDisplays) {
								card.gameObject.SetActive(true);
							}
							this.gameplayUI.UpdateCardUI();
							this.delayCardUI = false;
							SetLabel("CastTactics", Vector2.zero);
							this.gameplayUI.cardDisplays[0].interactable = false;
							this.gameplayUI.cardDisplays[1].interactable = false;
							this.gameplayUI.cardDisplays[2].interactable = false;
							StartCoroutine(SpawnPointerDelayed(this.gameplayUI.cardDisplays[0].transform, 1.0f));
							// Real time is needed because the game was just paused. A
							// WaitForSeconds would never finish at timeScale 0.
							StartCoroutine(InvokeInSecondsRealtime(1.0f, () => {
								this.gameplayUI.cardDisplays[0].interactable = true;
							}));
						}, (x) => context.cardFactory.GetCardManaCost(82, 0) < context.manaManager.GetPlayerManaFloat(0)));
						
						// Advances right away. Step 7 then waits for StageFireball, which can only
						// follow once the first card is tappable.
						this.completedTutorialActions++;
					}
					break;
				case 7:
					// Once the tactic is staged, enemy units blink and the pointer moves to the
					// cast spot. The card and the cancel button are locked, so casting is the only
					// way forward.
					if (action == TutorialAction.StageFireball) {
						this.completedTutorialActions++;
						DisableLabel();
						StartCoroutine(BlinkEnemyUnits());
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						CreatePointer(this.castFireballPointer.position, UIPointer.UIPointerAction.Tap);
						this.gameplayUI.cardDisplays[0].interactable = false;
						this.gameplayUI.cardCancelationButton.interactable = false;
					}
					break;
				case 8:
					// Casting ends the guided part. Blinking stops, scrolling and every control
					// come back, and time resumes. A timed chain then shows two labels, unpauses
					// the bot AI and starts the contextual prompt loop.
					if (action == TutorialAction.PlayFirebomb) {
						this.completedTutorialActions++;
						this.blinkEnemies = false;
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						// Chain in game time: repair tip at 3 s, hidden at 6 s, objective label
						// and bot unpause at 7 s, prompt loop started and label hidden at 10 s.
						StartCoroutine(InvokeInSeconds(3.0f, () => {
							SetLabel("ObjectiveRepairTip", Vector2.zero);
							
							StartCoroutine(InvokeInSeconds(3.0f, () => {
								DisableLabel();
								StartCoroutine(InvokeInSeconds(1.0f, () => {
									SetLabel("SiegeEnemyBase", Vector2.zero);	
										
									TrainerGameCoordinator trainerGameCoordinator = GameCoordinator.instance as TrainerGameCoordinator;
									if (trainerGameCoordinator != null) {
										TutorialBot tb = trainerGameCoordinator.GetTutorialBot();
										if (tb != null) {
											tb.AddOneShotAction(BotBase.NextActionType.UnpauseAI, 0, Vector2Fixed.Zero);
										}
									}
									
									StartCoroutine(InvokeInSeconds(3.0f, () => {
										// Stops any copy already running, so only one prompt loop
										// exists at a time.
										if (this.siegeUnitCheckCoroutine != null) {
											StopCoroutine(this.siegeUnitCheckCoroutine);
											this.siegeUnitCheckCoroutine = null;
										}
										this.siegeUnitCheckCoroutine = StartCoroutine(CheckForContextualPrompts());
										DisableLabel();
									}));
								}));
							}));
						}));
						SiegeCameraControl.siegeCameras[gameplayUI.playerId].SetScrollingState(true);
						foreach (SpawnUnitButton spawnButton in this.gameplayUI.spawnButtons) {
							spawnButton.SetButtonInteractability(true);
						}
						foreach (CardUI card in this.gameplayUI.cardDisplays) {
							card.interactable = true;
						}
						this.gameplayUI.cardCancelationButton.interactable = true;
						// Time resumes last. The chain above uses scaled waits, so it only starts
						// counting once this line runs.
						Time.timeScale = 1.0f;
					}
					break;
				case 9:
					// On match end, stops the prompt loop and every highlight, advances the
					// counter and reports the new tutorial with the new count.
					if (action == TutorialAction.MatchComplete) {
						if (this.siegeUnitCheckCoroutine != null) {
							StopCoroutine(this.siegeUnitCheckCoroutine);
							this.siegeUnitCheckCoroutine = null;
						}
						DisableLabel();
						StopUnitHighlights();
						StopCardHighlights();
						this.completedTutorialActions++;
						// Step 10 starts the first metagame tutorial, back in the menu.
						activeTutorial = Tutorial.TutorialFirstMetagame;
						(new UpdateTutorialWebRequest()).Send(Tutorial.TutorialFirstMetagame, this.completedTutorialActions);
					}
					break;
			}
		}
	
		/// <summary>
		/// One DOTween sequence: a fade in from black, a welcome label, then four objective banners
		/// (defend base, defend bunkers, destroy bunkers, destroy base), each with a bouncing arrow
		/// and a camera move. Banner setup runs in OnStart callbacks, so it happens when each fade
		/// begins, not when the sequence is built.
		/// </summary>
		private void DoFirstTutorialOpeningSequence() {
			Sequence seq = DOTween.Sequence();
			CanvasGroup battleInfoTextGroup = this.battleInfoText.GetComponent<CanvasGroup>();
			CanvasGroup playerCastleArrowGroup = this.playerCastleArrow.GetComponent<CanvasGroup>();
			CanvasGroup enemyCastleArrowGroup = this.enemyCastleArrow.GetComponent<CanvasGroup>();
			CanvasGroup towerArrowLeftGroup = this.towerArrowLeft.GetComponent<CanvasGroup>();
			CanvasGroup towerArrowRightGroup = this.towerArrowRight.GetComponent<CanvasGroup>();
			
			// The camera starts on the player castle. The bounce callbacks below then move it to
			// the player towers, the opponent towers and the opponent castle.
			SiegeCameraControl.siegeCameras[this.gameplayUI.playerId].MoveToPlayerCastle(1.0f, null);
			this.battleInfoContainer.gameObject.SetActive(true);
			this.battleInfoContainer.alpha = 0.0f;
			this.darkenBackground.gameObject.SetActive(true);
			// Starts fully black and fades to clear over 1 s.
			this.darkenBackground.color = Color.black;
			Tweener backgroundFadeTween = this.darkenBackground.DOFade(0.0f, 1.0f);
			seq.Append(backgroundFadeTween);
			// Timing: fade from 0 to 1 s, wait until 2 s, welcome label from 2 to 4 s, then
			// hidden, and the first banner from 5 s.
			seq.AppendInterval(1.0f);
			seq.AppendCallback(() => {
				SetLabel("WelcomeToSiege", new Vector2(0.0f, 0.0f));
			});
			seq.AppendInterval(2.0f);
			seq.AppendCallback(() => {
				DisableLabel();
			});
			seq.AppendInterval(1.0f);
			// All banners share one container, text and arrow set, so each OnStart resets every
			// arrow and icon alpha before fading in its own ones. Here only the player castle
			// arrow and the protect icon come back.
			Tweener defendCastleTween = this.battleInfoContainer.DOFade(1.0f, 0.5f).SetEase(Ease.OutCubic).OnStart(() => {
				this.battleInfoText.text = ScriptLocalization.Get("DefendBase");
				this.battleInfoText.GetComponent<RectTransform>().localScale = new Vector3(0.75f, 1.0f, 1.0f);
				// X scale -1 mirrors the arrow. Y starts at 0.5 and springs to 1.
				this.playerCastleArrow.localScale = new Vector3(-1.0f, 0.5f, 1.0f);
				battleInfoTextGroup.alpha = 0.0f;
				this.destroyIcon.alpha = 0.0f;
				this.protectIcon.alpha = 1.0f;
				playerCastleArrowGroup.alpha = 0.0f;
				enemyCastleArrowGroup.alpha = 0.0f;
				towerArrowLeftGroup.alpha = 0.0f;
				towerArrowRightGroup.alpha = 0.0f;
				playerCastleArrowGroup.DOFade(1.0f, 0.5f).SetDelay(0.2f).Play();
				this.playerCastleArrow.DOScaleY(1.0f, 0.5f).SetDelay(0.2f).SetEase(Ease.OutBack).Play();
				battleInfoTextGroup.DOFade(1.0f, 0.5f).SetDelay(0.2f).Play();
				this.battleInfoText.GetComponent<RectTransform>().DOScaleX(1.0f, 0.3f).SetDelay(0.2f).SetEase(Ease.OutCubic).Play();
				// Kills the previous zoom so two zoom tweens never act on the text scale at once.
				if (this.battleInfoZoom != null) {
					this.battleInfoZoom.Kill(false);
					this.battleInfoZoom = null;
				}
				this.battleInfoZoom = this.battleInfoText.GetComponent<RectTransform>().DOScale(1.1f, 3.0f).SetDelay(0.5f).Play();
			});
			seq.Append(defendCastleTween);
			// Joined with the banner fade, so it starts at the same time. Six yoyo loops of 0.5 s
			// move the arrow 20 units down and back three times over 3 s. The loop check limits
			// the hand-off to a finished bounce; it then fades the banner and pans to the player
			// towers.
			this.bounceProtectCastle = this.playerCastleArrow.DOAnchorPosY(-20.0f, 0.5f).SetRelative(true).SetLoops(6, LoopType.Yoyo).SetEase(Ease.InCubic).OnComplete(() => {
				if (this.bounceProtectCastle.CompletedLoops() >= 6) {
					this.battleInfoContainer.DOFade(0.0f, 0.25f);
					SiegeCameraControl.siegeCameras[this.gameplayUI.playerId].MoveToPlayerTowers(1.0f, null);
					this.bounceProtectCastle.Kill(false);
					this.bounceProtectCastle = null;
				}
			});
			seq.Join(this.bounceProtectCastle);
			seq.AppendInterval(1.0f);
			Tweener defendTowersTween = this.battleInfoContainer.DOFade(1.0f, 0.5f).OnStart(() => {
				this.battleInfoContainer.alpha = 0.0f;
				this.battleInfoText.text = ScriptLocalization.Get("DefendBunkers");
				this.battleInfoText.GetComponent<RectTransform>().localScale = new Vector3(0.75f, 1.0f, 1.0f);
				this.towerArrowLeft.localScale = new Vector3(1.0f, 0.5f, 1.0f);
				// Negative Y scale flips the right arrow, which springs to -1 instead of 1.
				this.towerArrowRight.localScale = new Vector3(1.0f, -0.5f, 1.0f);
				battleInfoTextGroup.alpha = 0.0f;
				this.destroyIcon.alpha = 0.0f;
				this.protectIcon.alpha = 1.0f;
				playerCastleArrowGroup.alpha = 0.0f;
				enemyCastleArrowGroup.alpha = 0.0f;
				towerArrowLeftGroup.alpha = 0.0f;
				this.towerArrowLeft.GetComponent<Image>().color = this.playerCastleArrow.GetComponent<Image>().color;
				towerArrowRightGroup.alpha = 1.0f;
				this.towerArrowRight.GetComponent<Image>().color = this.playerCastleArrow.GetComponent<Image>().color;
				KingdomAssetTracker kat = GameCoordinator.instance.kingdomAssetTracker;
				// The local player's towers are indexed by gameplayUI.playerId and flash for 3 s.
				kat.backTowers[this.gameplayUI.playerId].FlashColor(3.0f);
				kat.frontTowers[this.gameplayUI.playerId].FlashColor(3.0f);
				towerArrowLeftGroup.DOFade(1.0f, 0.5f).SetDelay(0.2f).Play();
				this.towerArrowLeft.DOScaleY(1.0f, 0.5f).SetDelay(0.2f).SetEase(Ease.OutBack).Play();
				towerArrowRightGroup.DOFade(1.0f, 0.5f).SetDelay(0.2f).Play();
				this.towerArrowRight.DOScaleY(-1.0f, 0.5f).SetDelay(0.2f).SetEase(Ease.OutBack).Play();
				battleInfoTextGroup.DOFade(1.0f, 0.5f).SetDelay(0.2f).Play();
				this.battleInfoText.GetComponent<RectTransform>().DOScaleX(1.0f, 0.3f).SetDelay(0.2f).SetEase(Ease.OutCubic).Play();
				if (this.battleInfoZoom != null) {
					this.battleInfoZoom.Kill(false);
					this.battleInfoZoom = null;
				}
				this.battleInfoZoom = this.battleInfoText.GetComponent<RectTransform>().DOScale(1.1f, 3.0f).SetDelay(0.5f).Play();
			});
			seq.Append(defendTowersTween);
			// Only the left arrow's bounce carries the hand-off callback. The right arrow's bounce
			// below mirrors it without one.
			this.bounceProtectTowers = this.towerArrowLeft.DOAnchorPosX(-20.0f, 0.5f).SetRelative(true).SetLoops(6, LoopType.Yoyo).SetEase(Ease.InCubic).OnComplete(() => {
				if (this.bounceProtectTowers.CompletedLoops() >= 6) {
					this.battleInfoContainer.DOFade(0.0f, 0.25f);
					// Pans over 2 s to the opponent's towers for the next banner.
					SiegeCameraControl.siegeCameras[this.gameplayUI.playerId].MoveToOpponentTowers(2.0f, null);
					this.bounceProtectTowers.Kill(false);
					this.bounceProtectTowers = null;
				}
			});
			seq.Join(this.bounceProtectTowers);
			Tweener movingProtectTowerTween = this.towerArrowRight.DOAnchorPosX(20.0f, 0.5f).SetRelative(true).SetLoops(6, LoopType.Yoyo).SetEase(Ease.InCubic);
			seq.Join(movingProtectTowerTween);
			seq.AppendInterval(2.0f);
			// Same layout as the tower banner, but it uses the enemy castle arrow's color and the
			// destroy icon. The opponent's index is 1 - playerId, so with playerId 0 the towers at
			// index 1 flash.
			Tweener destroyTowersTween = this.battleInfoContainer.DOFade(1.0f, 0.5f).OnStart(() => {
				this.battleInfoContainer.alpha = 0.0f;
				this.battleInfoText.text = ScriptLocalization.Get("DestroyBunkers");
				this.battleInfoText.GetComponent<RectTransform>().localScale = new Vector3(0.75f, 1.0f, 1.0f);
				this.towerArrowLeft.localScale = new Vector3(1.0f, 0.5f, 1.0f);
				this.towerArrowRight.localScale = new Vector3(1.0f, -0.5f, 1.0f);
				battleInfoTextGroup.alpha = 0.0f;
				this.destroyIcon.alpha = 1.0f;
				this.protectIcon.alpha = 0.0f;
				playerCastleArrowGroup.alpha = 0.0f;
				enemyCastleArrowGroup.alpha = 0.0f;
				towerArrowLeftGroup.alpha = 1.0f;
				this.towerArrowLeft.GetComponent<Image>().color = this.enemyCastleArrow.GetComponent<Image>().color;
				towerArrowRightGroup.alpha = 1.0f;
				this.towerArrowRight.GetComponent<Image>().color = this.enemyCastleArrow.GetComponent<Image>().color;
				KingdomAssetTracker kat = GameCoordinator.instance.kingdomAssetTracker;
				kat.backTowers[1 - this.gameplayUI.playerId].FlashColor(3.0f);
				kat.frontTowers[1 - this.gameplayUI.playerId].FlashColor(3.0f);
				towerArrowLeftGroup.DOFade(1.0f, 0.5f).SetDelay(0.2f).Play();
				this.towerArrowLeft.DOScaleY(1.0f, 0.5f).SetDelay(0.2f).SetEase(Ease.OutBack).Play();
				towerArrowRightGroup.DOFade(1.0f, 0.5f).SetDelay(0.2f).Play();
				this.towerArrowRight.DOScaleY(-1.0f, 0.5f).SetDelay(0.2f).SetEase(Ease.OutBack).Play();
				battleInfoTextGroup.DOFade(1.0f, 0.5f).SetDelay(0.2f).Play();
				this.battleInfoText.GetComponent<RectTransform>().DOScaleX(1.0f, 0.3f).SetDelay(0.2f).SetEase(Ease.OutCubic).Play();
				if (this.battleInfoZoom != null) {
					this.battleInfoZoom.Kill(false);
					this.battleInfoZoom = null;
				}
				this.battleInfoZoom = this.battleInfoText.GetComponent<RectTransform>().DOScale(1.1f, 3.0f).SetDelay(0.5f).Play();
			});
			seq.Append(destroyTowersTween);
			this.bounceDestroyTowers = this.towerArrowLeft.DOAnchorPosX(-20.0f, 0.5f).SetRelative(true).SetLoops(6, LoopType.Yoyo).SetEase(Ease.InCubic).OnComplete(() => {
				if (this.bounceDestroyTowers.CompletedLoops() >= 6) {
					this.battleInfoContainer.DOFade(0.0f, 0.25f);
					SiegeCameraControl.siegeCameras[this.gameplayUI.playerId].MoveToOpponentCastle(1.0f, null);
					this.bounceDestroyTowers.Kill(false);
					this.bounceDestroyTowers = null;
				}
			});
			seq.Join(this.bounceDestroyTowers);
			Tweener movingDestroyTowerTween = this.towerArrowRight.DOAnchorPosX(20.0f, 0.5f).SetRelative(true).SetLoops(6, LoopType.Yoyo).SetEase(Ease.InCubic);
			seq.Join(movingDestroyTowerTween);
			seq.AppendInterval(1.0f);
			// Final banner: only the enemy castle arrow and the destroy icon are shown.
			Tweener destroyCastleTween = this.battleInfoContainer.DOFade(1.0f, 0.5f).OnStart(() => {
				this.battleInfoContainer.alpha = 0.0f;
				this.battleInfoText.text = ScriptLocalization.Get("DestroyBase");
				this.battleInfoText.GetComponent<RectTransform>().localScale = new Vector3(0.75f, 1.0f, 1.0f);
				this.enemyCastleArrow.localScale = new Vector3(1.0f, 0.5f, 1.0f);
				battleInfoTextGroup.alpha = 0.0f;
				this.destroyIcon.alpha = 1.0f;
				this.protectIcon.alpha = 0.0f;
				playerCastleArrowGroup.alpha = 0.0f;
				enemyCastleArrowGroup.alpha = 0.0f;
				towerArrowLeftGroup.alpha = 0.0f;
				towerArrowRightGroup.alpha = 0.0f;
				enemyCastleArrowGroup.DOFade(1.0f, 0.5f).SetDelay(0.2f).Play();
				this.enemyCastleArrow.DOScaleY(1.0f, 0.5f).SetDelay(0.2f).SetEase(Ease.OutBack).Play();
				battleInfoTextGroup.DOFade(1.0f, 0.5f).SetDelay(0.2f).Play();
				this.battleInfoText.GetComponent<RectTransform>().DOScaleX(1.0f, 0.3f).SetDelay(0.2f).SetEase(Ease.OutCubic).Play();
				if (this.battleInfoZoom != null) {
					this.battleInfoZoom.Kill(false);
					this.battleInfoZoom = null;
				}
				this.battleInfoZoom = this.battleInfoText.GetComponent<RectTransform>().DOScale(1.1f, 3.0f).SetDelay(0.5f).Play();
			});
			seq.Append(destroyCastleTween);
			// The last bounce ends the opening. It hides the banner, leaves a swipe-up pointer,
			// unlocks scrolling, removes the blocker, overlay and frame, and moves to step 1,
			// which waits for ScrollToBase.
			this.bounceDestroyCastle = this.enemyCastleArrow.DOAnchorPosY(20.0f, 0.5f).SetRelative(true).SetLoops(6, LoopType.Yoyo).SetEase(Ease.InCubic).OnComplete(() => {
				if (this.bounceDestroyCastle.CompletedLoops() >= 6) {
					this.battleInfoContainer.DOFade(0.0f, 0.25f).OnComplete(() => {
						this.battleInfoContainer.gameObject.SetActive(false);
					});
					CreatePointer(this.swipeArrow.position, UIPointer.UIPointerAction.SwipeUp);
					SiegeCameraControl.siegeCameras[this.gameplayUI.playerId].SetScrollingState(true);
					this.clickBlock.gameObject.SetActive(false);
					this.darkenBackground.gameObject.SetActive(false);
					DisableDarkenedFrame();
					this.completedTutorialActions++;
					this.bounceDestroyCastle.Kill(false);
					this.bounceDestroyCastle = null;
				}
			});
			seq.Join(this.bounceDestroyCastle);
			seq.Play();
		}
		
		/// <summary>
		/// Waits on realtimeSinceStartup so it also runs while paused. It then replaces the
		/// persistent pointer, removing any pointer made during the wait.
		/// </summary>
		private IEnumerator SpawnPointerDelayed(Transform trans, float delay) {
			float start = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup < start + delay) {
				yield return null;
			}
			CreatePointer(trans.position, UIPointer.UIPointerAction.Tap);
		}
		
		/// <summary>
		/// Not stored in the pointer field, so the steps' pointer cleanup and CreatePointer leave
		/// it alone. It removes itself after the delay, measured in real time.
		/// </summary>
		private IEnumerator SpawnTemporaryPointer(Transform trans, float delay, UIPointer.UIPointerAction action = UIPointer.UIPointerAction.Tap) {
			UIPointer tempPointer = Instantiate(pointerPrefab, transform, false);
			RectTransform pointerRect = tempPointer.GetComponent<RectTransform>();
			pointerRect.position = trans.position;
			pointerRect.localScale = Vector3.one;
			tempPointer.Initialize(action);
			float start = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup < start + delay) {
				yield return null;
			}
			Destroy(tempPointer.gameObject);
		}
		
		/// <summary>
		/// Shows a pointer after the delay only if no faux press came and the counter still equals
		/// originatingAction. Callers usually pass the step they are about to advance to. Example:
		/// step 11 passes 12, then increments; if the player taps within 1.5 s, fauxButtonTrigger
		/// is set and no pointer appears. The wait is scaled, so it stalls while paused.
		/// </summary>
		private IEnumerator SpawnPointerIfNotProgressed(Vector3 position, float delay, int originatingAction) {
			this.fauxButtonTrigger = false;
			yield return new WaitForSeconds(delay);
			if (!this.fauxButtonTrigger && this.completedTutorialActions == originatingAction) {
				CreatePointer(position, UIPointer.UIPointerAction.Tap);
				this.fauxButtonTrigger = false;
			}
		}
		
		/// <summary>
		/// Same check, but the position is read from the transform only when the delay ends, so the
		/// pointer follows targets that moved in the meantime.
		/// </summary>
		private IEnumerator SpawnPointerIfNotProgressed(Transform trans, Vector3 offset, float delay, int originatingAction) {
			this.fauxButtonTrigger = false;
			yield return new WaitForSeconds(delay);
			if (!this.fauxButtonTrigger && this.completedTutorialActions == originatingAction) {
				CreatePointer(trans.position + offset, UIPointer.UIPointerAction.Tap);
				this.fauxButtonTrigger = false;
			}
		}
		
		/// <summary>
		/// Shows an arrow at the transform with no offset, for the given real-time duration.
		/// </summary>
		private void ShowTemporaryArrow(Transform trans, float delay) {
			ShowTemporaryArrow(trans, delay, Vector2.zero);
		}
		
		private void ShowTemporaryArrow(Transform trans, float delay, Vector2 offset) {
			StartCoroutine(SpawnTemporaryArrow(trans, delay, offset));
		}
		
		/// <summary>
		/// The offset is added to anchoredPosition after the world position is set, so it is in the
		/// arrow's anchor units. The arrow is removed after the delay in real time.
		/// </summary>
		private IEnumerator SpawnTemporaryArrow(Transform trans, float delay, Vector2 offset) {
			RectTransform tempArrow = Instantiate(arrowPrefab, transform, false);
			tempArrow.position = trans.position;
			tempArrow.anchoredPosition += offset;
			tempArrow.localScale = Vector3.one;
			float start = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup < start + delay) {
				yield return null;
			}
			Destroy(tempArrow.gameObject);
		}
		
		/// <summary>
		/// Starts one button's highlight, and after the duration stops every unit highlight.
		/// Example: HighlightUnit(3, 3) and HighlightUnit(1, 3) in the same frame both end when the
		/// first timer fires at 3 s.
		/// </summary>
		private void HighlightUnit(int unitIndex, float highlightDuration) {
			this.gameplayUI.spawnButtons[unitIndex].StartTutorialHighlight();
			StartCoroutine(InvokeInSeconds(highlightDuration, () => {
				StopUnitHighlights();
			}));
		}
		
		/// <summary>
		/// Public, and also called by the match-end steps to clear leftover highlights.
		/// </summary>
		public void StopUnitHighlights() {
			foreach (SpawnUnitButton sub in this.gameplayUI.spawnButtons) {
				sub.StopTutorialHighlight();
			}
		}
		
		/// <summary>
		/// Same as HighlightUnit for card displays. Its timer stops every card highlight.
		/// </summary>
		private void HighlightCard(int cardIndex, float highlightDuration) {
			this.gameplayUI.cardDisplays[cardIndex].StartTutorialHighlight();
			StartCoroutine(InvokeInSeconds(highlightDuration, () => {
				StopCardHighlights();
			}));
		}
		
		public void StopCardHighlights() {
			foreach (CardUI cu in this.gameplayUI.cardDisplays) {
				cu.StopTutorialHighlight();
			}
		}
	
		/// <summary>
		/// Every 0.75 s of real time, calls HandleDamage on each enemy unit that has a visualizer,
		/// as a flash. It repeats until steps 8 or 40 clear blinkEnemies. Real time keeps it going
		/// while the game is paused for the cast.
		/// </summary>
		private IEnumerator BlinkEnemyUnits() {
			this.blinkEnemies = true;
			while (blinkEnemies) {
				this.context.lockstepSimulation.Process((unit) => {
					Unit unitObj = unit as Unit;
					if (unitObj != null) {
						if (unitObj.playerIndex != this.gameplayUI.playerId) {
							if (unitObj.unitVisualizer != null) {
								unitObj.HandleDamage();
							}
						}
					}
				});
				float start = Time.realtimeSinceStartup;
				while (Time.realtimeSinceStartup < start + 0.75f) {
					yield return null;
				}
			}
		}
		
		private IEnumerator CheckForContextualPromptsByFrame() {
			yield return null;
		}
		
		/// <summary>
		/// Prompt loop for free play. After 6 s of game time it scans player 0's living
		/// non-building units and shows at most one hint, by priority: the capture tip (second
		/// battle, once), the siege unit tip, the protection tip, or a swipe pointer when no player
		/// unit is on screen. It then starts a fresh copy of itself.
		/// </summary>
		private IEnumerator CheckForContextualPrompts() {
			yield return new WaitForSeconds(6.00f);
			bool hasSiegeUnits = false;
			bool hasSiegeProtection = false;
			int playerUnitsOnScreen = 0;
			bool unitsBelow = false;
			bool showCaptureMessage = false;
			this.context.lockstepSimulation.Process((unit) => {
				Unit unitObj = unit as Unit;
				// Unit ids 52 and 50 count as siege units and all others as protection. Units
				// whose avoidanceSearchFlags equal 16 count as neither.
				if (unitObj != null && unitObj.Alive && unitObj.unitStatsModifier.unitStats.playerIndex == 0 && !unitObj.unitStatsModifier.lifeStat.isBuilding) {
					if (unitObj.unitStatsModifier.unitStats.unitId == 52 || unitObj.unitStatsModifier.unitStats.unitId == 50) {
						if (unitObj.avoidanceSearchFlags != 16) {
							hasSiegeUnits = true;
						}
					} else {
						if (unitObj.avoidanceSearchFlags != 16) {
							hasSiegeProtection = true;
						}
					}
					// Only the vertical screen axis is tested, so units off to the left or right
					// still count as on screen.
					if (unitObj.playerIndex == 0 && SiegeCameraControl.siegeCameras[0] != null) {
						Camera unitCamera = SiegeCameraControl.siegeCameras[0].theCamera;
						Vector3 unitPosition = unitCamera.WorldToScreenPoint(GameCoordinator.instance.GetInterpolatedUnitPosition(unitObj));
						// Dividing by the camera's pixel size gives 0–1 coordinates. Example: y =
						// 540 on a 1080-pixel-tall camera gives 0.5, plus the half-pixel offset of
						// about 0.00046.
						Vector3 normalizedScreenPosition = new Vector3(unitPosition.x / unitCamera.pixelWidth, unitPosition.y / unitCamera.pixelHeight, 0.0f);
						Vector3 offset = new Vector3(0.5f / unitCamera.pixelWidth, 0.5f / unitCamera.pixelHeight, 0.0f); // position is half a pixel off
						normalizedScreenPosition += offset;
						if (normalizedScreenPosition.y >= 0.0f && normalizedScreenPosition.y <= 1.0f) {
							playerUnitsOnScreen++;
						} else if (normalizedScreenPosition.y < 0.0f) {
							unitsBelow = true;
						}
					}
				}
				// Sits outside the player 0 filter above, so every processed unit is tested,
				// including buildings and enemy units.
				if (activeTutorial == Tutorial.TutorialSecondMatch && !capturePointMessageSent) {
					// Triggers when an enemy-owned capture point with a destructible visualizer of
					// objectId 1 has currentLifeFraction below 1000L. The sent flag then
					// suppresses it for good.
					if (unitObj != null && unitObj.isCapturePoint && unitObj.playerIndex == 1 && unitObj.unitVisualizer as DestructibleObjectUnitVisualizer != null && (unitObj.unitVisualizer as DestructibleObjectUnitVisualizer).objectId == 1 && unitObj.unitLife.currentLifeFraction < 1000L) {
						this.capturePointMessageSent = true;
						showCaptureMessage = true;
					}
				}
			});
			
			// Only the first true branch runs in each pass: capture message, then missing siege
			// units, then missing protection, then no units on screen.
			if (showCaptureMessage) {
				SetLabel("SiegeCaptureTip", new Vector2(0.0f, -150.0f));
				yield return new WaitForSeconds(3.0f); // show this BEFORE popping up remaining prompts
				DisableLabel();
			} else if (!hasSiegeUnits) {
				// Both highlights end together after 3 s, because each timer stops every unit
				// highlight.
				HighlightUnit(3, 3.0f);
				HighlightUnit(1, 3.0f);
				SetLabel("SiegeUnitTip", new Vector2(0.0f, -150.0f));
				yield return new WaitForSeconds(3.0f); // show this BEFORE popping up remaining prompts
				DisableLabel();
			} else if (!hasSiegeProtection) {
				HighlightUnit(0, 3.0f);
				HighlightUnit(2, 3.0f);
				SetLabel("ProtectSiegeUnitTip", new Vector2(0.0f, -150.0f));
				yield return new WaitForSeconds(3.0f); // show this BEFORE popping up remaining prompts
				DisableLabel();
			} else if (playerUnitsOnScreen == 0) {
				// Units below the screen get an upward swipe pointer. When no units are on screen
				// and none are below, a downward one shows instead.
				if (unitsBelow) {
					CreatePointer(swipeArrow.position, UIPointer.UIPointerAction.SwipeUp);
				} else {
					CreatePointer(swipeUpArrow.position, UIPointer.UIPointerAction.SwipeDown);
				}
				yield return new WaitForSeconds(3.0f);
				if (this.pointer != null) {
					Destroy(this.pointer.gameObject);
				}
			}
			// Restarts itself instead of looping, so the handle field always names the newest
			// copy, which the match-end steps stop.
			this.siegeUnitCheckCoroutine = StartCoroutine(CheckForContextualPrompts());
		}
		
		/// <summary>
		/// After waitTime real seconds, if the counter still equals originAction, shows a pointer
		/// and a label and keeps them until the counter changes, then removes both.
		/// </summary>
		private IEnumerator ShowHelperTooltipIfNotProgressed(int originAction, float waitTime, Vector2 pointerPosition, string text, Vector2 textOffset) {
			yield return new WaitForSecondsRealtime(waitTime);
			if (this.completedTutorialActions == originAction) {
				CreatePointer(pointerPosition, UIPointer.UIPointerAction.Tap);
				SetLabel(text, textOffset);
				// Polls each frame. Any change of the counter ends the wait, whether the step
				// moved forward or was reset.
				while (this.completedTutorialActions == originAction) {
					yield return null;
				}
				if (this.pointer != null) {
					Destroy(this.pointer.gameObject);
				}
				DisableLabel();
			}
		}
		
		/// <summary>
		/// Refreshes the playable zone every frame as capture points change hands. First it waits
		/// until team 0 holds at least one point, then it continues while team 0 holds exactly one,
		/// then for 2 more real seconds, and finally hides the zone object.
		/// </summary>
		private IEnumerator ShowPlayfieldChanged() {
			int pointsCaptured = 0;
			while (pointsCaptured == 0) {
				// The first loop does not reset the count, and missing context, capture points or
				// UI keep it waiting.
				if (this.context != null && this.context.capturePoints != null && this.gameplayUI != null) {
					for (int i = 0; i < this.context.capturePoints.Count; i++) {
						if (this.context.capturePoints[i].GetAlwaysUpdateEffect<CapturePointEffect>().teamIndex == 0) {
							pointsCaptured++;
						}
					}
				} else {
					pointsCaptured = 0;
				}
				this.gameplayUI.UpdatePlayableZone(true, false);
				yield return null;
			}
			
			while (pointsCaptured == 1) {
				// The second loop recounts from zero each frame. Example: with one point held it
				// keeps running, and a count of 0 or 2 ends it; missing context forces 2 and ends
				// it at once.
				pointsCaptured = 0;
				if (this.context != null && this.context.capturePoints != null && this.gameplayUI != null) {
					for (int i = 0; i < this.context.capturePoints.Count; i++) {
						if (this.context.capturePoints[i].GetAlwaysUpdateEffect<CapturePointEffect>().teamIndex == 0) {
							pointsCaptured++;
						}
					}
				} else {
					pointsCaptured = 2;
				}
				this.gameplayUI.UpdatePlayableZone(true, false);
				yield return null;
			}
			float startTime = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - startTime <= 2) {
				this.gameplayUI.UpdatePlayableZone(true, false);
				yield return null;
			}
			if (this.gameplayUI.playableZoneObject != null) {
				this.gameplayUI.playableZoneObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// Second battle, steps 35–41. It follows the first battle's pattern, with a timer intro in
		/// place of the objective banners, the third card in place of the first, and a
		/// capture-point tour in place of the camera sweep.
		/// </summary>
		private void DoNextSecondTutorialAction(TutorialAction action, Vector2 actionOrigin) {
			switch (this.completedTutorialActions) {
				case 35: // match 2 intro
					// Runs only on None. The opening moves to step 36 from its own tween
					// callbacks.
					if (action == TutorialAction.None) {
						DoSecondTutorialOpeningSequence();
					}
					break;
				case 36:
					// Mirrors step 2 of the first battle: resumes time, queues a bot action with
					// an extra argument of 1, and prompts for another unit from button 0 once mana
					// allows.
					if (action == TutorialAction.UnitOne) {
						Time.timeScale = 1.0f;
						this.completedTutorialActions++;
						DisableLabel();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.gameplayUI.spawnButtons[0].SetButtonInteractability(false);
						TrainerGameCoordinator trainerGameCoordinator = GameCoordinator.instance as TrainerGameCoordinator;
						if (trainerGameCoordinator != null) {
							TutorialBot tb = trainerGameCoordinator.GetTutorialBot();
							if (tb != null) {
								tb.AddOneShotAction(BotBase.NextActionType.Warrior, 0, Vector2Fixed.Zero, 1);
							}
						}
						BattleRuleset ruleset = GameMaster.instance.BattleRuleset;
						StartCoroutine(InvokeInSecondsConditioinal(1.0f, () => {
							SetLabel("RecruitMoreRiflemen", new Vector2(0.0f, -150.0f));
						}, (x) => context.cardFactory.GetCardManaCost(gameplayUI.spawnButtons[0].unitId, 0) < context.manaManager.GetPlayerManaFloat(0)));
						
						StartCoroutine(InvokeInSecondsConditioinal(1.5f, () => {
							CreatePointer((Vector2)gameplayUI.spawnButtons[0].transform.position, UIPointer.UIPointerAction.Tap);
							gameplayUI.spawnButtons[0].SetButtonInteractability(true);
							Time.timeScale = 0.0f;
						}, (x) => context.cardFactory.GetCardManaCost(gameplayUI.spawnButtons[0].unitId, 0) < context.manaManager.GetPlayerManaFloat(0)));
					}
					break;
				case 37:
					// Locks spawning and queues a bot action. 7 s later it locks scrolling, shows
					// and restricts the playable zone, starts ShowPlayfieldChanged, and runs a
					// camera tour with two capture tips that ends by firing ScrollToFight for step
					// 38.
					if (action == TutorialAction.UnitOne) {
						Time.timeScale = 1.0f;
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						DisableLabel();						
						foreach (SpawnUnitButton spawnButton in this.gameplayUI.spawnButtons) {
							spawnButton.SetButtonInteractability(false);
						}
						
						TrainerGameCoordinator trainerGameCoordinator = GameCoordinator.instance as TrainerGameCoordinator;
						if (trainerGameCoordinator != null) {
							TutorialBot tb = trainerGameCoordinator.GetTutorialBot();
							if (tb != null) {
								tb.AddOneShotAction(BotBase.NextActionType.Warrior, 1, Vector2Fixed.Zero);
							}
						}
						
						StartCoroutine(InvokeInSeconds(7.00f, () => {
							SiegeCameraControl.siegeCameras[gameplayUI.playerId].SetScrollingState(false);
							gameplayUI.UpdatePlayableZone(false, false);
							if (this.gameplayUI.playableZoneObject != null) {
								this.gameplayUI.playableZoneObject.SetActive(true);
							}
							if (this.gameplayUI.playableZone != null) {
								this.gameplayUI.playableZone.TurnOnZoneRestriction();
							}
							// The tour mixes clocks: the 2.5 s and 1.5 s gaps are real time, and
							// the final 3 s before ScrollToFight is game time.
							StartCoroutine(ShowPlayfieldChanged());
							SetLabel("CapturePointTipOne", new Vector2(0.0f, -150.0f));
							SiegeCameraControl.siegeCameras[gameplayUI.playerId].MoveToPlayerTowers(3.5f, () => {
								DisableLabel();
								StartCoroutine(InvokeInSecondsRealtime(2.5f, () => {
									SetLabel("CapturePointTipTwo", new Vector2(0.0f, -150.0f));
									StartCoroutine(InvokeInSecondsRealtime(1.5f, () => {
										SiegeCameraControl.siegeCameras[gameplayUI.playerId].MoveToCenter(3.5f, () => {
											DisableLabel();
											StartCoroutine(InvokeInSeconds(3.00f, () => {
												TriggerTutorialEvent(Tutorial.TutorialSecondMatch, TutorialAction.ScrollToFight);
											}));
										});
									}));
								}));
							});
						}));
						// Advances before the 7 s wait, as step 5 does, so a repeated UnitOne
						// cannot start the tour twice.
						this.completedTutorialActions++;
					}
					break;
				case 38:
					// Like step 6, but gated on card id 83. It points at and unlocks only the
					// third card display.
					if (action == TutorialAction.ScrollToFight) {
						StartCoroutine(InvokeInSecondsConditioinal(0.0f, () => {
							Time.timeScale = 0.0f;
							foreach (CardUI card in this.gameplayUI.cardDisplays) {
								card.gameObject.SetActive(true);
							}
							this.gameplayUI.UpdateCardUI();
							this.delayCardUI = false;
							this.gameplayUI.cardDisplays[0].interactable = false;
							this.gameplayUI.cardDisplays[1].interactable = false;
							this.gameplayUI.cardDisplays[2].interactable = false;
							StartCoroutine(SpawnPointerDelayed(this.gameplayUI.cardDisplays[2].transform, 1.0f));
							StartCoroutine(InvokeInSecondsRealtime(1.0f, () => {
								this.gameplayUI.cardDisplays[2].interactable = true;
							}));
						}, (x) => context.cardFactory.GetCardManaCost(83, 0) < context.manaManager.GetPlayerManaFloat(0)));
						
						this.completedTutorialActions++;
					}
					break;
				case 39:
					// Like step 7 for the third card: enemies blink, the pointer moves to the cast
					// spot, and the card and the cancel button are locked.
					if (action == TutorialAction.StageArtilleryBarrage) {
						this.completedTutorialActions++;
						DisableLabel();
						StartCoroutine(BlinkEnemyUnits());
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						CreatePointer(this.castFireballPointer.position, UIPointer.UIPointerAction.Tap);
						this.gameplayUI.cardDisplays[2].interactable = false;
						this.gameplayUI.cardCancelationButton.interactable = false;
					}
					break;
				case 40:
					// Like step 8 with a shorter chain: at 3 s of game time the label shows and
					// the bot AI is unpaused, and at 6 s the prompt loop starts and the label
					// hides.
					if (action == TutorialAction.PlayArtilleryBarrage) {
						this.completedTutorialActions++;
						this.blinkEnemies = false;
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						StartCoroutine(InvokeInSeconds(3.0f, () => {
							SetLabel("SiegeEnemyBase", Vector2.zero);
								
							TrainerGameCoordinator trainerGameCoordinator = GameCoordinator.instance as TrainerGameCoordinator;
							if (trainerGameCoordinator != null) {
								TutorialBot tb = trainerGameCoordinator.GetTutorialBot();
								if (tb != null) {
									tb.AddOneShotAction(BotBase.NextActionType.UnpauseAI, 0, Vector2Fixed.Zero);
								}
							}
							
							StartCoroutine(InvokeInSeconds(3.0f, () => {
								if (this.siegeUnitCheckCoroutine != null) {
									StopCoroutine(this.siegeUnitCheckCoroutine);
									this.siegeUnitCheckCoroutine = null;
								}
								this.siegeUnitCheckCoroutine = StartCoroutine(CheckForContextualPrompts());
								DisableLabel();
							}));
						}));
						SiegeCameraControl.siegeCameras[gameplayUI.playerId].SetScrollingState(true);
						foreach (SpawnUnitButton spawnButton in this.gameplayUI.spawnButtons) {
							spawnButton.SetButtonInteractability(true);
						}
						foreach (CardUI card in this.gameplayUI.cardDisplays) {
							card.interactable = true;
						}
						this.gameplayUI.cardCancelationButton.interactable = true;
						Time.timeScale = 1.0f;
					}
					break;
				case 41:
					// Cleans up the free-play prompts. The counter goes to 42 before the outcome
					// is read, and a loss then sets it back to 35.
					if (action == TutorialAction.MatchComplete) {
						if (this.siegeUnitCheckCoroutine != null) {
							StopCoroutine(this.siegeUnitCheckCoroutine);
							this.siegeUnitCheckCoroutine = null;
						}
						DisableLabel();
						StopUnitHighlights();
						StopCardHighlights();
						this.completedTutorialActions++;
						// A lost match is played again; a won one goes on to the second metagame
						// tutorial at step 42.
						lostSecondTutorial = this.context.winner != WinningPlayer.Player0;
						// Any winner other than Player0 counts as lost. The loss branch sends no
						// update request.
						if (lostSecondTutorial) {
							ResetSecondMatchState();
						} else {
							activeTutorial = Tutorial.TutorialSecondMetagame;
							(new UpdateTutorialWebRequest()).Send(Tutorial.TutorialSecondMetagame, this.completedTutorialActions);
						}
					}
					break;
			}
		}
		
		/// <summary>
		/// Red for 0.15 s, white for 0.6 s, repeating while the flag is set. The waits are scaled,
		/// so the blink freezes while the game is paused.
		/// </summary>
		private IEnumerator DoTimerBorderBlink() {
			while (this.doTimerBorderBlink) {
				this.timerBorder.color = Color.red;
				yield return new WaitForSeconds(0.15f);
				this.timerBorder.color = Color.white;
				yield return new WaitForSeconds(0.60f);
			}
		}
		
		/// <summary>
		/// Locks every control, darkens the screen, moves the game timer under this object and
		/// blinks it. About 4 s later it puts the timer back under its old parent, captured in the
		/// closure, advances to 36, slides the spawn strip in and prompts for button 0 once mana
		/// allows.
		/// </summary>
		private void DoSecondTutorialOpeningSequence() {
			foreach (SpawnUnitButton spawnButton in this.gameplayUI.spawnButtons) {
				spawnButton.SetButtonInteractability(false);
			}
			foreach (CardUI card in this.gameplayUI.cardDisplays) {
				card.interactable = false;
			}
			this.gameplayUI.cardCancelationButton.interactable = false;
			this.darkenBackground.gameObject.SetActive(true);
			Transform oldTimerParent = this.gameplayUI.gameTime.transform.parent;
			this.gameplayUI.gameTime.transform.SetParent(this.transform);
			// A replay after a loss shows an encouragement label instead of the timer explanation.
			if (lostSecondTutorial) {
				SetLabel("DontBeDiscouraged", new Vector2(0.0f, 500.0f));
			} else {
				SetLabel("GameTimer", new Vector2(0.0f, 500.0f));
			}
			this.darkenBackground.DOFade(0.5f, 1.0f).OnComplete(() => {
				this.gameplayUI.StartTimerBlinking();
				this.timerBorder.gameObject.SetActive(true);
				this.timerBorder.color = Color.white;
				doTimerBorderBlink = true;
				StartCoroutine(DoTimerBorderBlink());
				// Fading to the same 0.5 alpha over 2 s acts as a 2 s hold. With the 1 s wait
				// after it, the timer blinks for 3 s in total.
				this.darkenBackground.DOFade(0.5f, 2.0f).OnComplete(() => {
					StartCoroutine(InvokeInSeconds(1.0f, () => {
						this.gameplayUI.EndTimerBlinking();
						doTimerBorderBlink = false;
						this.timerBorder.gameObject.SetActive(false);
						DisableLabel();
						this.darkenBackground.DOFade(0.0f, 1.0f);
						this.gameplayUI.gameTime.transform.SetParent(oldTimerParent);
						this.completedTutorialActions++;
						this.gameplayUI.spawnButtonScroll.DOAnchorPosY(0.0f, 0.5f).SetUpdate(true).SetEase(Ease.OutCubic);
						
						BattleRuleset ruleset = GameMaster.instance.BattleRuleset;						
						// Same mana gate as the first battle. The click blocker and frame are
						// cleared only here, so the player gets control exactly when the pointer
						// appears and the game pauses.
						StartCoroutine(InvokeInSecondsConditioinal(1.0f, () => {
							SetLabel("RecruitRiflemen", new Vector2(0.0f, -150.0f));
							CreatePointer((Vector2)gameplayUI.spawnButtons[0].transform.position, UIPointer.UIPointerAction.Tap);
							gameplayUI.spawnButtons[0].SetButtonInteractability(true);
							clickBlock.gameObject.SetActive(false);
							DisableDarkenedFrame();
							Time.timeScale = 0.0f;
						}, (x) => context.cardFactory.GetCardManaCost(gameplayUI.spawnButtons[0].unitId, 0) < context.manaManager.GetPlayerManaFloat(0)));
					}));
				});
			});
		}
		
		/// <summary>
		/// Bounds are screen pixels, and the faux button covers exactly the hole.
		/// </summary>
		private void EnableDarkenedFrame(float leftBound, float rightBound, float bottomBound, float topBound) {
			EnableDarkenedFrame(leftBound, rightBound, bottomBound, topBound, new Vector2(leftBound, bottomBound), new Vector2(rightBound, topBound));
		}
		
		/// <summary>
		/// Builds four panels around a hole by turning pixel bounds into anchor fractions of the
		/// canvas camera's pixel size, with offsets zeroed so the panels follow the anchors
		/// exactly. Example: on a 1000×2000 camera, bounds 400, 600, 800, 1000 give a hole from
		/// (0.4, 0.4) to (0.6, 0.5). It needs canvas from Initialize.
		/// </summary>
		private void EnableDarkenedFrame(float leftBound, float rightBound, float bottomBound, float topBound, Vector2 buttonAnchorMin, Vector2 buttonAnchorMax) {
			this.darkenFrameContainer.gameObject.SetActive(true);
			this.darkenFrameLeft.rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
			this.darkenFrameLeft.rectTransform.anchorMax = new Vector2(leftBound / this.canvas.worldCamera.pixelWidth, 1.0f);
			this.darkenFrameLeft.rectTransform.offsetMin = Vector2.zero;
			this.darkenFrameLeft.rectTransform.offsetMax = Vector2.zero;
			this.darkenFrameRight.rectTransform.anchorMin = new Vector2(rightBound / this.canvas.worldCamera.pixelWidth, 0.0f);
			this.darkenFrameRight.rectTransform.anchorMax = new Vector2(1.0f, 1.0f);
			this.darkenFrameRight.rectTransform.offsetMin = Vector2.zero;
			this.darkenFrameRight.rectTransform.offsetMax = Vector2.zero;
			this.darkenFrameTop.rectTransform.anchorMin = new Vector2(leftBound / this.canvas.worldCamera.pixelWidth, topBound / this.canvas.worldCamera.pixelHeight);
			this.darkenFrameTop.rectTransform.anchorMax = new Vector2(rightBound / this.canvas.worldCamera.pixelWidth, 1.0f);
			this.darkenFrameTop.rectTransform.offsetMin = Vector2.zero;
			this.darkenFrameTop.rectTransform.offsetMax = Vector2.zero;
			this.darkenFrameBottom.rectTransform.anchorMin = new Vector2(leftBound / this.canvas.worldCamera.pixelWidth, 0.0f);
			this.darkenFrameBottom.rectTransform.anchorMax = new Vector2(rightBound / this.canvas.worldCamera.pixelWidth, bottomBound / this.canvas.worldCamera.pixelHeight);
			this.darkenFrameBottom.rectTransform.offsetMin = Vector2.zero;
			this.darkenFrameBottom.rectTransform.offsetMax = Vector2.zero;
			// The faux button gets its own bounds, so it can differ from the hole. The
			// four-argument overload makes them the same.
			RectTransform buttonFrame = this.fauxButton.GetComponent<RectTransform>();
			buttonFrame.anchorMin = new Vector2(buttonAnchorMin.x / this.canvas.worldCamera.pixelWidth, buttonAnchorMin.y / this.canvas.worldCamera.pixelHeight);
			buttonFrame.anchorMax = new Vector2(buttonAnchorMax.x / this.canvas.worldCamera.pixelWidth, buttonAnchorMax.y / this.canvas.worldCamera.pixelHeight);
			buttonFrame.offsetMin = Vector2.zero;
			buttonFrame.offsetMax = Vector2.zero;
			
		}
		
		/// <summary>
		/// Hides the panels and the faux button together. Steps 19–22 check the container's active
		/// state to ignore presses between prompts.
		/// </summary>
		private void DisableDarkenedFrame() {
			this.darkenFrameContainer.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Drops a second press on the same step of the same tutorial. Each accepted press records
		/// the step, sets fauxButtonTrigger and is sent to both menu tutorials, and only the active
		/// one handles it.
		/// </summary>
		public void OnFauxButtonPress() {
			if (previousPressStep == completedTutorialActions && previousPressTutorial == activeTutorial) {
				// Steps 18, 27, 32 and 54 are exempt because their press branch does not advance,
				// so later presses on the same step must still get through.
				if (!((activeTutorial == Tutorial.TutorialFirstMetagame && completedTutorialActions == 18) ||
					 (activeTutorial == Tutorial.TutorialFirstMetagame && completedTutorialActions == 27) ||
					 (activeTutorial == Tutorial.TutorialFirstMetagame && completedTutorialActions == 32) ||
					 (activeTutorial == Tutorial.TutorialSecondMetagame && completedTutorialActions == 54))) {
					return; // user double-clicked
				}
			}
			this.previousPressStep = completedTutorialActions;
			this.previousPressTutorial = activeTutorial;
			this.fauxButtonTrigger = true;
			TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialAction.FauxButtonPress);
			TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialAction.FauxButtonPress);
		}
		
		/// <summary>
		/// First menu walkthrough, steps 10–34: the tutorial chest is awarded, unlocked and opened,
		/// deck building uses cards 77, 82 and 70, two upgrades follow, and the path leads back to
		/// battle. Most steps remove the pointer, call the UI action the player would trigger, hide
		/// the frame, then after a delay frame the next target and queue a pointer for the next
		/// step.
		/// </summary>
		private void DoTutorialFirstMetagameAction(TutorialAction action, Vector2 actionOrigin) {
			switch (this.completedTutorialActions) {
				case 10: // cutscene begin
					// Asks the server for tutorial chest 1 and advances. The
					// ReceiveFirstTutorialChest event then drives step 11.
					if (action == TutorialAction.None) {
						(new AwardTutorialChestWebRequest()).Send(1);
						this.completedTutorialActions++;
					}
					break;
				case 11: // waiting for chest first click
					// Accepts the chest event or a restart. After advancing to 12 it saves step
					// 11, so a restart comes back here and redraws the chest prompt.
					if (action == TutorialAction.ReceiveFirstTutorialChest || this.initializationTrigger) {
						this.initializationTrigger = false;
						RectTransform chestRect = this.mainMenuUI.battleScreen.chests[0].GetComponent<RectTransform>();
						Vector2 chestScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, chestRect.position);
						// Pointer 0.30 world units above the chest after 1.5 s, only if the step
						// is still 12 and no press came.
						StartCoroutine(SpawnPointerIfNotProgressed(chestRect, Vector3.up * 0.30f, 1.50f, 12));
						// Hole from the chest rect in screen pixels: x minus width × scaleFactor ×
						// pivot.x, plus width × scaleFactor × (1 − pivot.x), with 32 extra pixels
						// on top. Example: width 200, pivot 0.5, scaleFactor 1.5 at screen x 500
						// gives 350 to 650.
						EnableDarkenedFrame(chestScreenPosition.x - chestRect.rect.width * this.canvas.scaleFactor * chestRect.pivot.x, chestScreenPosition.x + chestRect.rect.width * this.canvas.scaleFactor * (1.0f - chestRect.pivot.x), chestScreenPosition.y - chestRect.rect.height * this.canvas.scaleFactor * chestRect.pivot.y, chestScreenPosition.y + chestRect.rect.height * this.canvas.scaleFactor * (1.0f - chestRect.pivot.y) + 32);
						this.completedTutorialActions++;
						(new UpdateTutorialWebRequest()).Send(Tutorial.TutorialFirstMetagame, 11);
					}
					break;
				case 12: // waiting for chest open
					if (action == TutorialAction.FauxButtonPress) {
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						// Opens chest 0, then waits 0.1 s before reading the unlock button's
						// position to frame it.
						this.mainMenuUI.battleScreen.StartOpenChest(0);
						RectTransform targetRect = this.mainMenuUI.unlockChestPopup.unlockButton.GetComponent<RectTransform>();
						DisableDarkenedFrame();
						StartCoroutine(InvokeInSeconds(0.1f, () => {
							Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
							StartCoroutine(SpawnPointerIfNotProgressed(this.mainMenuUI.unlockChestPopup.unlockButton.transform, new Vector3(0.5f, 0.15f, 0.0f), 0.5f, 13));
							EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y));
							this.completedTutorialActions++;
						}));
					}
					break;
				case 13: // waiting for unlock confirm
					if (action == TutorialAction.FauxButtonPress) {
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						// Confirms the unlock for the player. Step 14 waits for ChestUnlocking.
						this.mainMenuUI.unlockChestPopup.StartOpenClick();
						DisableDarkenedFrame();
						this.completedTutorialActions++;
					}
					break;
				case 14: // waiting for chest unlock
					// Only advances. Step 15 waits for the chest to report unlocked.
					if (action == TutorialAction.ChestUnlocking) {
						this.completedTutorialActions++;
					}
					break;
				case 15: // waiting for chest open click
					// Waits until chest 0 reports unlocked at client UTC time, then frames it and
					// points at it straight away. The length and null checks keep it waiting while
					// chest data is missing, and a restart uses the trigger to wait again.
					if (action == TutorialAction.ChestUnlocked || this.initializationTrigger) {
						this.initializationTrigger = false;
						StartCoroutine(InvokeInSecondsConditioinal(0.0f, () => {
							RectTransform chestRect = this.mainMenuUI.battleScreen.chests[0].GetComponent<RectTransform>();
							Vector2 chestScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, chestRect.position);
							CreatePointer(chestRect.position + (Vector3.up * 0.30f), UIPointer.UIPointerAction.Tap);
							EnableDarkenedFrame(chestScreenPosition.x - chestRect.rect.width * this.canvas.scaleFactor * chestRect.pivot.x, chestScreenPosition.x + chestRect.rect.width * this.canvas.scaleFactor * (1.0f - chestRect.pivot.x), chestScreenPosition.y - chestRect.rect.height * this.canvas.scaleFactor * chestRect.pivot.y, chestScreenPosition.y + chestRect.rect.height * this.canvas.scaleFactor * (1.0f - chestRect.pivot.y) + 32);
							this.completedTutorialActions++;
						}, (x) => pmc.player.PlayerProgress.CurrentChests != null && pmc.player.PlayerProgress.CurrentChests.Length > 0 && pmc.player.PlayerProgress.CurrentChests[0] != null && pmc.player.PlayerProgress.CurrentChests[0].IsUnlocked(GameMaster.instance.MetaRuleset, GameMaster.instance.pmc.player, GameMaster.instance.ClientTimeUTC())));
					}
					break;
				case 16: // waiting for chest open
					// Opens the unlocked chest. After the popup's chestOpenDuration the whole
					// screen becomes tappable, and a pointer waits a further 2 s, tied to step 18.
					if (action == TutorialAction.FauxButtonPress) {
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.mainMenuUI.battleScreen.StartOpenChest(0);
						DisableDarkenedFrame();
						StartCoroutine(InvokeInSeconds(mainMenuUI.chestPopupUI.chestOpenDuration, () => {
							this.pointerWaitingCoroutine = StartCoroutine(SpawnPointerIfNotProgressed(this.darkenBackground.rectTransform, Vector3.up * 1.30f, 2.00f, 18));
							// Bounds covering the full screen leave no dark panels and stretch the
							// faux button over everything, so any tap counts as a press.
							EnableDarkenedFrame(0, Screen.width, 0, Screen.height);
						}));
						this.completedTutorialActions++;
					}
					break;
				case 17: // waiting for chest open
					// Clears fauxButtonTrigger so taps during the chest animation do not cancel
					// the pending pointer tied to step 18.
					if (action == TutorialAction.ChestOpened) {
						this.completedTutorialActions++;
						this.fauxButtonTrigger = false;
					}
					break;
				case 18: // waiting for chest close click
					// Each tap pages the chest popup through OnNextClick without advancing, and
					// restarts a 6 s pointer tied to the current step. The step only moves on when
					// ChestUnlockUIClosed arrives.
					if (action == TutorialAction.FauxButtonPress) {
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						EnableDarkenedFrame(0, Screen.width, 0, Screen.height);
						if (this.pointerWaitingCoroutine != null) {
							StopCoroutine(this.pointerWaitingCoroutine);
							this.pointerWaitingCoroutine = null;
						}
						this.pointerWaitingCoroutine = StartCoroutine(SpawnPointerIfNotProgressed(darkenBackground.rectTransform.position + Vector3.up * 1.30f, 6.00f, this.completedTutorialActions/*only show if untouched*/));
						this.mainMenuUI.chestPopupUI.OnNextClick();
					} else if (action == TutorialAction.ChestUnlockUIClosed || this.initializationTrigger) {
						this.initializationTrigger = false;
						this.fauxButtonTrigger = true;
						RectTransform targetRect = this.mainMenuUI.pageButtons[1].selectionHighlight.rectTransform;
						Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
						StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.15f, 1.00f, 19));
						EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y) + 16);
						this.completedTutorialActions++;
					}
					break;
				case 19: // opens deck builder when ready.  Prompt user to select the Thief
					// Presses are ignored while the frame is hidden, that is, during the delay
					// before the next target is framed, so a stray tap cannot skip ahead.
					if (action == TutorialAction.FauxButtonPress) {
						if (!this.darkenFrameContainer.gameObject.activeSelf) {
							break;
						}
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						// Scrolls to deck building. After 1 s it scrolls the deck list to 0.9, and
						// when that ends it frames library card 77's selection and advances.
						this.mainMenuUI.ScrollToDeckBuildingPage();
						DisableDarkenedFrame();
						StartCoroutine(InvokeInSeconds(1.0f, () => {
							this.mainMenuUI.deckBuilder.scrollRect.DOVerticalNormalizedPos(0.9f, 0.15f).OnComplete(() => {
								RectTransform selectionRect = this.mainMenuUI.deckBuilder.spellTabUI.GetLibraryCard(77).selection.rectTransform;
								Vector2 selectionScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, selectionRect.position);
								StartCoroutine(SpawnPointerIfNotProgressed(selectionRect, Vector3.up * 0.80f, 0.00f, 20));
								EnableDarkenedFrame(selectionScreenPosition.x - selectionRect.rect.width * this.canvas.scaleFactor * selectionRect.pivot.x, selectionScreenPosition.x + selectionRect.rect.width * this.canvas.scaleFactor * (1.0f - selectionRect.pivot.x), selectionScreenPosition.y - selectionRect.rect.height * this.canvas.scaleFactor * selectionRect.pivot.y, selectionScreenPosition.y + selectionRect.rect.height * this.canvas.scaleFactor * (1.0f - selectionRect.pivot.y));
								this.completedTutorialActions++;
							});
						}));
					}
					break;
				case 20: // user must select thief
					// Presses library card 77. After the spell tab's select-awake tween, it frames
					// the selection glow, raised 48 pixels at the bottom and 16 at the top, and
					// points at its use button.
					if (action == TutorialAction.FauxButtonPress) {
						if (!this.darkenFrameContainer.gameObject.activeSelf) {
							break;
						}
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.mainMenuUI.deckBuilder.spellTabUI.GetLibraryCard(77).OnCardPress();
						DisableDarkenedFrame();
						StartCoroutine(InvokeInSeconds(this.mainMenuUI.deckBuilder.spellTabUI.selectAwakeTweenDuration, () => {
							RectTransform selectionRect = this.mainMenuUI.deckBuilder.spellTabUI.cardSelectionGlow;
							Vector2 selectionScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, selectionRect.position);
							StartCoroutine(SpawnPointerIfNotProgressed(this.mainMenuUI.deckBuilder.spellTabUI.cardSelectionUIUse, Vector3.up * 0.30f, 0.75f, 21));
							EnableDarkenedFrame(selectionScreenPosition.x - selectionRect.rect.width * this.canvas.scaleFactor * selectionRect.pivot.x, selectionScreenPosition.x + selectionRect.rect.width * this.canvas.scaleFactor * (1.0f - selectionRect.pivot.x), selectionScreenPosition.y - selectionRect.rect.height * this.canvas.scaleFactor * selectionRect.pivot.y + 48.0f, selectionScreenPosition.y + selectionRect.rect.height * this.canvas.scaleFactor * (1.0f - selectionRect.pivot.y) + 16);
							this.completedTutorialActions++;
						}));
					}
					break;
				case 21: // user clicks on use thief.  This must happen before walking to Orc tab
					// Uses the selected card. After the select tween it frames deck card 0, fades
					// in orcDeckBorder and points at the slot.
					if (action == TutorialAction.FauxButtonPress) {
						if (!this.darkenFrameContainer.gameObject.activeSelf) {
							break;
						}
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.mainMenuUI.deckBuilder.spellTabUI.OnUseButtonPress();
						DisableDarkenedFrame();
						StartCoroutine(InvokeInSeconds(this.mainMenuUI.deckBuilder.spellTabUI.selectTweenDuration, () => {
							RectTransform selectionRect = this.mainMenuUI.deckBuilder.spellTabUI.GetDeckCard(0).selection.rectTransform;
							Vector2 selectionScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, selectionRect.position);
							StartCoroutine(SpawnPointerIfNotProgressed(selectionRect, Vector3.up * 0.80f, 0.00f, 22));
							this.orcDeckBorder.gameObject.SetActive(true);
							this.orcDeckBorder.alpha = 0.0f;
							this.orcDeckBorder.DOFade(1.0f, 0.5f).Play();
							EnableDarkenedFrame(selectionScreenPosition.x - selectionRect.rect.width * this.canvas.scaleFactor * selectionRect.pivot.x, selectionScreenPosition.x + selectionRect.rect.width * this.canvas.scaleFactor * (1.0f - selectionRect.pivot.x), selectionScreenPosition.y - selectionRect.rect.height * this.canvas.scaleFactor * selectionRect.pivot.y, selectionScreenPosition.y + selectionRect.rect.height * this.canvas.scaleFactor * (1.0f - selectionRect.pivot.y));
							this.completedTutorialActions++;
						}));
					}
					break;
				case 22: // user must exit deck
					// Presses deck card 0 to place the chosen card and fades the border out. After
					// the select tween it labels and frames deck card 82. The pointer is tied to
					// step 24 while this step only reaches 23, so it shows only after CardSwapped.
					if (action == TutorialAction.FauxButtonPress) {
						if (!this.darkenFrameContainer.gameObject.activeSelf) {
							break;
						}
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.orcDeckBorder.DOFade(0.0f, 0.5f).OnComplete(() => {
							this.orcDeckBorder.gameObject.SetActive(false);
						}).Play();
						this.mainMenuUI.deckBuilder.spellTabUI.GetDeckCard(0).OnCardPress();
						DisableDarkenedFrame();
						StartCoroutine(InvokeInSeconds(this.mainMenuUI.deckBuilder.spellTabUI.selectTweenDuration, () => {
							SetLabel("FirebombUpgradable", new Vector2(0.0f, -50.0f));
							RectTransform cardRect = this.mainMenuUI.deckBuilder.spellTabUI.GetDeckCard(82).selection.rectTransform;
							Vector2 cardScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, cardRect.position);
							EnableDarkenedFrame(cardScreenPosition.x - cardRect.rect.width * this.canvas.scaleFactor * cardRect.pivot.x, cardScreenPosition.x + cardRect.rect.width * this.canvas.scaleFactor * (1.0f - cardRect.pivot.x), cardScreenPosition.y - cardRect.rect.height * this.canvas.scaleFactor * cardRect.pivot.y, cardScreenPosition.y + cardRect.rect.height * this.canvas.scaleFactor * (1.0f - cardRect.pivot.y));
							StartCoroutine(SpawnPointerIfNotProgressed(cardRect, Vector3.up * 0.80f, 1.50f, 24));
						}));
						this.completedTutorialActions++;
					}
					break;
				case 23: // swap card for firebomb
					// Saves step 24 so a restart resumes at the card prompt.
					if (action == TutorialAction.CardSwapped) {
						(new UpdateTutorialWebRequest()).Send(Tutorial.TutorialFirstMetagame, 24);
						this.completedTutorialActions++;
					}
					break; // this one will be triggered when the user clicks a card in the library
				case 24: // prompting user to select card
					// On restart, goes to deck building and rebuilds the label, frame and pointer
					// after 1.6 s without advancing. A press opens card 82's info and after 0.1 s
					// frames the upgrade button with 16 extra pixels on top.
					if (action == TutorialAction.FauxButtonPress || this.initializationTrigger) {
						if (this.initializationTrigger) {
							this.mainMenuUI.ScrollToDeckBuildingPage();
							StartCoroutine(InvokeInSeconds(1.60f, () => {
								RectTransform selectionRect = this.mainMenuUI.deckBuilder.spellTabUI.GetDeckCard(82).selection.rectTransform;
								Vector2 selectionScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, selectionRect.position);
								EnableDarkenedFrame(selectionScreenPosition.x - selectionRect.rect.width * this.canvas.scaleFactor * selectionRect.pivot.x, selectionScreenPosition.x + selectionRect.rect.width * this.canvas.scaleFactor * (1.0f - selectionRect.pivot.x), selectionScreenPosition.y - selectionRect.rect.height * this.canvas.scaleFactor * selectionRect.pivot.y, selectionScreenPosition.y + selectionRect.rect.height * this.canvas.scaleFactor * (1.0f - selectionRect.pivot.y));
								SetLabel("FirebombUpgradable", new Vector2(0.0f, -50.0f));
								StartCoroutine(SpawnPointerIfNotProgressed(selectionRect, Vector3.up * 0.80f, 1.50f, 24));
							}));
							this.initializationTrigger = false;
							break;
						}
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.initializationTrigger = false;	
						this.mainMenuUI.deckBuilder.spellTabUI.GetDeckCard(82).OnCardPress();
						DisableDarkenedFrame();
						DisableLabel();
						StartCoroutine(InvokeInSeconds(0.1f, () => {
							RectTransform targetRect = this.mainMenuUI.infoPanel.upgradeButton.GetComponent<RectTransform>();
							Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
							StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.55f, 0.75f, 25));
							EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y) + 16);
							this.completedTutorialActions++;
						}));
					}
					break;
				case 25: // confirm upgrade
					// Runs the upgrade through the info panel. Step 26 waits for CardUpgraded.
					if (action == TutorialAction.FauxButtonPress) {
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.mainMenuUI.infoPanel.UpgradeCard();
						DisableDarkenedFrame();
						this.completedTutorialActions++;
					}
					break;
				case 26: // upgrade complete.  move on
					// Saves step 29, past the local 27, so a restart resumes at the second
					// upgrade. It closes the info panel and makes the whole screen tappable, with
					// a pointer after 3 s.
					if (action == TutorialAction.CardUpgraded) {
						(new UpdateTutorialWebRequest()).Send(Tutorial.TutorialFirstMetagame, 29);
						this.mainMenuUI.infoPanel.OnClosePress();
						StartCoroutine(SpawnPointerIfNotProgressed(this.darkenBackground.rectTransform, Vector3.down * 2.50f, 3.00f, 27));
						EnableDarkenedFrame(0, Screen.width, 0, Screen.height);
						this.completedTutorialActions++;
					}
					break;
				case 27: // prompting user to exit library
					// A press closes the level-up window without advancing. The
					// CardUpgradeUIClosed event that follows moves the step on.
					if (action == TutorialAction.FauxButtonPress) {
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.mainMenuUI.cardLeveUpUI.infoWasOpen = false;
						this.mainMenuUI.cardLeveUpUI.CloseWindow();
					} else if (action == TutorialAction.CardUpgradeUIClosed || this.initializationTrigger) {
						// Restart branch: opens the unit screen, then labels and frames warrior
						// deck card 70 with a pointer tied to step 28, and returns without
						// advancing.
						if (this.initializationTrigger) {
							this.mainMenuUI.ScrollToDeckBuildingPage();
							StartCoroutine(InvokeInSeconds(1.60f, () => {
								this.mainMenuUI.deckBuilder.ShowUnitScreen(false);
								StartCoroutine(InvokeInSeconds(0.1f, () => {
									SetLabel("RiflemenUpgradable", new Vector2(0.0f, -50.0f));
									RectTransform selectionRect = this.mainMenuUI.deckBuilder.warriorTabUI.GetDeckCard(70).selection.rectTransform;
									Vector2 selectionScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, selectionRect.position);
									StartCoroutine(SpawnPointerIfNotProgressed(selectionRect, Vector3.up * 0.80f, 1.30f, 28));
									EnableDarkenedFrame(selectionScreenPosition.x - selectionRect.rect.width * selectionRect.pivot.x, selectionScreenPosition.x + selectionRect.rect.width * (1.0f - selectionRect.pivot.x), selectionScreenPosition.y - selectionRect.rect.height * selectionRect.pivot.y, selectionScreenPosition.y + selectionRect.rect.height * (1.0f - selectionRect.pivot.y));

								}));
							}));
							this.initializationTrigger = false;
							break;
						}
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						// Otherwise, labels the warrior view 2.5 s later, and 1.5 s after that
						// points straight at the unit tab, frames it 32 pixels narrower on each
						// side and advances to 28.
						StartCoroutine(InvokeInSeconds(2.50f, () => {
							SetLabel("ViewWarriors", new Vector2(0.0f, 250.0f));
							StartCoroutine(InvokeInSeconds(1.50f, () => {
								RectTransform targetRect = this.mainMenuUI.deckBuilder.unitTabButton.GetComponent<RectTransform>();
								Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
								CreatePointer(targetRect.position + (Vector3.up * 0.80f), UIPointer.UIPointerAction.Tap);
								EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x + 32, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x) - 32, targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y));
								this.completedTutorialActions++;
							}));
						}));
					}
					break;
				case 28: // open up warrior library
					// Opens the unit screen. After 0.25 s it labels and frames warrior deck card
					// 70, with a pointer tied to step 29.
					if (action == TutorialAction.FauxButtonPress) {
						DisableLabel();
						this.mainMenuUI.deckBuilder.ShowUnitScreen(false);
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						DisableDarkenedFrame();
						StartCoroutine(InvokeInSeconds(0.25f, () => {
							SetLabel("RiflemenUpgradable", new Vector2(0.0f, -50.0f));
							RectTransform selectionRect = this.mainMenuUI.deckBuilder.warriorTabUI.GetDeckCard(70).selection.rectTransform;
							Vector2 selectionScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, selectionRect.position);
							StartCoroutine(SpawnPointerIfNotProgressed(selectionRect, Vector3.up * 0.80f, 1.50f, 29));
							EnableDarkenedFrame(selectionScreenPosition.x - selectionRect.rect.width * this.canvas.scaleFactor * selectionRect.pivot.x, selectionScreenPosition.x + selectionRect.rect.width * this.canvas.scaleFactor * (1.0f - selectionRect.pivot.x), selectionScreenPosition.y - selectionRect.rect.height * this.canvas.scaleFactor * selectionRect.pivot.y, selectionScreenPosition.y + selectionRect.rect.height * this.canvas.scaleFactor * (1.0f - selectionRect.pivot.y));
						}));
						this.completedTutorialActions++;
					}
					break;
				case 29: // waiting to upgrade the trooper
					// The restart branch rebuilds the prompt after 1.6 s plus 0.1 s. A press opens
					// card 70's info and frames the upgrade button, as step 24 does.
					if (action == TutorialAction.FauxButtonPress || this.initializationTrigger) {
						if (this.initializationTrigger) {
							this.mainMenuUI.ScrollToDeckBuildingPage();
							StartCoroutine(InvokeInSeconds(1.60f, () => {
								this.mainMenuUI.deckBuilder.ShowUnitScreen(false);
								StartCoroutine(InvokeInSeconds(0.1f, () => {
									RectTransform selectionRect = this.mainMenuUI.deckBuilder.warriorTabUI.GetDeckCard(70).selection.rectTransform;
									Vector2 selectionScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, selectionRect.position);
									StartCoroutine(SpawnPointerIfNotProgressed(selectionRect, Vector3.up * 0.80f, 1.50f, 29));
									EnableDarkenedFrame(selectionScreenPosition.x - selectionRect.rect.width * selectionRect.pivot.x, selectionScreenPosition.x + selectionRect.rect.width * (1.0f - selectionRect.pivot.x), selectionScreenPosition.y - selectionRect.rect.height * selectionRect.pivot.y, selectionScreenPosition.y + selectionRect.rect.height * (1.0f - selectionRect.pivot.y));
									SetLabel("RiflemenUpgradable", new Vector2(0.0f, -50.0f));
								}));
							}));
							this.initializationTrigger = false;
							break;
						}
						this.initializationTrigger = false;	
						this.mainMenuUI.deckBuilder.warriorTabUI.GetDeckCard(70).OnCardPress();
						DisableDarkenedFrame();
						DisableLabel();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						StartCoroutine(InvokeInSeconds(0.1f, () => {
							RectTransform targetRect = this.mainMenuUI.infoPanel.upgradeButton.GetComponent<RectTransform>();
							Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
							StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.55f, 1.50f, 30));
							EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y) + 16);
							this.completedTutorialActions++;
						}));
					}
					break;
				case 30: // confirm upgrade
					// Runs the second upgrade. Step 31 waits for CardUpgraded.
					if (action == TutorialAction.FauxButtonPress) {
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.mainMenuUI.infoPanel.UpgradeCard();
						DisableDarkenedFrame();
						this.completedTutorialActions++;
					}
					break;
				case 31: // upgrade complete.  move on
					// Saves the second battle at step 35 as the stored progress, closes the info
					// panel and makes the whole screen tappable with a pointer after 3 s.
					if (action == TutorialAction.CardUpgraded) {
						(new UpdateTutorialWebRequest()).Send(Tutorial.TutorialSecondMatch, 35);
						this.mainMenuUI.infoPanel.OnClosePress();
						StartCoroutine(SpawnPointerIfNotProgressed(this.darkenBackground.rectTransform, Vector3.down * 2.50f, 3.00f, 32));
						EnableDarkenedFrame(0, Screen.width, 0, Screen.height);
						this.completedTutorialActions++;
					}
					break;
				case 32: // prompting user to exit library
					// Same close pattern as step 27. Once the window is closed, frames page button
					// 2 with a pointer after 1.5 s.
					if (action == TutorialAction.FauxButtonPress) {
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.mainMenuUI.cardLeveUpUI.infoWasOpen = false;
						this.mainMenuUI.cardLeveUpUI.CloseWindow();
					} else if (action == TutorialAction.CardUpgradeUIClosed) {
						RectTransform targetRect = this.mainMenuUI.pageButtons[2].selectionHighlight.rectTransform;
						Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
						StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.15f, 1.50f, 33));
						EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y) + 16);
						this.completedTutorialActions++;
					}
					break;
				case 33: // scroll to battle page
					// Scrolls to the battle page. After 1.6 s it labels the new tactic, scrolls
					// the deck builder list, and when that ends frames the battle button
					// container.
					if (action == TutorialAction.FauxButtonPress) {
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.mainMenuUI.ScrollToBattlePage();
						DisableDarkenedFrame();
						StartCoroutine(InvokeInSeconds(1.60f, () => {
							SetLabel("TryNewTactic", new Vector2(0.0f, 150.0f));
							this.mainMenuUI.deckBuilder.scrollRect.DOVerticalNormalizedPos(0.9f, 0.15f).OnComplete(() => {
								RectTransform targetRect = this.mainMenuUI.battleScreen.battleButtonContainer;
								Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
								StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.5f, 1.50f, 34));
								EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y));
							});
						}));
						this.completedTutorialActions++;
					}
					break;
				case 34: // user touches final button to start the battle
					// Last menu step: clears every aid and the click blocker, switches locally to
					// the second battle at step 35 (overwriting the increment just made) and
					// starts the battle.
					if (action == TutorialAction.FauxButtonPress) {
						DisableLabel();
						DisableDarkenedFrame();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.clickBlock.gameObject.SetActive(false);
						this.completedTutorialActions++;
						activeTutorial = Tutorial.TutorialSecondMatch;
						completedTutorialActions = 35;
						this.mainMenuUI.battleScreen.StartBattle();
					}
					break;
			}
		}
		
		/// <summary>
		/// Second menu walkthrough, steps 42–66: tutorial chest 2 is awarded and unlocked, gems are
		/// obtained, a chest is opened with gems, shop card 2 is bought, library card 79 goes into
		/// the deck, and the login screen shows before a real battle ends all tutorials.
		/// </summary>
		private void DoTutorialSecondMetagameAction(TutorialAction action, Vector2 actionOrigin) {
			switch (this.completedTutorialActions) {
				case 42: // cutscene begin
					// Asks the server for tutorial chest 2. ReceiveSecondTutorialChest then drives
					// step 43.
					if (action == TutorialAction.None) {
						(new AwardTutorialChestWebRequest()).Send(2);
						this.completedTutorialActions++;
					}
					break;
				case 43: // waiting for chest first click
					// Like step 11. It saves 43, so a restart redraws this chest prompt.
					if (action == TutorialAction.ReceiveSecondTutorialChest || this.initializationTrigger) {
						this.initializationTrigger = false;
						RectTransform chestRect = this.mainMenuUI.battleScreen.chests[0].GetComponent<RectTransform>();
						Vector2 chestScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, chestRect.position);
						StartCoroutine(SpawnPointerIfNotProgressed(chestRect, Vector3.up * 0.30f, 1.50f, 44));
						EnableDarkenedFrame(chestScreenPosition.x - chestRect.rect.width * this.canvas.scaleFactor * chestRect.pivot.x, chestScreenPosition.x + chestRect.rect.width * this.canvas.scaleFactor * (1.0f - chestRect.pivot.x), chestScreenPosition.y - chestRect.rect.height * this.canvas.scaleFactor * chestRect.pivot.y, chestScreenPosition.y + chestRect.rect.height * this.canvas.scaleFactor * (1.0f - chestRect.pivot.y) + 32);
						this.completedTutorialActions++;
						(new UpdateTutorialWebRequest()).Send(Tutorial.TutorialSecondMetagame, 43);
					}
					break;
				case 44: // waiting for chest open
					// Like step 12: opens chest 0 and after 0.1 s frames the unlock button.
					if (action == TutorialAction.FauxButtonPress) {
						this.mainMenuUI.battleScreen.StartOpenChest(0);
						RectTransform targetRect = this.mainMenuUI.unlockChestPopup.unlockButton.GetComponent<RectTransform>();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						DisableDarkenedFrame();
						StartCoroutine(InvokeInSeconds(0.1f, () => {
							Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
							StartCoroutine(SpawnPointerIfNotProgressed(this.mainMenuUI.unlockChestPopup.unlockButton.transform, new Vector3(0.5f, 0.15f, 0.0f), 0.75f, 45));
							EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y));
							this.completedTutorialActions++;
						}));
					}
					break;
				case 45: // waiting for unlock confirm
					// Like step 13: confirms the unlock for the player.
					if (action == TutorialAction.FauxButtonPress) {
						this.mainMenuUI.unlockChestPopup.StartOpenClick();
						DisableDarkenedFrame();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.completedTutorialActions++;
					}
					break;
				case 46: // waiting for chest unlock
					// Branches on the player's YellowSun store value. When it is non-zero, gems
					// are requested directly, and once the player has more than 0 gems the counter
					// jumps to 50 and a press runs step 50. Otherwise page button 0 is framed, and
					// after 1 s a GetGems label and a pointer for step 47 appear.
					if (action == TutorialAction.ChestUnlocking) {
						if (GameMaster.instance.pmc.player.StoreContents.YellowSun != 0) {
							(new AwardTutorialGemsWebRequest()).Send();
							StartCoroutine(InvokeInSecondsConditioinal(0, () => {
								// Jumping to 50 skips shop steps 47–49. The press goes straight to
								// TriggerTutorialEvent, so the repeat-press filter does not apply.
								this.completedTutorialActions = 50;
								TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialAction.FauxButtonPress);
							}, (x) => GameMaster.instance.pmc.player.PlayerProgress.Gems > 0));
						} else {
							RectTransform targetRect = this.mainMenuUI.pageButtons[0].selectionHighlight.rectTransform;
							Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
							EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y));
							StartCoroutine(InvokeInSeconds(1.0f, () => {
								SetLabel("GetGems", new Vector2(0.0f, -100.0f));
								StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.10f, 1.25f, 47));
								this.completedTutorialActions++;
							}));
						}
					}
					break;
				case 47: // heading to shop
					// Goes to the gem shop slowly, makes the first gem option free and, after the
					// wait, frames that option with a label.
					if (action == TutorialAction.FauxButtonPress || this.initializationTrigger) {
						DisableLabel();
						this.initializationTrigger = false;
						this.mainMenuUI.GotoGemShopSlow();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						// The target rect is taken before the move, and its screen position is
						// read only after the 2.1 s wait, when the shop has arrived.
						RectTransform targetRect = this.mainMenuUI.Shop.gemUIItems[0].gemImage.transform.parent.GetComponent<RectTransform>();
						this.mainMenuUI.Shop.SetFirstGemOptionFree();
						DisableDarkenedFrame();
						StartCoroutine(InvokeInSeconds(2.10f, () => { //move duration
							Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
							SetLabel("FirstOneOnUs", new Vector2(0.0f, 125.0f));
							StartCoroutine(SpawnPointerIfNotProgressed(targetRect, new Vector3(0.5f, 0.5f, 0.0f), 0.75f, 48));
							EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y));
							this.completedTutorialActions++;
						}));
					}
					break;
				case 48: // purchase two gems
					// Requests the tutorial gems and refreshes the shop prices. Step 49 waits for
					// ReceivedTutorialGems.
					if (action == TutorialAction.FauxButtonPress) {
						DisableLabel();
						(new AwardTutorialGemsWebRequest()).Send();
						DisableDarkenedFrame();
						this.mainMenuUI.Shop.UpdateIAPPrices();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.completedTutorialActions++;
					}
					break;
				case 49: // yellow sun received
					// Frames page button 2 and saves step 50, the point a restart resumes from
					// once the gems have arrived.
					if (action == TutorialAction.ReceivedTutorialGems) {
						RectTransform targetRect = this.mainMenuUI.pageButtons[2].selectionHighlight.rectTransform;
						Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
						StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.10f, 2.75f, 50));
						EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y) + 16);
						this.completedTutorialActions++;
						(new UpdateTutorialWebRequest()).Send(Tutorial.TutorialSecondMetagame, 50);
					}
					break;
				case 50: // heading home
					// Back to the battle page. After 1.6 s it frames chest 0 with 32 extra pixels
					// on top and shows the gem-open label.
					if (action == TutorialAction.FauxButtonPress || this.initializationTrigger) {
						this.initializationTrigger = false;
						this.mainMenuUI.ScrollToBattlePage();
						DisableDarkenedFrame();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						StartCoroutine(InvokeInSeconds(1.60f, () => {
							RectTransform targetRect = this.mainMenuUI.battleScreen.chests[0].GetComponent<RectTransform>();
							Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
							StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.30f, 0.75f, 51));
							EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y) + 32);
							SetLabel("OpenNowWithGems", new Vector2(0.0f, -100.0f));
							this.completedTutorialActions++;
						}));
					}
					break;
				case 51: // opening a chest
					// Opens chest 0 and after 0.1 s frames the popup's open-now button.
					if (action == TutorialAction.FauxButtonPress || this.initializationTrigger) {
						DisableLabel();
						this.initializationTrigger = false;
						this.mainMenuUI.battleScreen.StartOpenChest(0);
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						DisableDarkenedFrame();
						StartCoroutine(InvokeInSeconds(0.1f, () => {
							RectTransform targetRect = this.mainMenuUI.unlockChestPopup.openNowButton.GetComponent<RectTransform>();
							Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
							StartCoroutine(SpawnPointerIfNotProgressed(this.mainMenuUI.unlockChestPopup.openNowButton.transform, new Vector3(0.5f, 0.5f, 0.0f), 0.75f, 52));
							EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y));
							this.completedTutorialActions++;
						}));
					}
					break;
				case 52: // wait for open-now to start opening
					// Opens the chest with gems. Step 53 waits for ChestOpened, then makes the
					// whole screen tappable.
					if (action == TutorialAction.FauxButtonPress) {
						this.mainMenuUI.unlockChestPopup.OpenWithGemsClick();
						DisableDarkenedFrame();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.completedTutorialActions++;
					}
					break;
				case 53: // wait end of chest animation
					if (action == TutorialAction.ChestOpened) {
						EnableDarkenedFrame(0, Screen.width, 0, Screen.height);
						this.completedTutorialActions++;
					}
					break;
				case 54: // wait for chest contents to close
					// Same pattern as step 18 without the delayed pointer: presses page the chest
					// popup, and ChestUnlockUIClosed moves on and frames page button 0.
					if (action == TutorialAction.FauxButtonPress) {
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						EnableDarkenedFrame(0, Screen.width, 0, Screen.height);
						this.mainMenuUI.chestPopupUI.OnNextClick();
					} else if (action == TutorialAction.ChestUnlockUIClosed || this.initializationTrigger) {
						this.initializationTrigger = false;
						RectTransform targetRect = this.mainMenuUI.pageButtons[0].selectionHighlight.rectTransform;
						Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
						// The label and the pointer appear 1 s later, while the frame below is set
						// at once.
						StartCoroutine(InvokeInSeconds(1.00f, () => {
							SetLabel("NewTactic", new Vector2(0.0f, -100.0f));
							StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.15f, 0.75f, 55));
						}));
						EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y) + 16);
						this.completedTutorialActions++;
					}
					break;
				case 55: // opens to shop when ready.  Prompt user to select the orc card
					// Goes to the shop and scrolls it to the top. After 1.6 s it frames shop card
					// 2's container with an immediate pointer.
					if (action == TutorialAction.FauxButtonPress) {
						DisableLabel();
						this.mainMenuUI.ScrollToShopPage(false);
						this.mainMenuUI.Shop.ScrollToTop();
						DisableDarkenedFrame();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						StartCoroutine(InvokeInSeconds(1.60f, () => {
							RectTransform targetRect = this.mainMenuUI.Shop.shopCardUIs[2].cardUI.transform.parent.GetComponent<RectTransform>();
							Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
							StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.5f, 0.00f, 56));
							EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y));
						}));
						this.completedTutorialActions++;
					}
					break;
				case 56: // user must select orc
					// Pops up shop card 2. After 0.75 s it frames the buy button.
					if (action == TutorialAction.FauxButtonPress) {
						this.mainMenuUI.Shop.PopupCard(2);
						DisableDarkenedFrame();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						StartCoroutine(InvokeInSeconds(0.75f, () => {
							RectTransform targetRect = this.mainMenuUI.Shop.buyCardButton.GetComponent<RectTransform>();
							Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
							StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.30f, 0.00f, 57));
							EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y));
						}));
						this.completedTutorialActions++;
					}
					break;
				case 57: // user confirms purchase
					// Buys daily deal 2 for the current rotation count. Step 58 waits for
					// CardPurchased.
					if (action == TutorialAction.FauxButtonPress) {
						this.mainMenuUI.Shop.PurchaseDailyDeal(2, this.mainMenuUI.Shop.GetDealsRotationCount(), false);
						DisableDarkenedFrame();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.completedTutorialActions++;
					}
					break;
				case 58: // wait for purchase to process
					// Saves 59 at once. Locally the step reaches 59 only after the card move
					// duration plus 1 s and one more second, when the popups close and page button
					// 1 is framed.
					if (action == TutorialAction.CardPurchased) {
						StartCoroutine(InvokeInSeconds(this.mainMenuUI.Shop.popUpCardNewMoveDuration + 1.0f, () => {		
							this.mainMenuUI.Shop.ClosePopup();
							this.mainMenuUI.chestPopupUI.CloseUI();
							RectTransform targetRect = this.mainMenuUI.pageButtons[1].selectionHighlight.rectTransform;
							Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
							StartCoroutine(InvokeInSeconds(1.00f, () => {
								SetLabel("AddToHand", new Vector2(0.0f, 0.0f));
								StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.10f, 1.25f, 59));
								EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y) + 16);
								this.completedTutorialActions++;
							}));
						}));
						(new UpdateTutorialWebRequest()).Send(Tutorial.TutorialSecondMetagame, 59);
					}
					break;
				case 59: // heading to deck building
					// Goes to deck building. After 1 s it scrolls the list, and when that ends it
					// frames library card 79.
					if (action == TutorialAction.FauxButtonPress || this.initializationTrigger) {
						DisableLabel();
						this.initializationTrigger = false;
						this.mainMenuUI.ScrollToDeckBuildingPage();
						DisableDarkenedFrame();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						StartCoroutine(InvokeInSeconds(1.00f, () => {
							this.mainMenuUI.deckBuilder.scrollRect.DOVerticalNormalizedPos(0.9f, 0.15f).OnComplete(() => {
								RectTransform targetRect = this.mainMenuUI.deckBuilder.spellTabUI.GetLibraryCard(79).selection.rectTransform;
								Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
								StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.80f, 0.75f, 60));
								EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y));
							});
						}));
						this.completedTutorialActions++;
					}
					break;
				case 60: // user must select artillery
					// Like step 20 for library card 79: presses it, then frames the selection glow
					// and points at the use button.
					if (action == TutorialAction.FauxButtonPress) {
						this.mainMenuUI.deckBuilder.spellTabUI.GetLibraryCard(79).OnCardPress();
						DisableDarkenedFrame();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						StartCoroutine(InvokeInSeconds(this.mainMenuUI.deckBuilder.spellTabUI.selectAwakeTweenDuration, () => {
							RectTransform selectionRect = this.mainMenuUI.deckBuilder.spellTabUI.cardSelectionGlow;
							Vector2 selectionScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, selectionRect.position);
							StartCoroutine(SpawnPointerIfNotProgressed(this.mainMenuUI.deckBuilder.spellTabUI.cardSelectionUIUse, Vector3.up * 0.30f, 0.75f, 61));
							EnableDarkenedFrame(selectionScreenPosition.x - selectionRect.rect.width * this.canvas.scaleFactor * selectionRect.pivot.x, selectionScreenPosition.x + selectionRect.rect.width * this.canvas.scaleFactor * (1.0f - selectionRect.pivot.x), selectionScreenPosition.y - selectionRect.rect.height * this.canvas.scaleFactor * selectionRect.pivot.y + 48.0f, selectionScreenPosition.y + selectionRect.rect.height * this.canvas.scaleFactor * (1.0f - selectionRect.pivot.y) + 16);
							this.completedTutorialActions++;
						}));
					}
					break;
				case 61: // user clicks on use archer.  This must happen before walking to Trooper tab
					// Like step 21: uses the card, then frames deck card 0 and fades in
					// phantomDeckBorder.
					if (action == TutorialAction.FauxButtonPress) {
						this.mainMenuUI.deckBuilder.spellTabUI.OnUseButtonPress();
						DisableDarkenedFrame();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						StartCoroutine(InvokeInSeconds(this.mainMenuUI.deckBuilder.spellTabUI.selectTweenDuration, () => {
							RectTransform selectionRect = this.mainMenuUI.deckBuilder.spellTabUI.GetDeckCard(0).selection.rectTransform;
							Vector2 selectionScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, selectionRect.position);
							StartCoroutine(SpawnPointerIfNotProgressed(selectionRect, Vector3.up * 0.80f, 0.00f, 62));
							this.phantomDeckBorder.gameObject.SetActive(true);
							this.phantomDeckBorder.alpha = 0.0f;
							this.phantomDeckBorder.DOFade(1.0f, 0.5f).Play();
							EnableDarkenedFrame(selectionScreenPosition.x - selectionRect.rect.width * this.canvas.scaleFactor * selectionRect.pivot.x, selectionScreenPosition.x + selectionRect.rect.width * this.canvas.scaleFactor * (1.0f - selectionRect.pivot.x), selectionScreenPosition.y - selectionRect.rect.height * this.canvas.scaleFactor * selectionRect.pivot.y, selectionScreenPosition.y + selectionRect.rect.height * this.canvas.scaleFactor * (1.0f - selectionRect.pivot.y));
							this.completedTutorialActions++;
						}));
					}
					break;
				case 62: // user must exit deck
					// Places the card in deck slot 0 and fades the border. No new prompt appears
					// until CardSwapped.
					if (action == TutorialAction.FauxButtonPress) {
						this.mainMenuUI.deckBuilder.spellTabUI.GetDeckCard(0).OnCardPress();
						this.phantomDeckBorder.DOFade(0.0f, 0.5f).OnComplete(() => {
							this.phantomDeckBorder.gameObject.SetActive(false);
						}).Play();
						DisableDarkenedFrame();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						this.completedTutorialActions++;
					}
					break;
				case 63: // swap card for barrage
					// Frames page button 2, queues its pointer and saves step 64.
					if (action == TutorialAction.CardSwapped) {
						RectTransform targetRect = this.mainMenuUI.pageButtons[2].selectionHighlight.rectTransform;
						Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
						StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.15f, 0.75f, 64));
						EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y) + 16);
						(new UpdateTutorialWebRequest()).Send(Tutorial.TutorialSecondMetagame, 64);
						this.completedTutorialActions++;
					}
					break;
				case 64: // heading to shop
					// Back to the battle page. After 1.6 s it shows the login UI and advances.
					if (action == TutorialAction.FauxButtonPress || this.initializationTrigger) {
						this.initializationTrigger = false;
						this.mainMenuUI.ScrollToBattlePage();
						DisableDarkenedFrame();
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						// The bounds (-1, 0, -1, 0) stretch the right panel over the whole screen
						// and give the faux button almost no area, so nothing can be pressed until
						// the next frame.
						EnableDarkenedFrame(-1.0f, 0.0f, -1.0f, 0.0f); // temp so screen doesn't flash
						StartCoroutine(InvokeInSeconds(1.60f, () => {
							LoginUI.instance.Show();
							this.completedTutorialActions++;
						}));
					}
					break;
				case 65: // user logs in
					// On login or restart, removes the overlay, labels and frames the battle
					// button container, and points at it at once.
					if (action == TutorialAction.PlayerLogin || this.initializationTrigger) {
						this.initializationTrigger = false;
						DisableDarkenedFrame();
						this.darkenBackground.gameObject.SetActive(false);
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						SetLabel("BattleRealOpponent", new Vector2(0.0f, 150.0f));
						RectTransform targetRect = this.mainMenuUI.battleScreen.battleButtonContainer;
						Vector2 targetScreenPosition = RectTransformUtility.WorldToScreenPoint(this.canvas.worldCamera, targetRect.position);
						StartCoroutine(SpawnPointerIfNotProgressed(targetRect, Vector3.up * 0.5f, 0.00f, 66));
						EnableDarkenedFrame(targetScreenPosition.x - targetRect.rect.width * this.canvas.scaleFactor * targetRect.pivot.x, targetScreenPosition.x + targetRect.rect.width * this.canvas.scaleFactor * (1.0f - targetRect.pivot.x), targetScreenPosition.y - targetRect.rect.height * this.canvas.scaleFactor * targetRect.pivot.y, targetScreenPosition.y + targetRect.rect.height * this.canvas.scaleFactor * (1.0f - targetRect.pivot.y));
						this.completedTutorialActions++;
					}
					break;
				case 66: // user touches final button to start the battle
					// Ends all tutorials. activeTutorial becomes None at once, so later events are
					// dropped. After 0.7 s the blocker goes, 200 is saved as the finishing step,
					// the battle starts and completion with method play is logged.
					if (action == TutorialAction.FauxButtonPress) {
						DisableDarkenedFrame();
						DisableLabel();
						activeTutorial = Tutorial.None;
						SetSkipTutorialActive(false);
						if (this.pointer != null) {
							Destroy(this.pointer.gameObject);
						}
						StartCoroutine(InvokeInSeconds(0.7f, () => {
							this.clickBlock.gameObject.SetActive(false);
							this.completedTutorialActions++;
							(new UpdateTutorialWebRequest()).Send(Tutorial.None, 200); // finish up
							this.mainMenuUI.battleScreen.StartBattle();
								AppsFlyer.trackRichEvent("af_tutorial_completion", new Dictionary<string, string> {{"method", "play" }});
								if (Facebook.Unity.FB.IsInitialized) {
									Dictionary<String,object> data = new Dictionary<String,object>();
									data["fb_content_id"] = "play";
									data["fb_success"] = 1;
									Facebook.Unity.FB.LogAppEvent("fb_mobile_tutorial_completion", parameters: data);
								}
						}));
					}
					break;
			}
		}
		
		/// <summary>
		/// Scaled game time: while Time.timeScale is 0, the callback waits until time resumes.
		/// </summary>
		private IEnumerator InvokeInSeconds(float delay, Action callback) {
			yield return new WaitForSeconds(delay);
			callback();
		}

		/// <summary>
		/// Unscaled time, so it also runs while a step has paused the game.
		/// </summary>
		private IEnumerator InvokeInSecondsRealtime(float delay, Action callback) {
			yield return new WaitForSecondsRealtime(delay);
			callback();
		}
		
		/// <summary>
		/// Waits the scaled delay, then polls the condition every frame and calls back once it
		/// holds. The predicate's argument is always 0, and there is no timeout.
		/// </summary>
		private IEnumerator InvokeInSecondsConditioinal(float delay, Action callback, Predicate<int> condition) {
			yield return new WaitForSeconds(delay);
			while (!condition(0)) {
				yield return null;
			}
			callback();
		}
		
		/// <summary>
		/// Shows the confirmation only when the meta ruleset allows skipping.
		/// </summary>
		public void ShowLeaveConfirmation() {
			if (GameMaster.instance.MetaRuleset.ShowSkipTutorialButton) {
				this.popupDisabler.Show();
			}
		}
		
		public void HideLeaveConfirmation() {
			this.popupDisabler.Hide();
		}
		
		/// <summary>
		/// Hides the popup, then runs ExitTutorial, which does nothing if no tutorial is active.
		/// </summary>
		public void OnLeaveConfirmPress() {
			HideLeaveConfirmation();
			ExitTutorial();
		}

		/// <summary>
		/// True during the scripted part of a tutorial battle. Example: at first-battle step 8,
		/// still waiting for the cast, it returns true; from step 9, free play, it returns false.
		/// The second battle switches at 41 in the same way.
		/// </summary>
		public bool InBattleHandholdingMode() {
			if (activeTutorial == Tutorial.TutorialFirstMatch && this.completedTutorialActions < 9) {
				return true;
			} else if (activeTutorial == Tutorial.TutorialSecondMatch && this.completedTutorialActions < 41) {
				return true;
			}
			return false;
		}
	}
}
