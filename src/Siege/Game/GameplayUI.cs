/*
 * Runs the in-match HUD for one local player: the mana bar, hand cards and unit spawn buttons,
 * spell targeting reticles and the playable-zone overlay, runes, kingdom benefit panels, emotes,
 * timer banners, the opening gate countdown and the end-game panel. InitializeGameUI must run
 * first. It stores the command forwarder, camera and simulation context, subscribes to deck dealer
 * and rune events, and builds the per-player widgets; OnContextRemoved later unsubscribes the deck
 * events and clears the context. Each frame, Update reads mana and tower state from the context
 * and refreshes mana, card affordability, cooldown radials and the playable zone. The
 * CheckGameTime coroutine ticks once per second for the timer text, banners and rune visibility.
 * Player actions go out through the command forwarder (play card, spawn unit, play rune), and the
 * UI reacts when the deck dealer raises its events back.
 */
namespace Dalvodor.Siege.Game
{
	using DG.Tweening;
	using I2.Loc;
	using Dalvodor.Lockstep;
	using Dalvodor.Lockstep.Math;
	using Dalvodor.Siege.SharedDataDefinitions;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;
	
	/// <summary>
	/// Implements IGameUI as a MonoBehaviour. Most serialized fields are scene references. The
	/// private fields carry state between frames, such as the last drawn mana, latched tower flags,
	/// cached readiness flags and the active tweens, which are killed before replacements start.
	/// </summary>
	public class GameplayUI : MonoBehaviour, IGameUI
	{
		public RectTransform mainRect;
		public Image[] filledManaSlots;
		public Image[] manaCrystalFill;
		public GameObject manaFullCrystal;
		public GameObject manaFullBar;
		public RectTransform manaFullShine1;
		public ManaBoostEffect manaBoostSmall;
		public GameObject manaSpeedBoost;

		/// <summary>
		/// Captured in InitializeGameUI before HideManaFull runs, so every ShowManaFull restarts
		/// the looping shine from the same anchored position.
		/// </summary>
		private Vector2 manaFullShineStartPos;
		private Tweener manaFullShine1Tween;
		public CanvasGroup lowManaWarning;
		public CanvasGroup lowManaBorderGroup;
		public RectTransform lowManaBorderRect;
		private Tweener lowManaBorderTween;
		private Tweener lowManaWarningFadeIn;
		private Tweener lowManaWarningFadeOut;
		public TextMeshProUGUI currentManaText;
		
		public RectTransform fullscreenActivationUI;
		public TextMeshProUGUI fullscreenCardActivationText;
		public GameObject fullCardActivateText;
		public Button cardCancelationButton;
		public SpawnUnitButton[] spawnButtons;
		public RectTransform spawnButtonScroll;
		public CardUI[] cardDisplays;
		public PreviewCardUI previewCardUI;
		public GameObject inGameDisabler;
		public TextMeshProUGUI gameTime;
		Tweener unitButtonTween;
		Tweener emoteTween;
		Tweener emoteFadeTween;
		public OpponentCardUI opponentCardPrefab;
		public RectTransform opponentCardContainer;
		public float unitButtonTweenHeight = -100f;
		public float unitButtonTweenHeightDrag = -200f;
		/// <summary>
		/// Used only when lowering for a drag, multiplied by the scroll rect's height. For example,
		/// -0.8 × 150 gives a target anchored Y of -120.
		/// </summary>
		public float unitButtonTweenHeightDragMult = -0.8f;
		public float unitButtonTweenDuration = 0.25f;
		public Ease unitButtonTweenEase;
		public RectTransform manaTotalContainer;
		Tweener manaPopTween;
		/// <summary>
		/// Used as all three components of the punch vector given to DOPunchScale in
		/// StartManaPopTween.
		/// </summary>
		public float manaPopTweenSize = -100f;
		public float manaPopTweenDuration = 0.25f;
		public Ease manaPopTweenEase;
		public ParticleSystem playCardEffectPrefab;
		public Material[] sparkMaterials;
		public string playCardSfx;
		public string stageCardSfx;
		public string unstageCardSfx;
		public string discardCardSfx;
		public string drawCardSfx;
		public string unitSpawnSuccessSfx;
		public string unitSpawnFailedSfx;
		public string incomeSfx;
		public string gatesSfx;
		public Image inputIcon;
		public Sprite keyboardMouseInputSprite;
		public Sprite controllerInputSprite;
		private GameSimulationContext context;
		private ICommandForwarder commandForwarder;
		private Camera gameCamera;
		/// <summary>
		/// Horizontal plane through the origin with an upward normal. Screen rays are cast onto it
		/// to turn clicks and drags into field positions at y = 0.
		/// </summary>
		Plane groundPlane = new Plane(Vector3.up, Vector3.zero);

		/// <summary>
		/// -1 means no card is staged; otherwise it is an index into cardDisplays. DisplayCard sets
		/// it, and playing, cancelling or ending the game resets it to -1.
		/// </summary>
		public int DisplayedCardIndex { get; set; }
		//DEBUG: FPS
		public Text fpsText;
		private float fpsDeltaTime = 0.0f;
		//END DEBUG
		
		public bool DPadVerticlePressed { get; set; }
		public bool DPadRightPressed { get; set; }
		public bool DPadLeftPressed { get; set; }
		
		private bool pauseSpawn { get; set; }
		public bool WaitingForCardToBePlayed { get; set; }
		
		public float buttonPressTimeout = .2f;
		/// <summary>
		/// float.MinValue means no press is in progress. Time.time minus it is an enormous positive
		/// number, so a release without a matching press never passes the timeout check in
		/// OnPlayfieldClickUp.
		/// </summary>
		private float buttonPressStartTime = float.MinValue;
		public int playerId { get; set; }
		
		private CardDragReticle dragReticle { get; set; }

		public GameObject errorPanel;
		public Text errorText;

		public GameObject redSpellWindup;
		public GameObject blueSpellWindup;

		public CardDragReticle redSpellDrag;
		public CardDragReticle blueSpellDrag;

		public GameObject spellWarning;
		public GameObject spellPlayableZone;
		public GameObject playableZoneObject { get; set; }
		public CardPlayableZone playableZone { get; set; }
		public CardPlayableZonePreview playableZonePreviewPrefab;
		public CardPlayableZonePreview playableZonePreview { get; set; }
		public VictoryRewardUI victoryRewardUI { get; set; }
		private bool frontEnemyTowerDown;
		private bool backEnemyTowerDown;

		public Text opponentNameLabel;
		public Text opponentClanLabel;
		public TextMeshProUGUI opponentLevelLabel;
		public Image clanIcon;
		public Image clanBorder;
		public Image clanBackground;

		/// <summary>
		/// Per-crystal cache of the last fill written. InitializeGameUI fills it with -1 so the
		/// first SetManaCrystalFill call for each slot always writes through.
		/// </summary>
		private float[] lastManaCrystalFill;

		public bool playfieldClickDown;
		public bool playfieldClickUp;
		public bool playfieldClick;
		
		public GameplayTimerUI gameplayTimerUI;
		public OpponentSpawnDisplayUI opponentSpawnDisplayUI;
		public KingdomBenefitUI playerKingdomBenefit;
		public KingdomBenefitUI opponentKingdomBenefit;
		public RuneActivationUI playerRune;
		public RuneActivationUI opponentRune;
		public Color defaultTimerColor;

		public Color timeLeftWarningColor;
		public float timeLeftWarningTime = 10f;

		/// <summary>
		/// Length of the kingdom benefit period in seconds, taken from the ruleset's
		/// StartGameEndTime in milliseconds divided by 1000.
		/// </summary>
		private float kingdomBenefitDuration;
		public float kingdomBenefitTimeoutDuration = 10f;
		/// <summary>
		/// Each holds the end display frame from the latest RuneActivated event for that side, and
		/// stays at long.MaxValue until one arrives.
		/// </summary>
		private long lastRuneFramePlayer = long.MaxValue;
		private long lastRuneFrameOpponent = long.MaxValue;
		public float runeBenefitTimeoutDuration = 3f;
		/// <summary>
		/// Latches that make each timeout fade start once. RuneActivated clears the rune latches so
		/// a new activation can fade again.
		/// </summary>
		private bool playingPlayerKBenefitTimeout, playingOpponentKBenefitTimeout;
		private bool playingPlayerRuneTimeout, playingOpponentRuneTimeout;

		public BuildingStateUI buildingStateUI;

		private bool doTimerBlink;
		public EndGameUI endGameUIPrefab;
		private EndGameUI endGameUI;

		public Emote emotePrefab;
		public EmoteButton emoteButtonPrefab;
		public CanvasGroup emoteButtonCanvas;
		public RectTransform emoteButtonGrid;
		public RectTransform enemyEmoteOrigin, selfEmoteOrigin;
		public RectTransform emoteButtonContainer;
		public RectTransform gameplayEmoteContainer, endgameEmoteContainer;
		public Image muteForeground;
		public Image muteCircle;
		public Image muteLine;
		
		private List<EmoteButton> emoteButtons = new List<EmoteButton>();
		public Color muteInactiveColor;
		public Color muteActiveColor;
		
		public float emotePosOffset = 100f;
		public float resetEmotePosInSeconds = 2f;
		private float lastSelfEmoteTime, lastEnemyEmoteTime;
		private int selfEmoteSpawnPosIndex, enemyEmoteSpawnPosIndex;
		/// <summary>
		/// The spawn position indices wrap modulo this count, so they run 0 to 6.
		/// </summary>
		private const int emotePositionCount = 7;
		private RectTransform emoteContainerParent;
		public float emoteContainerParentBaseY;

		private bool endGameSpeedUpBegun;
		public CanvasGroup overtimeBanner;
		public CanvasGroup suddenDeathLabel;
		public CanvasGroup speedUpBanner;
		public CanvasGroup speedUpLabel;
		public TextMeshProUGUI timeRemainingText;
		public RectTransform overtimeLabel;
		public RectTransform timeRemainingLabel;
		public float overtimeTweenDuration = 1f;
		public float popInDuration = 0.3f;
		public float fadeInDelay = 2f;
		public float fadeOutDelay = 4f;
		public Ease overtimeTweenEase = Ease.Linear;

		public GameObject dragCancelFrame;

		public Image castleDamageFrame;
		public float castleDamageTweenDuration = 0.2f;
		public float castleDamageTweenAlpha = 0.5f;
		private Tweener castleDamageTween;
		/// <summary>
		/// At most one pending replay of the castle damage pulse; CastleDamaged sets it when hit
		/// while a pulse is already running.
		/// </summary>
		private bool scheduleTweenRestart;
		
		public Transform cancelDragSprite;
		private Canvas myCanvas;

		public List<Emote> selfActiveEmotes = new List<Emote>();
		public List<Emote> opponentActiveEmotes = new List<Emote>();
		public int maxActiveEmotes = 4;
		
		/// <summary>
		/// Sibling index given to the instantiated end-game panel under mainRect, which fixes its
		/// place in the draw order among mainRect's children.
		/// </summary>
		private const int endGameChildIndex = 2;
		
		public RectTransform loadEmotesButton;
		public float loadEmotesTweenDuration = 0.35f;
		public Ease loadEmotesTweenEase = Ease.Linear;
		/// <summary>
		/// Extra vertical offset added to the lowered position of the load-emotes button in
		/// MoveEmoteContainerToEndgame and TweenLoadEmotesButtonDown.
		/// </summary>
		private float laodEmotesButtonYOffset = 32;
		private Tweener loadEmotesButtonTween;
		
		private bool muteEmotes;
		
		int pRuneId;
		int oRuneId;
		int qty;
		float currentAvgFPS;
		int lastIntFps = -1;

		/// <summary>
		/// Mana readiness that the current drag reticle was built with. ShowDragSpellReticle
		/// rebuilds the reticle only when a fresh check differs from this.
		/// </summary>
		private bool dragVisualizerManaReady;

		/// <summary>
		/// Whole mana available as of the previous UpdateManaUI call. A change triggers the pop
		/// tween, the text update and the full-mana check.
		/// </summary>
		private int lastmana;

		/// <summary>
		/// Whether the staged card was affordable at the last check. UpdateCardManaUI refreshes the
		/// playable zone only when this flips.
		/// </summary>
		private bool displayedCardManaReady;

		#region Gates
		public GameObject gates;
		public RectTransform leftGate, rightGate;
		public Image getReadyGlow;
		public Color getReadyGlowColor;
		public TextMeshProUGUI getReadyText, countDownText;
		public float gateOpenDelay;
		public ParticleSystem[] dustEffects;

		private float gateSequenceDuration;
		#endregion

		/// <summary>
		/// Yields one frame and does nothing else.
		/// </summary>
		public IEnumerator InitializeMenuUI(PlayerModelCoordinator coordinator, Camera cam)
		{
			yield return null;
		}

		/// <summary>
		/// Must run before Update, the coroutines or any input handler does real work, since they
		/// all read context, playerId or commandForwarder. It can run again on the same object: the
		/// end-game panel is rebuilt, emote buttons are reused and flags are reset.
		/// </summary>
		public void InitializeGameUI(ICommandForwarder commandForwarder, Camera cam, GameSimulationContext simContext)
		{
			// The canvas may sit on the parent or the grandparent. It is used later to map screen
			// points into canvas space for the cancel-drag sprite and mana boost effects.
			myCanvas = transform.parent.GetComponent<Canvas>();
			
			if (myCanvas == null)
			{
				myCanvas = transform.parent.parent.GetComponent<Canvas>();
			}
			
			this.commandForwarder = commandForwarder;
			
			// One cached value per crystal image, each set to -1 so that no real fill amount
			// matches it on the first write.
			lastManaCrystalFill = new float[manaCrystalFill.Length];
			for (int i = 0; i < lastManaCrystalFill.Length; i++)
			{
				lastManaCrystalFill[i] = -1;
			}
			
			playingPlayerKBenefitTimeout = false;
			playingOpponentKBenefitTimeout = false;
			playingPlayerRuneTimeout = false;
			playingOpponentRuneTimeout = false;
   			
			gameCamera = cam;
			context = simContext;
			// Everything below addresses the opponent as 1 - playerId, so player 0 pairs with 1
			// and 1 with 0.
			playerId = commandForwarder.commandPlayerId;
			
			DisplayedCardIndex = -1;

			// Replays hide the emote and reaction buttons at the end of this method.
			bool isReplay = GameCoordinator.instance != null && GameCoordinator.instance as ReplayGameCoordinator != null;

			float gameSeconds = (float) context.lockstepSimulation.SimulationFrame / context.lockstepSimulation.SimulationFramesPerSecond;

			//Give TutorialManager a reference to this GameplayUI
			if (TutorialUI.instance != null)
			{
				TutorialUI.instance.RegisterGameplayUI(this, context);
				
			}

			// A tutorial can hold back the hand display; otherwise the cards currently in the hand
			// slots are drawn now.
			if (TutorialUI.instance == null || !TutorialUI.instance.delayCardUI)
			{
				UpdateCardUI();
			}
			
			InitializeSpawnButtons();
			
			lastRuneFramePlayer = long.MaxValue;
			lastRuneFrameOpponent = long.MaxValue;
			
			// Read before HideManaFull so the shine start point is the scene's authored position.
			manaFullShineStartPos = manaFullShine1.anchoredPosition;

			HideManaFull();
			HideLowManaWarning();

			//Create a copy of the end game panel for this player, because once we start rendering two players in the same context of Unity, they will conflict otherwise
			//Also do not ReferenceEquals to null because it can be overridden to destroy in the subscriber and that messes with everything
			if (endGameUI != null)
			{
				Destroy(endGameUI.gameObject);
			}
			
			endGameUI = Instantiate(endGameUIPrefab);
			// Passing false keeps the prefab's local layout values instead of preserving its world
			// position under the new parent.
			endGameUI.transform.SetParent(mainRect, false);
			endGameUI.transform.localScale = Vector3.one;
			endGameUI.transform.SetSiblingIndex(endGameChildIndex);
			
			ResetEndGame();
			
			RefreshInputIcons();

			//Listen for subsequent hand events
			simContext.deckDealer.DeckInitialized += DeckInitialized;
			simContext.deckDealer.CardEnteredHand += CardEnteredHand;
			simContext.deckDealer.CardPlayed += CardPlayed;
			simContext.deckDealer.UnitPlayed += UnitPlayed;

			// Also used later in this method to decide whether a late join skips the benefit
			// panels.
			kingdomBenefitDuration = context.ruleset.MatchRuleset.StartGameEndTime/1000;
			
			// Opponent labels come from profile 1 - playerId. The level shows one higher than the
			// stored Level, so a stored 4 displays as "5".
			opponentNameLabel.text = simContext.playerProfiles[1 - playerId].GetDisplayName();
			opponentClanLabel.text = simContext.playerProfiles[1 - playerId].ClanName;
			opponentLevelLabel.text = (simContext.playerProfiles[1 - playerId].Level+1).ToString();

			// With no clan name the whole clan badge is hidden. Otherwise icon, border and
			// background sprites are looked up by the profile's index values in SpriteManager's
			// arrays.
			if (string.IsNullOrEmpty(simContext.playerProfiles[1 - playerId].ClanName))
			{
				clanBackground.gameObject.SetActive(false);
			} else
			{
				clanIcon.sprite = SpriteManager.instance.clanIcons[simContext.playerProfiles[1 - playerId].ClanIcon];
				clanBorder.sprite = SpriteManager.instance.clanBorders[simContext.playerProfiles[1 - playerId].ClanBorder];
				clanBackground.sprite = SpriteManager.instance.clanBackgrounds[simContext.playerProfiles[1 - playerId].ClanBackground];
				
				clanBackground.gameObject.SetActive(true);
			}

			// Registers this object as the coordinator's game UI before the timer widget is
			// initialized.
			GameCoordinator.instance.gameUI = this;
			gameplayTimerUI.Initialize(context);
			
			// Overtime and speed-up banners start invisible; DoSuddenDeathAnimation and
			// DoSpeedUpAnimation fade them in later.
			overtimeLabel.localScale = Vector3.zero;
			overtimeBanner.alpha = 0;
			suddenDeathLabel.alpha = 0;
			speedUpBanner.alpha = 0;
			speedUpLabel.alpha = 0;
			gameTime.color = defaultTimerColor;
			
			if (TutorialUI.instance != null && TutorialUI.instance.delayTimerUI)
			{
				gameplayTimerUI.gameObject.SetActive(false);
			}
			
			// Rune ids for both sides are cached here; UpdateCooldownRadials skips the rune radial
			// when the player's id is 0.
			pRuneId = context.playerProfiles[playerId].ActiveDeck.RuneId;
			oRuneId = context.playerProfiles[1-playerId].ActiveDeck.RuneId;
			// The rune widget is hidden when its rune is neither playable at this moment nor still
			// running. It is then set up with its rune id when that id is above 0, and reset
			// otherwise.
			if(!RuneAvailable(true) && !RuneActive(true))
			{
				playerRune.DeactivateEffect();
				playerRune.Disable();
				playerRune.gameObject.SetActive(false);
			}
			else
			{
				playerRune.gameObject.SetActive(true);
				playerRune.SetEntranceVisuals();
			}

			if (pRuneId > 0)
			{
				playerRune.Initialize(this, pRuneId, context.ruleset, false, context.playerProfiles[playerId].DisplayLevel(), context.playerProfiles[playerId].ActiveDeck.RuneLevel);
			}
			else
			{
				playerRune.ResetUI();
			}

			// A rune still running at setup gets its effect shown at once, without the entrance
			// animation.
			if (RuneActive(true))
			{
				playerRune.ActivateEffectImmediate();
			}
			else
			{
				playerRune.DeactivateEffect();
			}
			// Same sequence as the player rune, applied to the opponent side with the opponent
			// flag set to true.
			if(!RuneAvailable(false) && !RuneActive(false))
			{
				opponentRune.DeactivateEffect();
				opponentRune.Disable();
				opponentRune.gameObject.SetActive(false);
			}
			else
			{
				opponentRune.gameObject.SetActive(true);
				opponentRune.SetEntranceVisuals();
			}

			if (oRuneId > 0)
			{
				opponentRune.Initialize(this, oRuneId, context.ruleset, true, context.playerProfiles[1 - playerId].DisplayLevel(), context.playerProfiles[1-playerId].ActiveDeck.RuneLevel);

			}
			else
			{
				opponentRune.ResetUI();
			}

			if (RuneActive(false))
			{
				opponentRune.ActivateEffectImmediate();
			}
			else
			{
				opponentRune.DeactivateEffect();
			}

			buildingStateUI.SetCommandForwarder(simContext, commandForwarder);

			frontEnemyTowerDown = false;
			backEnemyTowerDown = false;

			// Emote buttons are created once, one per entry in SpriteManager's current emotes.
			// Every call then rebinds all of them to the current forwarder, context and player.
			if(emoteButtons.Count == 0)
			{
				for (int i = 0; i < SpriteManager.instance.currentEmotes.Count; i++)
				{
					EmoteButton button = Instantiate(emoteButtonPrefab, emoteButtonGrid);
					button.transform.localScale = Vector3.one;
					emoteButtons.Add(button);
				}
			}
			
			for (int i = 0; i < emoteButtons.Count; i++)
			{
				emoteButtons[i].Initialize(i, commandForwarder, context, playerId, this);
			}
			
			emoteButtonGrid.gameObject.SetActive(false);

			// The in-game emote container is shown only when no tutorial is active.
			gameplayEmoteContainer.gameObject.SetActive(TutorialUI.activeTutorial == Tutorial.None);
			
			// The grid's parent is the container that UnstageEmoteUI and LowerEmoteUI tween. It is
			// snapped back to its base Y and the button canvas is made transparent.
			emoteContainerParent = emoteButtonGrid.transform.parent.GetComponent<RectTransform>();
			emoteContainerParent.anchoredPosition = new Vector2(emoteContainerParent.anchoredPosition.x, emoteContainerParentBaseY);
			emoteButtonCanvas.alpha = 0;
			
			// Before the match starts the gates are reset closed for the countdown; joining a
			// running game removes them at once.
			if (!context.gameRunning)
			{
				ResetGameGates();
			}
			else
			{
				EndGameGates();
			}
			
			dragCancelFrame.SetActive(false);
			castleDamageFrame.enabled = false;
			EndDragSpellReticle();
			HideCancelDrag();
			
			context.runeFactory.RuneActivated += RuneActivated;

			// Current simulation time in seconds. For example, frame 1500 at 20 frames per second
			// is 75 s; with a 60 s benefit period, both benefit panels are disabled instead of
			// initialized.
			float currTime = (float) context.lockstepSimulation.SimulationFrame / context.lockstepSimulation.SimulationFramesPerSecond;
			if(currTime > kingdomBenefitDuration) //if this is true, this means we are loading after kingdom benefit time
			{
				if(playerKingdomBenefit.gameObject.activeInHierarchy || opponentKingdomBenefit.gameObject.activeInHierarchy)
				{
					playerKingdomBenefit.Disable(true);
					opponentKingdomBenefit.Disable(true);
				}
			}
			else if (TutorialUI.instance == null || !TutorialUI.instance.delayKingdomBenefitUI)
			{
				InitializeKingdomBenefitUI(playerId, playerKingdomBenefit);
				InitializeKingdomBenefitUI(1 - playerId, opponentKingdomBenefit);
			}
			//Just incase we get stuck in endgame
			if(emoteButtonGrid.transform.parent != gameplayEmoteContainer)
			{
				MoveEmoteContainerToGameplayZone();
			}

			// The load-emotes button returns to Y 0 and muting is cleared, with the mute icon
			// drawn in its inactive colours and grayscale material.
			loadEmotesButton.anchoredPosition = new Vector2(loadEmotesButton.anchoredPosition.x, 0);
			muteEmotes = false;
			muteCircle.color = muteInactiveColor;
			muteForeground.material = SpriteManager.instance.grayscaleMat;
			muteLine.color = muteInactiveColor;
			
			// Runs once per second until the end-game panel becomes active or the context is
			// cleared.
			StartCoroutine(CheckGameTime());

			if (AudioManager.instance != null)
			{
				AudioManager.instance.PlayNewMusic(AudioManager.instance.inGameMusic);
			}

			// Hide emote / reactions buttons during replays
			emoteButtonContainer.gameObject.SetActive(!isReplay);
		}

		/// <summary>
		/// Disables the panel when that player has no kingdom bonus handler or no bonus time left.
		/// Otherwise it passes the kingdom, the display end in seconds cast to int, and whether the
		/// panel belongs to the opponent.
		/// </summary>
		public void InitializeKingdomBenefitUI(int pId, KingdomBenefitUI benefitUI)
		{
			if (context.kingdomBonusFrameHandlers[pId] == null || context.kingdomBonusFrameHandlers[pId].remainingBonusTimeMs <= 0)
			{
				benefitUI.Disable(true);
				return;
			}
			Dalvodor.Siege.SharedDataDefinitions.KingdomId kingdom = (Dalvodor.Siege.SharedDataDefinitions.KingdomId)context.playerProfiles[pId].CurrentKingdom;
			long endDisplayMs = context.ruleset.MatchRuleset.StartGameEndTime/1000;
			benefitUI.Initialize(kingdom, context, (int)endDisplayMs, pId != this.playerId);
		}

		//DEBUGTEMP
		public void ToggleParticles()
		{
			ParticleSystem[] systems = FindObjectsOfType(typeof(ParticleSystem)) as ParticleSystem[];
			foreach (ParticleSystem ps in systems)
			{
				ps.gameObject.SetActive(false);
			}
		}
		//ENDDEBUGTEMP
		
		#region Hand and Deck Management

		private void DeckInitialized()
		{
			InitializeSpawnButtons();
			UpdateCardUI();
			
			//Reset portraits to base positions
			for (int i = 0; i < cardDisplays.Length; i++)
			{
				cardDisplays[i].SetBasePosition();
			}
		}

		/// <summary>
		/// Binds spawn button i to whatever unit the deck dealer holds in slot i for this player,
		/// so the button count comes from the spawnButtons array.
		/// </summary>
		private void InitializeSpawnButtons()
		{
			for (int i = 0; i < spawnButtons.Length; i++)
			{
				int cardId = context.deckDealer.GetUnitInSlot(playerId, i);
				spawnButtons[i].Initialize(cardId, commandForwarder, i, context, this);
			}
		}
		
		/// <summary>
		/// Opponent plays appear as a floating card. The local player's play animates the played
		/// slot and closes the full-screen activation overlay.
		/// </summary>
		public void CardPlayed(int playerIndex, int cardId, int index)
		{
			if (playerIndex != playerId)
			{
				ShowOpponentCardPlayed(cardId);
			}
			else
			{
				SetCardPlaying(index);
				fullscreenActivationUI.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// For the local player this looks up the button by card id and flashes it as a successful
		/// spawn.
		/// </summary>
		public void UnitPlayed(int playerIndex, int cardId, int index)
		{
			if (playerIndex != playerId)
			{
				ShowOpponentUnitPlayed(cardId, index, playerIndex);
			}
			else
			{
				FlashUnitButton(cardId, true);
			}
		}

		/// <summary>
		/// Events for the other player are ignored; the local slot at index reloads with the new
		/// card and its rule.
		/// </summary>
		public void CardEnteredHand(int playerIndex, int cardId, int index)
		{
			if (playerIndex != playerId) { return; }
			
			cardDisplays[index].LoadCardUI(cardId, context.ruleset.GetCardRule((int)cardId), context, playerId);
		}

		/// <summary>
		/// Running mean that restarts every 31st sample. qty counts 1 to 30, then wraps to 1, which
		/// makes the average equal the new sample. For example, with avg 60, new 50 and qty 2, the
		/// result is 60 + (50 - 60) / 2 = 55.
		/// </summary>
		private float UpdateCumulativeMovingAverageFPS(float newFPS)
		{
			this.qty++;
			if (qty > 30)
			{
				qty = 1;
			}
			currentAvgFPS = currentAvgFPS + (newFPS - currentAvgFPS) / qty;
			return currentAvgFPS;
		}


		#endregion
		
		/// <summary>
		/// Ordering matters. FPS is drawn even without a context, nothing else runs until a context
		/// exists, and an error panel or a game that is not yet running stops the frame before any
		/// mana or zone work.
		/// </summary>
		private void Update()
		{
			if (fpsText.gameObject.activeInHierarchy)
			{
				// Exponential smoothing that moves the frame time 10% toward the latest delta each
				// frame; for example, 0.016 and a new 0.020 give 0.0164.
				fpsDeltaTime += (Time.deltaTime - fpsDeltaTime) * 0.1f;
				float fps = (1.0f / fpsDeltaTime);
				int iFps = Mathf.FloorToInt(UpdateCumulativeMovingAverageFPS(fps));
				if (iFps != lastIntFps)
				{
					fpsText.text = string.Format("{0:0.}", iFps);
				}
			}


			// Without a context the in-game layer is hidden; with one it is kept visible.
			// activeSelf is checked first so SetActive is called only on a change.
			if (context == null)
			{
				if (inGameDisabler.activeSelf)
				{
					inGameDisabler.SetActive(false);
				}

				return;
			} else
			{
				if (!inGameDisabler.activeSelf)
				{
					inGameDisabler.SetActive(true);
				}
			}
			
			// The error panel is opened once and this frame skips the rest. On later frames the
			// panel is already active, the condition is false, and updates continue behind it.
			if (context.simulationManager.badStateDetected && !errorPanel.activeSelf)
			{
				errorPanel.SetActive(true);
				errorText.text = context.simulationManager.badStateMessage;
				return;
			}
			
			if (!context.gameRunning)
			{
				return;
			}
			
			UpdateManaUI();
			UpdateCardManaUI();
			UpdateCooldownRadials();

			//Update playblezone based on friendly building destruction
			if (!frontEnemyTowerDown)
			{
				//Blue player is player 0
				if (playerId == 0)
				{
					if (!context.blueForeTowerUnit.Alive)
					{
						frontEnemyTowerDown = true;
					}
				}

				if (playerId == 1)
				{
					//Red player is player 1
					if (!context.redForeTowerUnit.Alive)
					{
						frontEnemyTowerDown = true;
					}
				}
				
				if (frontEnemyTowerDown)
				{
					UpdatePlayableZone();
				}
			}

			if (!backEnemyTowerDown)
			{
				//Blue player is player 0
				if (playerId == 0)
				{
					if (!context.blueBackTowerUnit.Alive)
					{
						backEnemyTowerDown = true;
					}
				}

				if (playerId == 1)
				{
					//Red player is player 1
					if (!context.redBackTowerUnit.Alive)
					{
						backEnemyTowerDown = true;
					}
				}
				
				if (backEnemyTowerDown)
				{
					UpdatePlayableZone();
				}
			}
			
			//Update playable zone based on capture point damage
			if (context.player0CapturePointChanged || context.player1CapturePointChanged || context.PlayZoneChanging(playerId))
			{
				UpdatePlayableZone();
			}
			
			//Update the preview of increasing/decreasing play zones based on capture point increase/decrease
			UpdatePlayableZonePreview();
		}
		
		#region Emotes
		/// <summary>
		/// Reparents the emote origins and buttons into the end-game container while keeping their
		/// world positions. Where missing, it adds a Canvas and a GraphicRaycaster to each, so it
		/// can sort on the Effects_ForeGround layer and still receive clicks as a nested canvas.
		/// </summary>
		public void MoveEmoteContainerToEndgame()
		{
			selfEmoteOrigin.transform.SetParent(endgameEmoteContainer, true);
			emoteButtonContainer.transform.SetParent(endgameEmoteContainer, true);
			
			enemyEmoteOrigin.transform.SetParent(endgameEmoteContainer, true);
			
			
			Canvas selfEmoteCanvas = selfEmoteOrigin.gameObject.GetComponent<Canvas>();
			Canvas enemyEmoteCanvas = enemyEmoteOrigin.gameObject.GetComponent<Canvas>();
			Canvas emoteButtonCanvas = emoteButtonContainer.gameObject.GetComponent<Canvas>();
			GraphicRaycaster selfEmoteGraphRaycaster = selfEmoteOrigin.gameObject.GetComponent<GraphicRaycaster>();
			GraphicRaycaster enemyEmoteGraphRaycaster = enemyEmoteOrigin.gameObject.GetComponent<GraphicRaycaster>();
			GraphicRaycaster emoteButtonGraphRaycaster = emoteButtonContainer.gameObject.GetComponent<GraphicRaycaster>();

			if (selfEmoteCanvas == null)
			{
				selfEmoteCanvas = selfEmoteOrigin.gameObject.AddComponent<Canvas>();
			}
			if (enemyEmoteCanvas == null)
			{
				enemyEmoteCanvas = enemyEmoteOrigin.gameObject.AddComponent<Canvas>();
			}
			if (emoteButtonCanvas == null)
			{
				emoteButtonCanvas = emoteButtonContainer.gameObject.AddComponent<Canvas>();
			}
			if (selfEmoteGraphRaycaster == null)
			{
				selfEmoteGraphRaycaster = selfEmoteOrigin.gameObject.AddComponent<GraphicRaycaster>();
			}
			if (enemyEmoteGraphRaycaster == null)
			{
				enemyEmoteGraphRaycaster = enemyEmoteOrigin.gameObject.AddComponent<GraphicRaycaster>();
			}
			if (emoteButtonGraphRaycaster == null)
			{
				emoteButtonGraphRaycaster = emoteButtonContainer.gameObject.AddComponent<GraphicRaycaster>();
			}

			selfEmoteCanvas.overrideSorting = true;
			selfEmoteCanvas.sortingLayerName = "Effects_ForeGround";
			
			enemyEmoteCanvas.overrideSorting = true;
			enemyEmoteCanvas.sortingLayerName = "Effects_ForeGround";
			
			emoteButtonCanvas.overrideSorting = true; 
			emoteButtonCanvas.sortingLayerName = "Effects_ForeGround";
			
			
			if (loadEmotesButtonTween != null)
			{
				loadEmotesButtonTween.Kill();
			}
			
			if (emoteTween != null)
			{
				emoteTween.Kill();
			}
			
			emoteContainerParent.anchoredPosition = new Vector2(emoteContainerParent.anchoredPosition.x, emoteContainerParentBaseY);
			// Lowered position of the load-emotes button: -baseY - container height + button
			// height + 32. For example, with baseY 40, a 200-high container and a 60-high button,
			// it is -40 - 200 + 60 + 32 = -148.
			loadEmotesButton.anchoredPosition = new Vector2(loadEmotesButton.anchoredPosition.x, -emoteContainerParentBaseY - emoteButtonContainer.sizeDelta.y + loadEmotesButton.sizeDelta.y + laodEmotesButtonYOffset);
		}

		//assumed positions
		public void TweenLoadEmotesButtonDown(Action callback = null)
		{
			if (loadEmotesButtonTween != null)
			{
				loadEmotesButtonTween.Kill();
			}
			loadEmotesButtonTween = loadEmotesButton.DOAnchorPosY(-emoteContainerParentBaseY - emoteButtonContainer.sizeDelta.y + loadEmotesButton.sizeDelta.y + laodEmotesButtonYOffset, loadEmotesTweenDuration / 2.5f).SetEase(loadEmotesTweenEase);
			if (callback != null)
			{
				loadEmotesButtonTween.OnComplete(() =>
				{
					callback();
				});
			}
		}

		/// <summary>
		/// Slides the button back to Y 0 in a fifth of the configured duration, 0.07 s by default,
		/// then runs the optional callback.
		/// </summary>
		public void TweenLoadEmotesButtonUp(Action callback = null)
		{
			if (loadEmotesButtonTween != null)
			{
				loadEmotesButtonTween.Kill();
			}
			loadEmotesButtonTween = loadEmotesButton.DOAnchorPosY(0, loadEmotesTweenDuration / 5f).SetEase(loadEmotesTweenEase);
			if (callback != null)
			{
				loadEmotesButtonTween.OnComplete(() =>
				{
					callback();
				});
			}
		}

		/// <summary>
		/// Reverses MoveEmoteContainerToEndgame. The enemy origin goes under the in-game layer as
		/// its first sibling, so it draws beneath that layer's other children and hides along with
		/// it. Raycasters are destroyed before the canvases they depend on.
		/// </summary>
		public void MoveEmoteContainerToGameplayZone()
		{
			selfEmoteOrigin.transform.SetParent(gameplayEmoteContainer, true);
			emoteButtonContainer.transform.SetParent(gameplayEmoteContainer, true);
			
			enemyEmoteOrigin.transform.SetParent(inGameDisabler.transform, true);
		    enemyEmoteOrigin.transform.SetAsFirstSibling();
		    
		    Canvas selfEmoteCanvas = selfEmoteOrigin.GetComponent<Canvas>();
			Canvas enemyEmoteCanvas = enemyEmoteOrigin.GetComponent<Canvas>();
			Canvas emoteButtonCanvas = emoteButtonContainer.GetComponent<Canvas>();
			GraphicRaycaster selfEmoteGraphRaycaster = selfEmoteOrigin.GetComponent<GraphicRaycaster>();
			GraphicRaycaster enemyEmoteGraphRaycaster = enemyEmoteOrigin.GetComponent<GraphicRaycaster>();
			GraphicRaycaster emoteButtonGraphRaycaster = emoteButtonContainer.GetComponent<GraphicRaycaster>();

			if (selfEmoteGraphRaycaster != null)
			{
				Destroy(selfEmoteGraphRaycaster);
			}
			if (enemyEmoteGraphRaycaster != null)
			{
				Destroy(enemyEmoteGraphRaycaster);
			}
			if (emoteButtonGraphRaycaster != null)
			{
				Destroy(emoteButtonGraphRaycaster);
			}
			
			if (selfEmoteCanvas != null)
			{
				Destroy(selfEmoteCanvas);
			}
			if (enemyEmoteCanvas != null)
			{
				Destroy(enemyEmoteCanvas);
			}
			if (emoteButtonCanvas != null)
			{
				Destroy(emoteButtonCanvas);
			}
			
			// Restores the base layout: container at its base Y, emote buttons transparent and the
			// load button back at Y 0.
			emoteContainerParent.anchoredPosition = new Vector2(emoteContainerParent.anchoredPosition.x, emoteContainerParentBaseY);
			this.emoteButtonCanvas.alpha = 0;
			loadEmotesButton.anchoredPosition = new Vector2(loadEmotesButton.anchoredPosition.x, 0);
		}
		#endregion
		
		#region
		/// <summary>
		/// Available mana is total minus spent. An unaffordable item's radial is 1 - available /
		/// cost; for example, cost 4 with 1.0 available gives 0.75. Spawn buttons and the rune get
		/// 0 once affordable. Hand cards always receive the raw value, which falls to zero or below
		/// when affordable.
		/// </summary>
		public void UpdateCooldownRadials()
		{
			foreach (SpawnUnitButton sb in spawnButtons)
			{
				int cost = context.cardFactory.GetCardManaCost(sb.unitId, playerId);
				if (cost > (context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId)))
				{
					float fillPercentage = 1 - ((context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId)) / cost);
					sb.SetPortraitCooldownRadial(fillPercentage);
				} else
				{
					sb.SetPortraitCooldownRadial(0f);
				}
			}
			
			int cardCounter = 0;
			foreach (CardUI cui in cardDisplays)
			{
				int cardId = context.deckDealer.GetCardInSlot(playerId, cardCounter);
				int cost = context.cardFactory.GetCardManaCost(cardId, playerId);
				float fillPercentage = 1 - ((context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId)) / cost);
				cui.SetPortraitCooldownRadial(fillPercentage);
				cardCounter++;
			}

			// With no rune equipped the method simply returns.
			if(pRuneId!=0)
			{
				int cost = context.ruleset.GetRuneRule(pRuneId).ManaCost;
				if(cost > (context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId)))
				{
					float fillPercentage = 1 - ((context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId)) / cost);
					playerRune.SetPortraitCooldownRadial(fillPercentage);
				}
				else
				{
					playerRune.SetPortraitCooldownRadial(0f);
				}
			}
			else
			{
				return;
			}
		}
		#endregion

		#region End Game and Restart Game
		/// <summary>
		/// Shows the result panel, ends any tutorial and clears the speed-up latch so the next
		/// match can show the speed-up banner again.
		/// </summary>
		public void EndGame(GameSimulationContext gameSimulationContext, bool won, float gameLength, PlayerBattleRewardPayload rewardPayload)
		{
			ShowEndGame(gameSimulationContext, won, gameLength, rewardPayload);

			if (TutorialUI.instance != null)
			{
				TutorialUI.instance.DisableTutorial();
			}
			
			endGameSpeedUpBegun = false;
		}
		
		private void ShowEndGame(GameSimulationContext gameSimulationContext, bool won, float gameLength, PlayerBattleRewardPayload rewardPayload)
		{
			//Reset the castle damage frame
			castleDamageFrame.color *= new Vector4(1, 1, 1, 0);
			
			inGameDisabler.SetActive(false);
			
			DisplayedCardIndex = -1;
			
			AudioManager.instance.PlayVictoryCheer();
			
			// A drawn match is reported as Draw whatever the won flag says; otherwise won picks
			// Win or Lose.
			EndGameUI.WinState winState = EndGameUI.WinState.Draw;
			if (gameSimulationContext.winner != WinningPlayer.Draw)
			{
				winState = won ? EndGameUI.WinState.Win : EndGameUI.WinState.Lose;
			}
			
			gameTime.gameObject.SetActive(true);
			// Whole seconds shown as mm:ss; for example, 185.7 s gives "03:05".
			gameTime.text = string.Format("{0}:{1}",
				((int)gameLength / 60).ToString("00"),
				((int)gameLength % 60).ToString("00"));
			
			endGameUI.gameObject.SetActive(true);

			Debug.Log("**Showing End Game UI: " + Time.time);

			if (playerId == 0)
			{
				endGameUI.Initialize(this, gameSimulationContext, playerId, winState, rewardPayload);
			}
			else
			{
				endGameUI.Initialize(this, gameSimulationContext, playerId, winState, rewardPayload);
			}
		}
		
		public void RestartGameClick()
		{
			ResetEndGame();
		    
			GameCoordinator.instance.LeaveBattle();
		}
		#endregion
		
		#region Playfield Clicking
		/// <summary>
		/// Plays the staged card at the tapped point. optionalPos supplies a screen point from
		/// other input; without it the mouse position is used. Nothing happens without a running
		/// game.
		/// </summary>
		public void PlayfieldClicked(Nullable<Vector2> optionalPos = null)
		{
			if (context == null || !context.gameRunning)
			{
				return;
			}

			// A tap while the emote grid is open first closes it, lifting the unit buttons and
			// unstaging every card, before any card handling.
			if (emoteButtonGrid.gameObject.activeInHierarchy)
			{
				RaiseUnitButtonContainer();
				SetCardUnstaging(-1);
				UnstageEmoteUI();
			}
			
			if (DisplayedCardIndex >= 0)
			{
				// An unaffordable card is not sent. The low-mana warning highlights the card's
				// cost instead.
				if (cardDisplays[DisplayedCardIndex].HaveManaForCard())
				{
					if (playableZoneObject != null)
					{
						playableZoneObject.SetActive(false);
					}
					Vector2 position = optionalPos ?? Input.mousePosition;
					Ray mouseRay = gameCamera.ScreenPointToRay(position);
				
					float rayLength;
					// A ray that misses the ground plane leaves the card staged with no command
					// sent.
					if (groundPlane.Raycast(mouseRay, out rayLength))
					{

						// With a tutorial present, two fixed card ids advance the matching
						// tutorial step when played.
						if (TutorialUI.instance != null && cardDisplays[DisplayedCardIndex].cardId == 82)
						{
							//NOTE: In case tutorial is extended, add singularly targeted spells to this check.
							TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.PlayFirebomb);
						} else if (TutorialUI.instance != null && cardDisplays[DisplayedCardIndex].cardId == 83)
						{
							//NOTE: In case tutorial is extended, add AoE targeted spells to this check
							TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMatch, TutorialUI.TutorialAction.PlayArtilleryBarrage);
						}
					
						// The click is converted to fixed point and clamped by the card factory to
						// this card's playable bounds. The command uses the clamped point, while
						// the warning below is placed at the raw hit point.
						Vector2Fixed drop = mouseRay.GetPoint(rayLength).ToVector2Fixed();
						drop = context.cardFactory.RestrictCardToPlayableBounds(cardDisplays[DisplayedCardIndex].cardId, playerId, drop);
						
						if (cardDisplays[DisplayedCardIndex].CardPlayableZoneRestricted())
						{
							//Show warning if dropped in a restricted area
							Vector3 warnPosition = mouseRay.GetPoint(rayLength) + (Vector3.up*.5f);

							bool showWarning = false;
							bool hideArrows = false;

							bool extendedPlayZone = context.cardFactory.CardUsesExtendedPlayZone(cardDisplays[DisplayedCardIndex].cardId, playerId);

							// Field Y values are divided by 1000 to get world z. For example, a
							// maximum of 20000 gives z 20, so player 0 is warned past z 20. Player
							// 1 is warned below its own limit because its side is mirrored.
							if (playerId == 0 && warnPosition.z > context.GetFieldSpawnMaxY(0, extendedPlayZone) / 1000f)
							{
								showWarning = true;
							}
							
							if (playerId == 1 && warnPosition.z < context.GetFieldSpawnMaxY(1, extendedPlayZone) / 1000f)
							{
								showWarning = true;
							}

							// The checks run in order and later ones override. Capture-point cards
							// warn, without arrows, when no owned point is within range 1000.
							// Farthest-capture-point cards never warn here. Bunker cards warn,
							// without arrows, only when out of bunker range.
							if (cardDisplays[DisplayedCardIndex].CardRestrictedToCapturePoints() && 
							    !context.IsCapturePointInRange(playerId, drop, 1000))
							{
								showWarning = true;
								hideArrows = true;
							}

							if (cardDisplays[DisplayedCardIndex].CardRestrictedToFarthestCapturePoint())
							{
								showWarning = false;
							}

							if (cardDisplays[DisplayedCardIndex].CardRestrictedToBunkers())
							{
								if (!context.IsBunkerInRange(playerId, drop, 1000))
								{
									showWarning = true;
									hideArrows = true;
								}
								else
								{
									showWarning = false;
								}
							}

							if (showWarning)
							{
								//Get target radius
								float radius = 2f;
								CardRule rule = context.ruleset.GetCardRule(cardDisplays[DisplayedCardIndex].cardId);
								if (rule.Stats.ContainsKey("spellRadius"))
								{
									for (int i = 0; i < context.playerProfiles[playerId].ActiveDeck.SpellCards.Length; i++)
									{
										if (context.playerProfiles[playerId].ActiveDeck.SpellCards[i].CardId == cardDisplays[DisplayedCardIndex].cardId)
										{
											radius = (float) rule.Stats["spellRadius"][context.playerProfiles[playerId].ActiveDeck.SpellCards[i].Level]/1000;
										}
									}
								}

								GameObject warning = (GameObject)Instantiate(spellWarning, warnPosition, Quaternion.identity);

								if (hideArrows)
								{
									warning.GetComponent<CardDragWarning>().HideArrows();
								}
								else
								{
									//Aim warning at drop point
									if (Vector3.Distance(warnPosition, drop.ToVector3()) > 0.1f)
									{
										Vector3 point = drop.ToVector3();
										point.y = warning.transform.position.y;
										warning.transform.LookAt(point);
									}
								}
								
								warning.transform.localScale = Vector3.one * radius;
								// The warning removes itself after one second.
								Destroy(warning, 1f);
							}

							// The play command is sent even when a warning shows; the simulation
							// receives the clamped position.
							commandForwarder.PlayerActionPlayCard(DisplayedCardIndex, drop);
							
							// The card id is read before DisplayedCardIndex is reset, since the
							// reticle calls below still need it.
							int playedCardId = cardDisplays[DisplayedCardIndex].cardId;
							
							WaitingForCardToBePlayed = false;
							
							// For warned drops and unit-spawning cards, the camera at this
							// player's index chases the drop point and calls ShowSpellReticle when
							// it arrives. Otherwise the reticle appears at once at the click
							// point.
							if (showWarning || cardDisplays[DisplayedCardIndex].CardSpawnsUnit())
							{
								for (int cameraIndex = 0; cameraIndex < SiegeCameraControl.siegeCameras.Length; cameraIndex++)
								{
									if (SiegeCameraControl.siegeCameras[cameraIndex] != null && cameraIndex == playerId)
									{
										SiegeCameraControl.siegeCameras[cameraIndex].SetChaseObjectPosition(drop.ToVector3(), playedCardId,
											context.ruleset.GetCardRule(playedCardId), ShowSpellReticle);
									}
								}
							} else
							{
								ShowSpellReticle(mouseRay.GetPoint(rayLength), playedCardId, context.ruleset.GetCardRule(playedCardId));
							}

							DisplayedCardIndex = -1;
						} else
						{
							// Unrestricted cards take the same path without warnings: send the
							// command, clear the staged index and show the reticle at the click
							// point.
							commandForwarder.PlayerActionPlayCard(DisplayedCardIndex, drop);
							
							int playedCardId = cardDisplays[DisplayedCardIndex].cardId;
							
							WaitingForCardToBePlayed = false;
					
							DisplayedCardIndex = -1;
					
							ShowSpellReticle(mouseRay.GetPoint(rayLength), playedCardId, context.ruleset.GetCardRule(playedCardId));
						}
						
						//Restore the low mana warning
						HideLowManaWarning();
					}
				} else
				{
					ShowLowManaWarning(cardDisplays[DisplayedCardIndex].GetManaCost());
				}
			}
		}
		
		/// <summary>
		/// Short-lived windup marker. The radius comes from spellRadius / 1000, or half of
		/// rectWidth / 1000 (6000 gives 3), or else the card's spell visualizer, the last only when
		/// the context's factory is a SpellVisualizerFactory. It defaults to 2 when none apply.
		/// </summary>
		public void ShowSpellReticle(Vector3 position, int cardId, CardRule rule)
		{
			if (context == null) { return; }
			
			float radius = 2f;
			if (rule.Stats.ContainsKey("spellRadius"))
			{
				for (int i = 0; i < context.playerProfiles[playerId].ActiveDeck.SpellCards.Length; i++)
				{
					if (context.playerProfiles[playerId].ActiveDeck.SpellCards[i].CardId == cardId)
					{
						radius = (float)rule.Stats["spellRadius"][context.playerProfiles[playerId].ActiveDeck.SpellCards[i].Level]/1000;
					}
				}
			} else if (rule.Stats.ContainsKey("rectWidth"))
			{
				for (int i = 0; i < context.playerProfiles[playerId].ActiveDeck.SpellCards.Length; i++)
				{
					if (context.playerProfiles[playerId].ActiveDeck.SpellCards[i].CardId == cardId)
					{
						radius = (float)rule.Stats["rectWidth"][context.playerProfiles[playerId].ActiveDeck.SpellCards[i].Level]/1000;
						radius *= .5f;
					}
				}
			} else
			{
				//For spells that don't have a radius value (such as chain lightning), get their radius here
				//You may not retrieve a target reticle radius value from null Spell Visualizers (such as those inside ReplayGameCoordinator),
				
				SpellVisualizerFactory spellVizFactory = context.spellVisualizerFactory as SpellVisualizerFactory;
				
				if (spellVizFactory != null)
				{
					ISpellVisualizer vis = spellVizFactory.GetSpellVisualizer(cardId);
					radius = vis.GetTargetReticleRadius();
				}
			}
			
			// Team material index 0 selects the red windup prefab; any other value selects blue.
			GameObject reticlePrefab = GameCoordinator.instance.teamMaterialIndex[playerId] == 0 ? redSpellWindup : blueSpellWindup;
			
			GameObject reticle = ((GameObject) Instantiate(reticlePrefab, position + (Vector3.up*.5f), Quaternion.identity));
			reticle.transform.localScale = Vector3.one*radius;
			
			// Player 0's marker is turned 180 degrees about Y so it faces that player's direction.
			if (playerId == 0)
			{
				reticle.transform.Rotate(new Vector3(0, 180, 0));
			}
			
			Destroy(reticle, 1f);
		}

		/// <summary>
		/// Called during a drag. position serves as a screen point for the ground ray; the world
		/// position given to Instantiate is replaced in the same call when the ray hits. Nothing
		/// happens without a staged card.
		/// </summary>
		public void ShowDragSpellReticle(Vector3 position, int cardId, CardRule rule)
		{
			if (context == null || cardDisplays == null || cardDisplays.Length == 0)
			{
				return;
			}
			
			if (DisplayedCardIndex == -1)
			{
				return;
			}
			
			// Compares total mana, without subtracting spent mana, and requires strictly more than
			// the cost; for example, 4.0 mana against cost 4 counts as not ready.
			bool manaReady = context.manaManager.GetPlayerManaFloat(playerId) > context.cardFactory.GetCardManaCost(cardId, playerId);

			// The reticle is rebuilt only when none exists or readiness flipped, which switches
			// between the blue (ready) and red (not ready) prefabs.
			if (dragReticle == null || manaReady != dragVisualizerManaReady)
			{
				dragVisualizerManaReady = manaReady;
				float radius = 2f;
				if (rule.Stats.ContainsKey("spellRadius"))
				{
					for (int i = 0; i < context.playerProfiles[playerId].ActiveDeck.SpellCards.Length; i++)
					{
						if (context.playerProfiles[playerId].ActiveDeck.SpellCards[i].CardId == cardId)
						{
							radius = (float)rule.Stats["spellRadius"][context.playerProfiles[playerId].ActiveDeck.SpellCards[i].Level]/1000;
						}
					}
				} else if (rule.Stats.ContainsKey("rectWidth"))
				{
					for (int i = 0; i < context.playerProfiles[playerId].ActiveDeck.SpellCards.Length; i++)
					{
						if (context.playerProfiles[playerId].ActiveDeck.SpellCards[i].CardId == cardId)
						{
							radius = (float)rule.Stats["rectWidth"][context.playerProfiles[playerId].ActiveDeck.SpellCards[i].Level]/1000;
							radius *= .5f;
						}
					}
				} else
				{
					//For spells that don't have a radius value (such as chain lightning), get their radius here
					//You may not retrieve a target reticle radius value from null Spell Visualizers (such as those inside ReplayGameCoordinator),

					SpellVisualizerFactory spellVizFactory = context.spellVisualizerFactory as SpellVisualizerFactory;

					if (spellVizFactory != null)
					{
						ISpellVisualizer vis = spellVizFactory.GetSpellVisualizer(cardId);
						radius = vis.GetTargetReticleRadius();
					}
				}

				if (dragReticle != null)
				{
					Destroy(dragReticle.gameObject);
				}

				
				// Whole-field cards get no reticle; the playable zone's whole-map overlay is
				// coloured by readiness instead.
				if (!cardDisplays[DisplayedCardIndex].CardZoneIsWholeField())
				{

					CardDragReticle prefab = dragVisualizerManaReady ? blueSpellDrag : redSpellDrag; 
					
					dragReticle = ((CardDragReticle)Instantiate(prefab, position + (Vector3.up * .5f), Quaternion.identity));
					dragReticle.transform.localScale = Vector3.one * radius;

					if (playerId == 0)
					{
						dragReticle.transform.Rotate(new Vector3(0, 180, 0));
					}
					
				} else
				{
					playableZone.TurnOnWholeMap(dragVisualizerManaReady);
					
				}
			}
			
			//Move the reticle under the mouse cursor
			if (dragReticle != null)
			{
				Ray mouseRay = gameCamera.ScreenPointToRay(position);
				float rayLength;
				if (groundPlane.Raycast(mouseRay, out rayLength))
				{
					dragReticle.transform.position = mouseRay.GetPoint(rayLength) + (Vector3.up * .5f);
					UpdateDragReticleWarning();
				}
			}
		}

		/// <summary>
		/// Recomputes the drag warning with the same rules as a drop, plus an arrow toward the
		/// farthest owned capture point. Requires a live dragReticle, which it reads directly.
		/// </summary>
		public void UpdateDragReticleWarning()
		{
			bool showWarning = false;
			bool hideArrows = false;
			
			if (DisplayedCardIndex != -1)
			{
				bool extendedPlayZone = context.cardFactory.CardUsesExtendedPlayZone(cardDisplays[DisplayedCardIndex].cardId, playerId);

				if (playerId == 0)
				{
					if (dragReticle.transform.position.z > context.GetFieldSpawnMaxY(0, extendedPlayZone)/1000f)
					{
						showWarning = true;
					}
				}

				if (playerId == 1)
				{
					if (dragReticle.transform.position.z < context.GetFieldSpawnMaxY(1, extendedPlayZone)/1000f)
					{
						showWarning = true;
					}
				}

				if (cardDisplays[DisplayedCardIndex].CardRestrictedToCapturePoints() && 
				    !context.IsCapturePointInRange(playerId, dragReticle.transform.position.ToVector2Fixed(), 1000))
				{
					showWarning = true;
					hideArrows = true;
				}

				// The arrow is hidden first and shown again only for a farthest-capture-point card
				// outside range.
				dragReticle.arrow.gameObject.SetActive(false);
				if (cardDisplays[DisplayedCardIndex].CardRestrictedToFarthestCapturePoint())
				{
					showWarning = false;

					if (!context.IsFarthestCapturePointInRange(playerId, dragReticle.transform.position.ToVector2Fixed(), 1000))
					{
						Vector3 farthestPointDir = Vector3.zero;
						Unit farthestPoint = context.GetFarthestCapturePoint(playerId);
						if (farthestPoint != null)
						{
							farthestPointDir = farthestPoint.Position.ToVector3();
						} else
						{
							// With no farthest capture point, the arrow aims at the enemy castle:
							// red for player 0, blue for player 1.
							farthestPointDir = playerId == 0 ? context.redCastleUnit.Position.ToVector3() : context.blueCastleUnit.Position.ToVector3();
						}

						farthestPointDir.y = dragReticle.transform.position.y;
						dragReticle.arrow.gameObject.SetActive(true);
						dragReticle.arrow.LookAt(farthestPointDir);
					}
				}

				if (cardDisplays[DisplayedCardIndex].CardRestrictedToBunkers())
				{
					if (!context.IsBunkerInRange(playerId, dragReticle.transform.position.ToVector2Fixed(), 1000))
					{
						showWarning = true;
						hideArrows = true;
					}
					else
					{
						showWarning = false;
					}
				}

				// Cards that are neither zone-restricted nor use the extended zone never show a
				// warning.
				if (!cardDisplays[DisplayedCardIndex].CardPlayableZoneRestricted() && !extendedPlayZone)
				{
					showWarning = false;
				}
			}
			
			// The warning is created once, as a child of the reticle, and hides the main reticle
			// while present.
			if (showWarning && dragReticle.warning == null)
			{
				dragReticle.warning = (GameObject)Instantiate(spellWarning, dragReticle.transform);

				if (hideArrows)
				{
					dragReticle.warning.GetComponent<CardDragWarning>().HideArrows();
				}

				dragReticle.mainReticle.SetActive(false);
			}
			if (!showWarning)
			{
				DestroyDragReticleWarning();
			}
		}
		
		/// <summary>
		/// Removing the warning brings back the main reticle and restarts its particles.
		/// </summary>
		public void DestroyDragReticleWarning()
		{
			if (dragReticle.warning != null)
			{
				Destroy(dragReticle.warning.gameObject);
				dragReticle.warning = null;
				dragReticle.mainReticle.SetActive(true);
				dragReticle.mainReticleParticles.Play();
			}
		}
		
		/// <summary>
		/// Only destroys the object. Unity's overloaded null check then reports the destroyed
		/// reticle as null, which lets ShowDragSpellReticle build a new one.
		/// </summary>
		public void EndDragSpellReticle()
		{
			if (dragReticle != null)
			{
				Destroy(dragReticle.gameObject);
			}
		}

		/// <summary>
		/// Maps the mouse position into the canvas's local space using the canvas camera, then back
		/// to world space, so the sprite sits under the cursor on this canvas.
		/// </summary>
		public void ShowCancelDrag()
		{
			cancelDragSprite.gameObject.SetActive(true);
			
			Vector2 movePos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle (
				myCanvas.transform as RectTransform,
				Input.mousePosition, myCanvas.worldCamera,
				out movePos);
			
			cancelDragSprite.position = myCanvas.transform.TransformPoint (movePos);
		}

		public void HideCancelDrag()
		{
			if (cancelDragSprite.gameObject.activeSelf)
			{
				cancelDragSprite.gameObject.SetActive(false);
			}
		}
		#endregion
		
		#region Button Press Checking
		public void OnPlayfieldClickDown()
		{
			buttonPressStartTime = Time.time;
		}

		/// <summary>
		/// A release counts as a field tap only within buttonPressTimeout seconds of the press (0.2
		/// s by default). The start time is then cleared so a stray release cannot count.
		/// </summary>
		public void OnPlayfieldClickUp()
		{
			if (Time.time - buttonPressStartTime <= buttonPressTimeout)
			{
				PlayfieldClicked();
			}

			buttonPressStartTime = float.MinValue;
		}
		#endregion

		public void ResetEndGame()
		{
			endGameUI.gameObject.SetActive(false);
			errorPanel.SetActive(false);
		}
		
		private void CheatInputProcessor()
		{

		}
		
		/// <summary>
		/// Ignored until a game is running; otherwise it sends a spawn command for that slot.
		/// </summary>
		private void SpawnUnitKey(int slotIndex)
		{
			if (context == null || !context.gameRunning)
			{
				return;
			}
			
			commandForwarder.PlayerActionSpawnUnit(slotIndex);
		}

		#region Card Displaying
		/// <summary>
		/// Stages the card at cardIndex and shows the overlays for its play rules. Capture-point,
		/// farthest-point and bunker highlights use displayedCardManaReady; whole-map colouring
		/// uses dragVisualizerManaReady.
		/// </summary>
		public void DisplayCard(int cardIndex)
		{
			if (context == null || context.cardFactory == null) { return; }
			
			// With more than one controller connected, the alternate activation prompt is shown.
			// Otherwise the standard prompt shows only while a tutorial other than the first match
			// is running.
			if (XboxControllerCount() > 1)
			{
				fullscreenCardActivationText.gameObject.SetActive(false);
				fullCardActivateText.SetActive(true);
			} else
			{
				fullCardActivateText.SetActive(false);

				if (TutorialUI.instance != null && (TutorialUI.activeTutorial != Tutorial.TutorialFirstMatch)) {
					fullscreenCardActivationText.gameObject.SetActive(true);
				} else
				{
					fullscreenCardActivationText.gameObject.SetActive(false);
				}
				
			}
			
			fullscreenActivationUI.gameObject.SetActive(true);
			
			DisplayedCardIndex = cardIndex;
			
			SetCardStaging(cardIndex);

			if(TutorialUI.instance!=null && cardDisplays[cardIndex].cardId==82)
			{
				TutorialUI.instance.TriggerTutorialEvent (Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.StageFireball);

			} else if (TutorialUI.instance!=null && cardDisplays[cardIndex].cardId==83)
			{
				TutorialUI.instance.TriggerTutorialEvent (Tutorial.TutorialSecondMatch, TutorialUI.TutorialAction.StageArtilleryBarrage);
			}
			
			bool extendedPlayZone = context.cardFactory.CardUsesExtendedPlayZone(cardDisplays[DisplayedCardIndex].cardId, playerId);

			// Restricted or extended-zone cards get a zone sized for that card and a highlight
			// chosen by restriction type. Whole-field cards get the unextended zone with the whole
			// map lit.
			if (cardDisplays[DisplayedCardIndex].CardPlayableZoneRestricted() || extendedPlayZone)
			{
				UpdatePlayableZone(true, extendedPlayZone);
				if (playableZoneObject != null)
				{
					playableZoneObject.SetActive(true);
				}
				
				if (cardDisplays[DisplayedCardIndex].CardRestrictedToCapturePoints())
				{
					if (playableZone != null)
						playableZone.HighlightOwnedCapturePoints(playerId, context, displayedCardManaReady);
				} else if (cardDisplays[DisplayedCardIndex].CardRestrictedToFarthestCapturePoint())
				{
					if (playableZone != null)
						playableZone.HighlightFarthestOwnedCapturePoint(playerId, context, displayedCardManaReady);
				}
				else if (cardDisplays[DisplayedCardIndex].CardRestrictedToBunkers())
				{
					if (playableZone != null)
						playableZone.HighlightBunkers(playerId, context, displayedCardManaReady);
				} else
				{
					if (playableZone != null)
						playableZone.TurnOnZoneRestriction();
				}
				
			} else if (cardDisplays[DisplayedCardIndex].CardZoneIsWholeField())
			{
				UpdatePlayableZone(false, false);
				if (playableZoneObject != null)
				{
					playableZoneObject.SetActive(true);
				}
				if (playableZone != null)
				{
					playableZone.TurnOnWholeMap(dragVisualizerManaReady);
				}
			}
		}
		
		/// <summary>
		/// Shows the preview of an upcoming play-zone change for this player. It is created on
		/// first use, hidden at once and turned 180 degrees for player 1, and stays hidden while
		/// the regular zone is visible.
		/// </summary>
		private void UpdatePlayableZonePreview()
		{
			//Prevent a null reference exception when the game is loaded from the replay controller
			if (GameCoordinator.instance as ReplayGameCoordinator != null)
			{
				return;
			}
			
			if (playableZonePreview == null)
			{
				playableZonePreview = (CardPlayableZonePreview)Instantiate(playableZonePreviewPrefab, null, true);
				playableZonePreview.transform.localScale = Vector3.one;
				playableZonePreview.Initialize(context.ruleset.MatchRuleset.PlayZoneChangeDelay);

				if (playerId == 1)
				{
					playableZonePreview.transform.localEulerAngles = new Vector3(0, 180, 0);
				}
				
				playableZonePreview.Hide(true);
			}

			if (playableZoneObject != null && playableZoneObject.activeSelf)
			{
				//Don't show extra zone while the regular playable zone is onscreen
				playableZonePreview.Hide(true);
				return;
			}
			
			if (context.PlayZoneChanging(playerId))
			{
				playableZonePreview.Show(context.PlayZoneIncreasing(playerId), context.PlayZoneDecreasing(playerId));
				playableZonePreview.UpdatePlayableZonePreview(playerId);
			} else if (playableZonePreview.visible)
			{
				playableZonePreview.UpdatePlayableZonePreview(playerId);
				playableZonePreview.Hide(false);
			}
		}

		/// <summary>
		/// Does nothing without a staged card, so the zone tracks tower and capture changes only
		/// while a card is on screen.
		/// </summary>
		private void UpdatePlayableZone()
		{
			if (DisplayedCardIndex >= 0)
			{
				bool extendedPlayZone = context.cardFactory.CardUsesExtendedPlayZone(cardDisplays[DisplayedCardIndex].cardId, playerId);
				UpdatePlayableZone(true, extendedPlayZone);
			}
		}

		/// <summary>
		/// Sizes the zone overlay. Both halves start at 65 and the split sits at the player's spawn
		/// limit. For player 0 with a limit of 10, red is 55 and blue is 75, so the whole map is
		/// 130 long and offset by (55 - 75) / 2 = -10. Player 1 mirrors this with a 180 degree
		/// turn.
		/// </summary>
		public void UpdatePlayableZone(bool showReticle, bool useExtendedPlayZone)
		{
			if (context == null || context.ruleset == null || context.ruleset.MatchRuleset == null) { return; }
			
			Vector3 zCenter = new Vector3(0, .5f, 0);
			Vector3 rotation = Vector3.zero;

			float orangeZ = 65f;
			float blueZ = 65f;

			if (playerId == 0)
			{
				zCenter.z = context.GetFieldSpawnMaxY(0, useExtendedPlayZone) / 1000f;
				
				orangeZ -= zCenter.z;
				blueZ += zCenter.z;

				// Each player clears only its own capture-point flag, so Update stops rebuilding
				// for that change.
				context.player0CapturePointChanged = false;
			}

			if (playerId == 1) 
			{
				zCenter.z = context.GetFieldSpawnMaxY(1, useExtendedPlayZone) / 1000f;
				
				orangeZ += zCenter.z;
				blueZ -= zCenter.z;

				rotation = new Vector3(0, 180, 0);

				context.player1CapturePointChanged = false;
			}

			// The zone object is created on first use, parentless and inactive; callers decide
			// when it shows.
			if (playableZoneObject == null)
			{
				playableZoneObject = (GameObject)Instantiate(spellPlayableZone, null, true);
				playableZoneObject.transform.localScale = Vector3.one;
				playableZone = playableZoneObject.GetComponent<CardPlayableZone>();
				playableZoneObject.SetActive(false);
			}
			
			playableZoneObject.transform.position = zCenter;
			playableZoneObject.transform.eulerAngles = rotation;
			
			playableZone.redSide.sizeDelta = new Vector2(playableZone.redSide.sizeDelta.x, orangeZ);
			playableZone.blueSide.sizeDelta = new Vector2(playableZone.blueSide.sizeDelta.x, blueZ);
			playableZone.wholeMap.sizeDelta = new Vector2(playableZone.blueSide.sizeDelta.x, orangeZ + blueZ);
			playableZone.wholeMap.anchoredPosition3D = new Vector3(playableZone.blueSide.anchoredPosition3D.x, playableZone.blueSide.anchoredPosition3D.y, (orangeZ - blueZ)/2);
			
			// Capture-point and bunker highlights are refreshed so they follow ownership changes
			// while a card is staged.
			if (DisplayedCardIndex >= 0)
			{
				if (cardDisplays[DisplayedCardIndex].CardRestrictedToCapturePoints())
				{
					playableZone.HighlightOwnedCapturePoints(playerId, context, displayedCardManaReady);
				}
				
				if (cardDisplays[DisplayedCardIndex].CardRestrictedToFarthestCapturePoint())
				{
					playableZone.HighlightFarthestOwnedCapturePoint(playerId, context, displayedCardManaReady);
				}

				if (cardDisplays[DisplayedCardIndex].CardRestrictedToBunkers())
				{
					playableZone.HighlightBunkers(playerId, context, displayedCardManaReady);
				}

			}
			
			if (dragReticle != null && showReticle)
			{
				UpdateDragReticleWarning();
			}
		}
		#endregion
		
		/// <summary>
		/// Counts joystick names that contain "XBOX", a case-sensitive match, and skips the empty
		/// names that stand for unused slots.
		/// </summary>
		private int XboxControllerCount()
		{
			string[] joyNames = Input.GetJoystickNames();
			int connectedCount = 0;
			foreach (string joystick in joyNames)
			{
				if (!string.IsNullOrEmpty(joystick) && joystick.Contains("XBOX"))
				{
					connectedCount++;
				}
			}
			
			return connectedCount;
		}
		
		#region Card Playing
		/// <summary>
		/// Skipped while the container is hidden. Each play spawns its own card widget at the
		/// container's origin.
		/// </summary>
		public void ShowOpponentCardPlayed(int cardId)
		{
			if (!opponentCardContainer.gameObject.activeInHierarchy)
			{
				return;
			}
			
			OpponentCardUI ocui = Instantiate(opponentCardPrefab);
			RectTransform ocuirect = ocui.GetComponent<RectTransform>();
			ocuirect.SetParent(opponentCardContainer);
			ocuirect.localScale = Vector3.one;
			ocuirect.anchoredPosition = Vector2.zero;
			ocui.InitializeUI(cardId, 1 - playerId, context, this);
		}

		/// <summary>
		/// The level passes through the boost rules and is displayed one higher, so a boosted level
		/// of 6 shows as "7".
		/// </summary>
		public void ShowOpponentUnitPlayed(int cardId, int index, int playerIndex)
		{
			bool boosted = context.IsCardBoosted(playerIndex, cardId);

			bool boostActive = context.playerProfiles[playerIndex].ActiveDeck.TroopsBoosted;

			int cardLevel = context.GetCardBoostedLevel(playerIndex, cardId,
				context.playerProfiles[playerIndex].ActiveDeck.TroopCards[index].Level);

			opponentSpawnDisplayUI.ShowUnitSpawn((cardLevel + 1).ToString(), cardId, index, boostActive, boosted);
		}

		 /// <summary>
		 /// Closes the overlay even with no staged card. With one, the card in that slot is
		 /// unstaged, the unit buttons and emote UI reset, and the staged index cleared.
		 /// </summary>
		 public void CancelActivationUI()
		{
			DisableActivationUI();
			
			if (DisplayedCardIndex >= 0)
			{
				if (context!= null) 
				{
				CardUI cui = GetCardUIFromCard(context.deckDealer.GetCardInSlot(playerId, DisplayedCardIndex));
				SetCardUnstaging(cui.cardIndex);
				} 

				RaiseUnitButtonContainer();
				
				UnstageEmoteUI();
				
				WaitingForCardToBePlayed = false;
			
				DisplayedCardIndex = -1;
			}
		}

		public void DisableActivationUI()
		{
			fullscreenActivationUI.gameObject.SetActive(false);
			
			//Pause fire so that hold-to-unstage input is never used.
			StartCoroutine(PauseSpawnInput());
		}
		
		/// <summary>
		/// Keeps pauseSpawn true for exactly one frame, then clears it.
		/// </summary>
		private IEnumerator PauseSpawnInput()
		{
			pauseSpawn = true;
			yield return null;
			pauseSpawn = false;
		}
		#endregion
		
		#region UI Updates
		/// <summary>
		/// Reads a fixed three hand slots; a slot value of 0 means empty and leaves that display as
		/// it was.
		/// </summary>
		public void UpdateCardUI()
		{
			if (context == null) { return; }
			
			for (int i = 0; i < 3; i++)
			{
				if (context.deckDealer.GetCardInSlot(playerId, i) != 0)
				{
					int cardId =context.deckDealer.GetCardInSlot(playerId, i);
					cardDisplays[i].LoadCardUI(cardId, context.ruleset.GetCardRule(cardId), context, playerId);
				}
			}
		}
		
		/// <summary>
		/// Available mana splits into a whole part and a fraction. For example, 3.4 gives 3 and
		/// 0.4: crystals 1–3 are full, crystal 4 fills to 0.4 and crystals 5–10 are empty. The text
		/// clamps at 0, and the full-mana effect appears at exactly 10.
		/// </summary>
		public void UpdateManaUI()
		{
			if (context == null)
			{
				return;
			}
			
			int newMana = Mathf.FloorToInt(context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId));
			float newFill = context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId) - newMana;

			if (newMana != lastmana)
			{
				StartManaPopTween();
				UpdateCardManaUI();
				
				var manaText = Mathf.Max(Mathf.FloorToInt(context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId)), 0);
				currentManaText.text = manaText.ToString();
				if (manaText == 10)
				{
					ShowManaFull();
				}
				else
				{
					HideManaFull();
				}
			}

			lastmana = newMana;
			
			for (int i = 0; i < 10; i++)
			{
				if (newMana >= i+1)
				{
					
					SetManaCrystalFill(i+1, 1f);
					filledManaSlots[i].gameObject.SetActive(true);
				} else if (newMana + 1 == i + 1)
				{
					SetManaCrystalFill(i+1, newFill);
				} else
				{
					SetManaCrystalFill(i+1, 0f);
					filledManaSlots[i].gameObject.SetActive(false);
				}
			}
			
			// Pending boosts from the local player fly to the full-mana crystal and the opponent's
			// fly to the opponent level label. Afterwards the manager's pending list is cleared.
			if (context.manaManager.ManaBoostsArePending())
			{
				//Show player's boosts on local UI
				List<Vector2Fixed> pendingBoosts = context.manaManager.GetPendingManaBoosts(playerId);
				foreach (Vector2Fixed pos in pendingBoosts)
				{
					ShowManaBoostEffect(pos.ToVector3(), manaFullCrystal.GetComponent<RectTransform>());
				}
				
				//Show enemy boosts on enemy UI
				int otherPlayerId = playerId == 0 ? 1 : 0;
				List<Vector2Fixed> pendingOpponentBoosts = context.manaManager.GetPendingManaBoosts(otherPlayerId);
				foreach (Vector2Fixed pos in pendingOpponentBoosts)
				{
					ShowManaBoostEffect(pos.ToVector3(), opponentLevelLabel.GetComponent<RectTransform>());
				}
				
				context.manaManager.ClearPendingManaBoosts();
			}
			
			// The speed-boost icon shows while this player has at least one active mana tower.
			if (context.manaManager.GetActiveManaTowerCount(playerId) > 0)
			{
				manaSpeedBoost.SetActive(true);
			} else
			{

				manaSpeedBoost.SetActive(false);
			}
		}

		/// <summary>
		/// Toggles each card's playable look only when affordability changes, and recolours the
		/// whole-map overlay for the staged card. For the staged card it also recomputes readiness
		/// from total mana strictly above cost, refreshing the zone when that flips.
		/// </summary>
		private void UpdateCardManaUI()
		{
			if (context == null) { return; }
			
			for (int i = 0; i < cardDisplays.Length; i++)
			{
				int cardId = context.deckDealer.GetCardInSlot(playerId, i);
				int cardCost = context.cardFactory.GetCardManaCost(cardId, playerId);
				if (cardCost <= (context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId)))
				{
					if (!cardDisplays[i].isPlayable)
					{
						cardDisplays[i].SetIsPlayableVisuals(true);
					}
					
					if (playableZone != null && cardDisplays[i].isStaged)
					{
						playableZone.UpdateWholeMapColor(true);
					}
				} else
				{
					if (cardDisplays[i].isPlayable)
					{
						cardDisplays[i].SetIsPlayableVisuals(false);
					}

					if (playableZone != null && cardDisplays[i].isStaged)
					{
						playableZone.UpdateWholeMapColor(false);
					}
				}

				if (DisplayedCardIndex == i)
				{
					bool tmpManaReady = displayedCardManaReady;
					displayedCardManaReady = context.manaManager.GetPlayerManaFloat(playerId) > context.cardFactory.GetCardManaCost(cardId, playerId);
					if (tmpManaReady != displayedCardManaReady)
					{
						UpdatePlayableZone();
					}
				}
			}

			// With nothing staged, readiness resets so the next staged card starts from false.
			if (DisplayedCardIndex == -1)
			{
				displayedCardManaReady = false;
			}
		}
		
		/// <summary>
		/// manaSlot is 1-based. Below 0.01 the crystal turns grey, above 0.99 white, and between
		/// the two it keeps its previous colour.
		/// </summary>
		public void SetManaCrystalFill(int manaSlot, float fillAmount)
		{
			if (lastManaCrystalFill[manaSlot - 1] != fillAmount)
			{
				lastManaCrystalFill[manaSlot - 1] = fillAmount;
				this.manaCrystalFill[manaSlot-1].fillAmount = fillAmount;

				if (fillAmount < 0.01f)
				{
					manaCrystalFill[manaSlot - 1].color = new Color(0.65f, 0.65f, 0.65f);
				}
				else if (fillAmount > 0.99f)
				{
					manaCrystalFill[manaSlot - 1].color = new Color(1f, 1f, 1f);
				}
			}
		}

		/// <summary>
		/// Returns any earlier pop to its start state before killing it, so repeated pops do not
		/// leave the container scaled off its rest size. The punch uses vibrato 10 and elasticity
		/// 1.
		/// </summary>
		private void StartManaPopTween()
		{
			if (manaPopTween != null)
			{
				//Safe methods of returning a tween to full scale for restarting

				manaPopTween.Goto(0);
				manaPopTween.Kill();
			}
			
			if (manaPopTween != null && manaPopTween.IsPlaying())
			{
				return;
			}

			manaPopTween = manaTotalContainer.DOPunchScale(new Vector3(manaPopTweenSize, manaPopTweenSize, manaPopTweenSize), manaPopTweenDuration, 10, 1f);
			manaPopTween.Play();
		}

		/// <summary>
		/// Returns the last spawn button whose unit matches, or -1 when none does.
		/// </summary>
		public int GetUnitUIIndex(int unitId)
		{
			int index = -1;
			for (int i = 0; i < spawnButtons.Length; i++)
			{
				if (spawnButtons[i].unitId == unitId)
				{
					index = i;
				}
			}

			return index;
		}

		public void FlashUnitButton(int unitId, bool spawnSucceeded)
		{
			int index = GetUnitUIIndex(unitId);

			if (spawnSucceeded)
			{
				spawnButtons[index].SpawnSuccess();
				AudioManager.instance.PlayUISound(unitSpawnSuccessSfx);
			} else
			{
				spawnButtons[index].SpawnFailed();
				AudioManager.instance.PlayUISound(unitSpawnFailedSfx);
			}
		}

		/// <summary>
		/// Clears the id on every display showing that card, not just the first.
		/// </summary>
		public void UnloadCardUI(int card)
		{
			foreach (CardUI cui in cardDisplays)
			{
				if (cui.cardId == card)
				{
					cui.cardId = 0;
				}
			}
		}

		/// <summary>
		/// Returns the last matching display, or null when no display shows that card.
		/// </summary>
		public CardUI GetCardUIFromCard(int card)
		{
			CardUI output = null;
			foreach (CardUI cui in cardDisplays)
			{
				if (cui.cardId == card)
				{
					output = cui;
				}
			}

			return output;
		}
		#endregion
		#region
		/// <summary>
		/// Kills the current tween without completing it. Dragging lowers by a fraction of the
		/// scroll rect's height; otherwise by the fixed height. SetUpdate(true) runs the tween on
		/// unscaled time, unaffected by Time.timeScale.
		/// </summary>
		public void LowerUnitButtonContainer(bool lowerForDragging)
		{
			if (unitButtonTween != null)
			{
				unitButtonTween.Kill(false);
			}

			RectTransform rect = spawnButtonScroll.GetComponent<RectTransform>();
			
			unitButtonTween = rect.DOAnchorPosY(
					lowerForDragging ? unitButtonTweenHeightDragMult * rect.sizeDelta.y : unitButtonTweenHeight,
					unitButtonTweenDuration)
				.SetEase(unitButtonTweenEase)
				.SetUpdate(true);
			
			unitButtonTween.Play();
		}
		
		/// <summary>
		/// Moves back to Y 0 on scaled time, unlike the lowering tween.
		/// </summary>
		public void RaiseUnitButtonContainer()
		{
			if (unitButtonTween != null)
			{
				unitButtonTween.Kill(false);
			}

			RectTransform rect = spawnButtonScroll.GetComponent<RectTransform>();
			
			unitButtonTween = rect.DOAnchorPosY(
					0,
					unitButtonTweenDuration)
				.SetEase(unitButtonTweenEase);
			
			unitButtonTween.Play();
		}

		/// <summary>
		/// Passing -1 hides every card; emote staging does this.
		/// </summary>
		public void SetCardStaging(int cardIndex)
		{
			for (int i = 0; i < cardDisplays.Length; i++)
			{
				if (i == cardIndex)
				{
					cardDisplays[i].StartCardStagingAnimation();
				} else
				{
					cardDisplays[i].StartCardHideAnim();
				}
			}
			
			emoteButtonGrid.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Hides the playable zone and un-hides every card. Only the card at cardIndex plays its
		/// unstaging animation, so -1 skips that step.
		/// </summary>
		public void SetCardUnstaging(int cardIndex)
		{
			if (playableZoneObject != null)
			{
				playableZoneObject.SetActive(false);
			}
			
			for (int i = 0; i < cardDisplays.Length; i++)
			{
				if (i == cardIndex)
				{
					cardDisplays[i].StartCardUnstagingAnimation();
				}

				cardDisplays[i].StartCardUnhideAnim();
			}
			
			emoteButtonGrid.gameObject.SetActive(false);
		}
		
		public void SetCardPlaying(int cardIndex)
		{
			for (int i = 0; i < cardDisplays.Length; i++)
			{
				if (i == cardIndex)
				{
					cardDisplays[i].StartCardPlayingAnimation();
				} else
				{
					cardDisplays[i].StartCardUnhideAnim();
				}
			}
			
			emoteButtonGrid.gameObject.SetActive(false);
			RaiseUnitButtonContainer();
			UnstageEmoteUI();
		}
		#endregion

		/// <summary>
		/// Outside a local coordinator the icon is hidden, though its sprite is still set. Exactly
		/// one controller keeps the keyboard-and-mouse icon; more than one switches to the
		/// controller icon.
		/// </summary>
		public void RefreshInputIcons()
		{
			if (!(GameCoordinator.instance is LocalGameCoordinator))
			{
				inputIcon.gameObject.SetActive(false);
			}
			
			int controllers = XboxControllerCount();
			if (controllers == 1)
			{
				inputIcon.sprite = keyboardMouseInputSprite;
			} else if (controllers > 1)
			{
				inputIcon.sprite = controllerInputSprite;
			} else
			{
				inputIcon.sprite = keyboardMouseInputSprite;
			}
		}
		
		/// <summary>
		/// Ticks once per second until the end-game panel is active or the context is cleared. The
		/// time limit is in seconds and is raised to limit plus overtime once the first limit
		/// passes; for example, 180 + 60 = 240.
		/// </summary>
		private IEnumerator CheckGameTime()
		{
			long timeLimitRemaining = context.ruleset.MatchRuleset.TimeLimit / 1000; //Time limit is in milliseconds!
			gameTime.color = defaultTimerColor;
			
			while (!endGameUI.gameObject.activeInHierarchy)
			{
				float seconds = (float)context.lockstepSimulation.SimulationFrame / context.lockstepSimulation.SimulationFramesPerSecond;
				// The warning colour applies once no more than timeLeftWarningTime seconds remain;
				// second 0 is excluded.
				if (seconds != 0 && (timeLimitRemaining - seconds <= timeLeftWarningTime) && gameTime.color != timeLeftWarningColor)
				{
					gameTime.color = timeLeftWarningColor;
				}

				// The speed-up banner plays once per match after EndGameStartTime, except in the
				// first-match tutorial.
				if (!endGameSpeedUpBegun && seconds > (context.ruleset.MatchRuleset.EndGameStartTime/1000) && TutorialUI.activeTutorial != Tutorial.TutorialFirstMatch)
				{
					DoSpeedUpAnimation();
					endGameSpeedUpBegun = true;
				}
				
				if (seconds > timeLimitRemaining && TutorialUI.activeTutorial !=Tutorial.TutorialFirstMatch)
				{
					timeLimitRemaining = (context.ruleset.MatchRuleset.TimeLimit + context.ruleset.MatchRuleset.OvertimeTimeLimit) / 1000; //Time limit is in milliseconds!
					
					DoSuddenDeathAnimation();
					gameplayTimerUI.DoSuddenDeathAnimation();
				}

				// Remaining time as mm:ss; for example, a 180 s limit at 47.5 s leaves 132.5,
				// shown as "02:12".
				gameTime.text = $"{((int)((timeLimitRemaining - seconds) / 60) % 60).ToString("00")}:{((int)(timeLimitRemaining - seconds) % 60).ToString("00")}";
				
				long endRuneTimeSeconds = context.ruleset.MatchRuleset.EndRunePlayableTime/1000;
				// An activated rune that has stopped running is disabled. While it runs, its
				// timeout fade starts once the remaining activation value drops to
				// runeBenefitTimeoutDuration or below. A visible rune that was never activated
				// fades out starting kingdomBenefitTimeoutDuration seconds before the rune window
				// closes.
				if(playerRune.isActivated)
				{
					if(!RuneActive(true))
					{
						playerRune.SetActivated(false);
						playerRune.Disable();
					}
					else
					{
						if(context.runeFactory.runeActivationMsRemaining[playerId] <= (runeBenefitTimeoutDuration) && !playingPlayerRuneTimeout)
						{
							playerRune.StartTimeoutFade(runeBenefitTimeoutDuration);
							playingPlayerRuneTimeout = true;
						}
					}
					
				}
				else if(playerRune.gameObject.activeInHierarchy && seconds > (endRuneTimeSeconds - kingdomBenefitTimeoutDuration) && !playingPlayerRuneTimeout)
				{
					playerRune.StartTimeoutFade(kingdomBenefitTimeoutDuration, true);
					playingPlayerRuneTimeout = true;
				}

				if(opponentRune.isActivated)
				{
					if(!RuneActive(false))
					{
						opponentRune.SetActivated(false);
						opponentRune.Disable();
					}
					else
					{
						if(context.runeFactory.runeActivationMsRemaining[1-playerId] <= (runeBenefitTimeoutDuration) && !playingOpponentRuneTimeout)
						{
							opponentRune.StartTimeoutFade(runeBenefitTimeoutDuration);
							playingOpponentRuneTimeout = true;
						}
					}
				}
				else if(opponentRune.gameObject.activeInHierarchy && seconds > (endRuneTimeSeconds - kingdomBenefitTimeoutDuration) && !playingOpponentRuneTimeout)
				{
					opponentRune.StartTimeoutFade(kingdomBenefitTimeoutDuration);
					playingOpponentRuneTimeout = true;
				}

				// Outside the rune window, unactivated runes are disabled. Inside it, any rune
				// that is available but hidden is shown with its entrance animation.
				if(seconds < context.ruleset.MatchRuleset.StartRunePlayableTime/1000 || seconds > context.ruleset.MatchRuleset.EndRunePlayableTime/1000)
				{
					if(playerRune.gameObject.activeInHierarchy && !playerRune.isActivated)
					{
						playerRune.Disable();
					}
						
					if(opponentRune.gameObject.activeInHierarchy && !opponentRune.isActivated)
					{
						opponentRune.Disable();
					}
				}
				else
				{
					if(!playerRune.gameObject.activeInHierarchy && RuneAvailable(true))
					{
						playerRune.gameObject.SetActive(true);
						playerRune.ShowRuneEntrance();
					}
					if(!opponentRune.gameObject.activeInHierarchy && RuneAvailable(false))
					{
						opponentRune.gameObject.SetActive(true);
						opponentRune.ShowRuneEntrance();
					}

				}
				
				yield return new WaitForSeconds(1);
				
				if (context == null) { yield break; }
			}
		}
		
		/// <summary>
		/// Every step is inserted at time 0 and spaced by delays. The banner fades in and the label
		/// pops up over popInDuration (0.3 s). At fadeInDelay (2 s) the label snaps to scale 0 and
		/// the sudden-death text fades in over 1 s. At fadeOutDelay (4 s) the banner fades out.
		/// </summary>
		private void DoSuddenDeathAnimation()
		{
			gameTime.color = defaultTimerColor;
			suddenDeathLabel.alpha = 0;
			
			Sequence seq = DOTween.Sequence();
			
			Tweener firstBan = overtimeBanner.DOFade(1, popInDuration).SetEase(overtimeTweenEase);
			Tweener secondBan = suddenDeathLabel.DOFade(1, overtimeTweenDuration).SetEase(overtimeTweenEase).SetDelay(fadeInDelay);
			Tweener firstLabel = overtimeLabel.DOScale(1, popInDuration).SetEase(overtimeTweenEase);
			Tweener secondLabel = overtimeLabel.DOScale(0, 0).SetDelay(fadeInDelay);
			Tweener thirdBan = overtimeBanner.DOFade(0, overtimeTweenDuration).SetEase(overtimeTweenEase).SetDelay(fadeOutDelay);
			seq.Insert(0, firstBan);
			seq.Insert(0, secondBan);
			seq.Insert(0, firstLabel);
			seq.Insert(0, secondLabel);
			seq.Insert(0, thirdBan);
			
			seq.Play();
		}

		/// <summary>
		/// Same timeline as sudden death. The text shows the seconds from speed-up to the time
		/// limit; for example, (180000 - 120000) / 1000 = 60.
		/// </summary>
		private void DoSpeedUpAnimation()
		{
			speedUpLabel.alpha = 0;
			
			timeRemainingText.text = string.Format(ScriptLocalization.Get("SecondsRemaining"), (context.ruleset.MatchRuleset.TimeLimit - context.ruleset.MatchRuleset.EndGameStartTime)/1000);
			
			Sequence seq = DOTween.Sequence();

			Tweener firstBan = speedUpBanner.DOFade(1, popInDuration).SetEase(overtimeTweenEase);
			Tweener secondBan = speedUpLabel.DOFade(1, overtimeTweenDuration).SetEase(overtimeTweenEase).SetDelay(fadeInDelay);
			Tweener firstLabel = timeRemainingLabel.DOScale(1, popInDuration).SetEase(overtimeTweenEase);
			Tweener secondLabel = timeRemainingLabel.DOScale(0, 0).SetDelay(fadeInDelay);
			Tweener thirdBan = speedUpBanner.DOFade(0, overtimeTweenDuration).SetEase(overtimeTweenEase).SetDelay(fadeOutDelay);
			seq.Insert(0, firstBan);
			seq.Insert(0, secondBan);
			seq.Insert(0, firstLabel);
			seq.Insert(0, secondLabel);
			seq.Insert(0, thirdBan);
			
			seq.Play();
		}
		
		/// <summary>
		/// Closes both gate halves at their origins and hides the countdown text, get-ready text
		/// and glow.
		/// </summary>
		private void ResetGameGates()
		{
			gates.SetActive(true);
			getReadyText.text = ScriptLocalization.Get("Get Ready");
			getReadyText.gameObject.SetActive(false);
			countDownText.gameObject.SetActive(false);
			leftGate.anchoredPosition = Vector3.zero;
			rightGate.anchoredPosition = Vector3.zero;
			
			getReadyGlow.gameObject.SetActive(false);
		}

		/// <summary>
		/// Starts the gate sequence and returns gateOpenDelay + 7 seconds (2 gives 9). The
		/// coroutine's own waits add up to gateOpenDelay + 4 seconds.
		/// </summary>
		public float StartGameGates()
		{
			gateSequenceDuration = gateOpenDelay + 7f;

			StartCoroutine(EndGameGatesGo());

			return gateSequenceDuration;
		}

		public void RemoveGameGates()
		{
			gates.SetActive(false);
		}
		
		private void EndGameGates()
		{
			for (int i = 0; i < dustEffects.Length; i++)
			{
				dustEffects[i].Stop();
			}
			
			gates.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			gates.SetActive(false);
		}
		
		/// <summary>
		/// The get-ready text stretches in, and after gateOpenDelay the gates shake and slide apart
		/// by their own widths over 3 s while dust plays. A 3, 2, 1 count follows at one-second
		/// steps, then the GO text with a glow that flattens and fades, and after one more second
		/// the gates are removed.
		/// </summary>
		private IEnumerator EndGameGatesGo()
		{
			RectTransform getReadyRect = getReadyText.GetComponent<RectTransform>();
			RectTransform glowRect = getReadyGlow.GetComponent<RectTransform>();
			RectTransform countDownRect = countDownText.GetComponent<RectTransform>();
			
			getReadyText.gameObject.SetActive(true);
			getReadyRect.localScale = new Vector3(.25f, 1, 1);
			getReadyRect.DOScaleX(1, gateOpenDelay * .5f).SetEase(Ease.OutBack);
			AudioManager.instance.PlayUISound(gatesSfx, 1f);

			yield return new WaitForSeconds(gateOpenDelay);
			
			gates.GetComponent<RectTransform>().DOShakeAnchorPos(.3f, 12, 25, 90f);

			leftGate.DOAnchorPos(new Vector3(-leftGate.rect.width, 0, 0), 3).SetEase(Ease.InQuad);
			rightGate.DOAnchorPos(new Vector3(rightGate.rect.width, 0, 0), 3).SetEase(Ease.InQuad);
			
			//Dust effects
			for (int i = 0; i < dustEffects.Length; i++)
			{
				dustEffects[i].Play();
			}
			
			getReadyText.gameObject.SetActive(false);
			countDownText.gameObject.SetActive(true);
			
			countDownText.text = "3";
			countDownRect.localScale = Vector3.one * .25f;
			countDownRect.DOScale(Vector3.one, .5f).SetEase(Ease.OutCubic);
			yield return new WaitForSeconds(1);
			countDownText.text = "2";
			countDownRect.localScale = Vector3.one * .25f;
			countDownRect.DOScale(Vector3.one, .5f).SetEase(Ease.OutCubic);
			yield return new WaitForSeconds(1);
			countDownText.text = "1";
			countDownRect.localScale = Vector3.one * .25f;
			countDownRect.DOScale(Vector3.one, .5f).SetEase(Ease.OutCubic);

			yield return new WaitForSeconds(1);
			
			getReadyText.gameObject.SetActive(true);
			countDownText.gameObject.SetActive(false);
			
			getReadyText.text = ScriptLocalization.Get("GO");
			getReadyRect.localScale = Vector3.one * .25f;
			getReadyRect.DOScale(Vector3.one * 1.5f, .5f).SetEase(Ease.OutQuart);

			getReadyGlow.gameObject.SetActive(true);
			getReadyGlow.color = getReadyGlowColor;
			getReadyGlow.DOColor(new Color(getReadyGlow.color.r, getReadyGlow.color.g, getReadyGlow.color.b, 0), .5f)
				.SetEase(Ease.OutQuart);
			glowRect.localScale = Vector3.one;
			glowRect.DOScale(new Vector3(2, .01f, 1), .5f).SetEase(Ease.OutQuart);
			
			yield return new WaitForSeconds(1);
			
			EndGameGates();
		}
		
		public void StartTimerBlinking()
		{
			doTimerBlink = true;
			StartCoroutine(DoTimerBlink());
		}
		
		/// <summary>
		/// Each cycle is red for 0.15 s and white for 0.6 s. The flag is checked only at the start
		/// of a cycle, so stopping leaves the timer white.
		/// </summary>
		private IEnumerator DoTimerBlink()
		{
			while (doTimerBlink)
			{
				gameTime.color = Color.red;
				yield return new WaitForSeconds(.15f);
				gameTime.color = Color.white;
				yield return new WaitForSeconds(.6f);
			}
			
			yield return new WaitForSeconds(20f);
		}
		
		public void EndTimerBlinking()
		{
			doTimerBlink = false;
		}

		/// <summary>
		/// The shine moves from its start position to twice the bar's width over 1.5 s and repeats
		/// indefinitely until HideManaFull kills it.
		/// </summary>
		private void ShowManaFull()
		{
			manaFullCrystal.SetActive(true);
			manaFullBar.SetActive(true);

			float xEndPos = manaFullBar.GetComponent<RectTransform>().rect.size.x * 2;

			manaFullShine1.anchoredPosition = manaFullShineStartPos;
			
			manaFullShine1Tween = manaFullShine1.DOAnchorPosX(xEndPos, 1.5f).SetLoops(-1);
			manaFullShine1Tween.Play();
		}

		private void HideManaFull()
		{
			manaFullCrystal.SetActive(false);
			if (manaFullShine1Tween != null)
			{
				manaFullShine1Tween.Kill(false);
				manaFullShine1Tween = null;
			}
			manaFullBar.SetActive(false);
		}

		/// <summary>
		/// The border spans requiredMana tenths of the bar; 7 gives anchorMax 0.7. The text fades
		/// in over 0.25 s and out after 1.25 s. The border fades for six yoyo loops, three blinks,
		/// and then everything is hidden.
		/// </summary>
		public void ShowLowManaWarning(int requiredMana)
		{
			HideLowManaWarning();
			
			lowManaWarningFadeIn = lowManaWarning.DOFade(1, .25f);
			lowManaWarningFadeIn.Play();
			lowManaWarningFadeOut = lowManaWarning.DOFade(0, .25f).SetDelay(1.25f);
			lowManaWarningFadeOut.Play();
			
			lowManaBorderRect.anchorMax = new Vector2(requiredMana * .1f, 1);
			
			lowManaBorderTween = lowManaBorderGroup.DOFade(1, .25f).SetLoops(6, LoopType.Yoyo).OnComplete(() =>
			{
				if (lowManaBorderTween.CompletedLoops() >= 6)
				{
					HideLowManaWarning();
				}
			});
			
			lowManaBorderTween.Play();
		}

		public void HideLowManaWarning()
		{
			if (lowManaWarningFadeIn != null)
			{
				lowManaWarningFadeIn.Kill(false);
				lowManaWarningFadeIn = null;
			}

			if (lowManaWarningFadeOut != null)
			{
				lowManaWarningFadeOut.Kill(false);
				lowManaWarningFadeOut = null;
			}

			lowManaWarning.alpha = 0;

			if (lowManaBorderTween != null)
			{
				lowManaBorderTween.Kill(false);
				lowManaBorderTween = null;
			}

			lowManaBorderGroup.alpha = 0;
		}

		/// <summary>
		/// Unsubscribes the deck dealer events and clears the context, which idles Update and ends
		/// CheckGameTime after its next wait.
		/// </summary>
		public void OnContextRemoved()
		{
			if (context != null)
			{
				context.deckDealer.DeckInitialized -= DeckInitialized;
				context.deckDealer.CardEnteredHand -= CardEnteredHand;
				context.deckDealer.CardPlayed -= CardPlayed;
				context.deckDealer.UnitPlayed -= UnitPlayed;

				context = null;
			}
		}

		/// <summary>
		/// Ignores hits on the other player. The frame fades to castleDamageTweenAlpha and back
		/// over two yoyo loops. Back at alpha 0 it replays if another hit arrived during the pulse;
		/// otherwise it drops the tween and disables the frame.
		/// </summary>
		public void CastleDamaged(int damagedPlayerId)
		{
			if (playerId != damagedPlayerId) { return; }
			
			castleDamageFrame.enabled = true;
			
			if (castleDamageTween == null || !castleDamageTween.IsPlaying())
			{
				castleDamageTween = castleDamageFrame.DOFade(castleDamageTweenAlpha, castleDamageTweenDuration).SetLoops(2, LoopType.Yoyo);
				castleDamageTween.OnStepComplete(() =>
				{
					if (castleDamageFrame.color.a == 0)
					//If a player takes more damage during the first tween loop, schedule tween restart when color pulses back to transparency
					{
						if (scheduleTweenRestart)
						{
							castleDamageTween.Play();
							scheduleTweenRestart = false;
						} else //Otherwise stop the tweening and hide the frame completely
						{
							castleDamageTween = null;
							castleDamageFrame.enabled = false;
						}
					}
				});
			} else //max of 1 scheduled tween restart at a time
			{
				scheduleTweenRestart = true;
			}
		}

		/// <summary>
		/// Resets the hand cards, the scroll position, the gates, the four opponent spawn display
		/// slots and any replay, trainer and connection overlays, then shows the timer again.
		/// </summary>
		public void ResetUI()
		{
			fullscreenActivationUI.gameObject.SetActive(false);

			RectTransform cardScrollRect = spawnButtonScroll.GetComponent<RectTransform>();
			cardScrollRect.anchoredPosition = new Vector2(cardScrollRect.anchoredPosition.x, 0);

			RemoveGameGates();
			
			foreach(CardUI cui in cardDisplays)
			{
				cui.KillAllMotionTweens();//rotation and animation
				cui.OnPlayAnimInterrupt();
				cui.ResetUI();
			}
			
			for (int i = 0; i < 4; i++)
			{
				opponentSpawnDisplayUI.ClearActiveUIs(i);
			}

			if (ReplayControlUI.instance != null)
			{
				ReplayControlUI.instance.expandingMenu.Reset();
			}
			
			if (TrainerControlUI.instance != null)
			{
				TrainerControlUI.instance.exitMenuExpander.Reset();
			}

			var pNotify = PlayerConnectNotificationUI.instance;
			if (null != pNotify)
			{
				pNotify.ClearText();
			}
			gameplayTimerUI.gameObject.SetActive(true);
		}

		/// <summary>
		/// Own emotes always show; enemy emotes show unless muted. At maxActiveEmotes (4 by
		/// default) the oldest gets Remove() before the new one is added. The spawn index returns
		/// to 0 after resetEmotePosInSeconds without emotes, otherwise it advances modulo 7.
		/// </summary>
		public void ShowEmote(bool fromYou, int emoteIndex)
		{
			if (fromYou)
			{
				if (lastSelfEmoteTime + resetEmotePosInSeconds < Time.realtimeSinceStartup)
				{
					selfEmoteSpawnPosIndex = 0;
				}
				Emote emote = Instantiate(emotePrefab, selfEmoteOrigin);

				RectTransform emoteRect = emote.GetComponent<RectTransform>();
				emoteRect.localPosition = Vector3.zero;
				emoteRect.localScale = Vector3.one;
				
				emoteRect.anchoredPosition = new Vector2(0, emoteRect.anchoredPosition.y);

				selfEmoteSpawnPosIndex = (selfEmoteSpawnPosIndex + 1) % emotePositionCount;
				lastSelfEmoteTime = Time.realtimeSinceStartup;
				
				emote.SetupEmote(fromYou, emoteIndex, this);
				
				if (selfActiveEmotes.Count >= maxActiveEmotes)
				{
					selfActiveEmotes[0].Remove();
				}
				
				selfActiveEmotes.Add(emote);
				
			} else if(!muteEmotes)
			{
				if (lastEnemyEmoteTime + resetEmotePosInSeconds < Time.realtimeSinceStartup)
				{
					enemyEmoteSpawnPosIndex = 0;
				}
				Emote emote = Instantiate(emotePrefab, enemyEmoteOrigin);

				RectTransform emoteRect = emote.GetComponent<RectTransform>();
				emoteRect.localPosition = Vector3.zero;
				emoteRect.localScale = Vector3.one;
				
				emoteRect.anchoredPosition = new Vector2(0, emoteRect.anchoredPosition.y);
				
				enemyEmoteSpawnPosIndex = (enemyEmoteSpawnPosIndex + 1) % emotePositionCount;
				lastEnemyEmoteTime = Time.realtimeSinceStartup;
				
				emote.SetupEmote(fromYou, emoteIndex, this);
				
				if (opponentActiveEmotes.Count >= maxActiveEmotes)
				{
					opponentActiveEmotes[0].Remove();
				}
				
				opponentActiveEmotes.Add(emote);
			}
			
			
			HorizontallyAlignEmotes(fromYou);
		}
		
		/// <summary>
		/// Gives each emote on one side its index and that side's count so they spread
		/// horizontally.
		/// </summary>
		public void HorizontallyAlignEmotes(bool fromYou)
		{
			if (fromYou)
			{
				for (int i = 0; i < selfActiveEmotes.Count; i++)
				{
					selfActiveEmotes[i].AlignHorizontally(i, selfActiveEmotes.Count);
				}
			} else
			{
				for (int i = 0; i < opponentActiveEmotes.Count; i++)
				{
					opponentActiveEmotes[i].AlignHorizontally(i, opponentActiveEmotes.Count);
				}
			}
		}
		
		public void TryRemoveEmote(Emote emote, bool fromYou)
		{
			if (fromYou)
			{
				selfActiveEmotes.Remove(emote);
			} else
			{
				opponentActiveEmotes.Remove(emote);
			}
		}

		/// <summary>
		/// Ignored while a card is staged, and otherwise toggles the emote grid. On the end-game
		/// screen the load button slides up first, and staging happens in its completion callback.
		/// </summary>
		public void OnEmoteSelectionPress()
		{
			if (DisplayedCardIndex != -1)
			{
				return;
			}
			
			if (emoteButtonGrid.gameObject.activeInHierarchy)
			{
				RaiseUnitButtonContainer();
				SetCardUnstaging(-1);
				UnstageEmoteUI();
			} else if (endGameUI != null && endGameUI.gameObject.activeInHierarchy) 
			{
				TweenLoadEmotesButtonUp(() =>
				{
					LowerUnitButtonContainer(true);
					SetCardStaging(-1);
					StageEmoteUI();
				});
			}
			else
			{
				LowerUnitButtonContainer(true);
				SetCardStaging(-1);
				StageEmoteUI();
			}
		}

		/// <summary>
		/// Shows the grid and fades its buttons in, killing any running fade first, and dims the
		/// end-game panel when one exists.
		/// </summary>
		public void StageEmoteUI()
		{
			emoteButtonGrid.gameObject.SetActive(true);

			if (emoteFadeTween != null)
			{
				emoteFadeTween.Kill();
			}
			emoteFadeTween = emoteButtonCanvas.DOFade(1, unitButtonTweenDuration).SetEase(unitButtonTweenEase);
			emoteFadeTween.Play();

			if (endGameUI != null)
			{
				endGameUI.emoteDimmer.SetActive(true);
			}
		}
		
		/// <summary>
		/// Hides the grid, slides the container back to its base Y and fades the buttons out. On
		/// the end-game screen it also lowers the load-emotes button again.
		/// </summary>
		public void UnstageEmoteUI()
		{
			emoteButtonGrid.gameObject.SetActive(false);

			if (emoteTween != null)
			{
				emoteTween.Kill();
			}
			emoteTween = emoteContainerParent.DOAnchorPosY(emoteContainerParentBaseY, unitButtonTweenDuration)
				.SetEase(unitButtonTweenEase);
			emoteTween.Play();

			if (emoteFadeTween != null)
			{
				emoteFadeTween.Kill();
			}

			emoteFadeTween = emoteButtonCanvas.DOFade(0, unitButtonTweenDuration).SetEase(unitButtonTweenEase);
			emoteFadeTween.Play();
			
			if (endGameUI != null)
			{
				endGameUI.emoteDimmer.SetActive(false);
			}
			
			if (endGameUI != null && endGameUI.gameObject.activeInHierarchy)
			{
				TweenLoadEmotesButtonDown();
			}
		}
		
		/// <summary>
		/// Uses the same targets as LowerUnitButtonContainer, shifted down by the first card
		/// display's hiding offset, also on unscaled time.
		/// </summary>
		public void LowerEmoteUI(bool lowerForDragging)
		{
			if (emoteTween != null)
			{
				emoteTween.Kill(false);
			}
			
			RectTransform emoteRect = emoteButtonGrid.transform.parent.GetComponent<RectTransform>();
			RectTransform dropRect = spawnButtonScroll.GetComponent<RectTransform>();
			
			emoteTween = emoteRect.DOAnchorPosY(
					lowerForDragging ? unitButtonTweenHeightDragMult * dropRect.sizeDelta.y - cardDisplays[0].GetHidingOffset() : unitButtonTweenHeight - cardDisplays[0].GetHidingOffset(),
					unitButtonTweenDuration)
				.SetEase(unitButtonTweenEase)
				.SetUpdate(true);
			
			emoteTween.Play();
		}

		/// <summary>
		/// While muted, the icon uses the active colour and no material; unmuted, it uses the
		/// grayscale material.
		/// </summary>
		public void OnEmoteMutePress()
		{
			muteEmotes = !muteEmotes;
			
			muteCircle.color = muteEmotes ? muteActiveColor : muteInactiveColor;
			muteForeground.material = muteEmotes ? null : SpriteManager.instance.grayscaleMat;
			muteLine.color = muteEmotes ? muteActiveColor : muteInactiveColor;
		}
		
		/// <summary>
		/// Converts the world position to a screen point, then to mainRect's local space. After a
		/// random delay of 0.2–0.6 s the effect flies to the target in 1 s, trail on during flight,
		/// and is destroyed after the end effect's duration.
		/// </summary>
		public void ShowManaBoostEffect(Vector3 worldPos, RectTransform boostTarget)
		{
			ManaBoostEffect newMana = Instantiate(manaBoostSmall, mainRect);

			newMana.transform.localScale = Vector3.one;

			Vector3 screenPos = gameCamera.WorldToScreenPoint(worldPos);
			Vector2 localPos = Vector3.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(mainRect, screenPos, myCanvas.worldCamera, out localPos);
			newMana.transform.localPosition = localPos;
			
			newMana.primaryStartEffect.Play();
			
			float moveDelay = .2f + UnityEngine.Random.Range(0f, .4f);
			newMana.transform.DOMoveY(boostTarget.position.y, 1f).SetDelay(moveDelay);
			newMana.transform.DOMoveX(boostTarget.position.x, 1f).SetDelay(moveDelay).SetEase(Ease.InOutCubic).OnPlay(() =>
				{
					newMana.trailEffect.Play();
				})
				.OnComplete(() =>
				{
					newMana.trailEffect.Stop();
					newMana.endEffect.Play();
					ParticleSystem.MainModule m = newMana.endEffect.main;
					Destroy(newMana.gameObject, m.duration);
				});
		}

		/// <summary>
		/// Returns -1 before InitializeGameUI has stored a forwarder.
		/// </summary>
		public int AssociatedPlayerId()
		{
			if (commandForwarder == null)
			{
				return -1;
			}
			
			return commandForwarder.commandPlayerId;
		}


		/// <summary>
		/// Any id other than the local player's is treated as the opponent. Activation re-arms that
		/// side's timeout fade.
		/// </summary>
		public void RuneActivated(int id, long endDisplayFrame)
		{
			int otherPlayerId;
			if (playerId == 0) { otherPlayerId = 1; } else { otherPlayerId = 0; }
			
			if (id == playerId)
			{
				playingPlayerRuneTimeout = false;
				playerRune.SetActivated(true);
				//ensure that we play any animations the rune may have based on activation state
				lastRuneFramePlayer = endDisplayFrame;
			}
			else
			{
				playingOpponentRuneTimeout = false;
				opponentRune.SetActivated(true);
				//ensure that we play any animations the rune may have based on activation state
				lastRuneFrameOpponent = endDisplayFrame;
			}
		}
		/// <summary>
		/// Sends the command only when the rune is available and its cost is at most total mana,
		/// without subtracting spent mana. An unaffordable rune shows the low-mana warning; an
		/// affordable but unavailable one does nothing.
		/// </summary>
		public void PlayRune()
		{
			float gameSeconds = (float) context.lockstepSimulation.SimulationFrame / context.lockstepSimulation.SimulationFramesPerSecond;
			
			RuneRule rule = context.ruleset.GetRuneRule(context.playerProfiles[playerId].ActiveDeck.RuneId);
			if(RuneAvailable(true) && rule.ManaCost <= context.manaManager.GetPlayerManaFloat(playerId))
			{
				commandForwarder.PlayerActionPlayRune();
			}
			else if (rule.ManaCost > context.manaManager.GetPlayerManaFloat(playerId))
			{
				ShowLowManaWarning(rule.ManaCost);
			}
		}
		/// <summary>
		/// True when that side's rune rule exists, the time lies within the playable window with
		/// both ends included, and that side has not played its rune yet.
		/// </summary>
		public bool RuneAvailable(bool isPlayerRune)
		{
			int pId = isPlayerRune ? playerId : 1 - playerId;
			float gameSeconds = (float) context.lockstepSimulation.SimulationFrame / context.lockstepSimulation.SimulationFramesPerSecond;
			RuneRule rule = context.ruleset.GetRuneRule(context.playerProfiles[pId].ActiveDeck.RuneId);
			return (rule!=null && gameSeconds >= context.ruleset.MatchRuleset.StartRunePlayableTime/1000 && gameSeconds <= context.ruleset.MatchRuleset.EndRunePlayableTime/1000 && !context.runeFactory.runePlayed[pId]);
		}

		/// <summary>
		/// True while the rune factory reports activation time remaining for that side.
		/// </summary>
		public bool RuneActive(bool isPlayerRune)
		{
			int pId = isPlayerRune ? playerId : 1 - playerId;
			return (context.runeFactory.runeActivationMsRemaining[pId]>0);
		}
	}
}
