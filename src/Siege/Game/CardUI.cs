/*
 * Drives one card in a player's hand. It fills the card's art, cost, level and title from the
 * simulation context, moves the card between its resting, staged, hidden, drawing and playing
 * heights with DOTween, and turns presses and drags into calls on GameplayUI. LoadCardUI must run
 * before the mana and rule queries, because they read the context and rule that it stores. Each
 * motion animation kills the running motion tweens before it starts its own. A play animation that
 * is interrupted snaps the card back to its resting state. The static currentDragObject is shared
 * by every card, so only the card that began a drag handles that drag's later events and the
 * per-frame camera scrolling.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using I2.Loc;

using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Implements the EventSystems pointer-up and drag interfaces, so Unity's UI event system sends
    /// clicks, touches and drags on this card to the handlers in the Input and Drag regions.
    /// </summary>
    public class CardUI : MonoBehaviour, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Shared by all CardUI instances: it holds the card being dragged, or null. OnDrag,
        /// OnEndDrag and Update compare it with gameObject, so only the card that began the drag
        /// reacts. OnEnable and the end of a drag set it back to null.
        /// </summary>
        public static GameObject currentDragObject = null;

        public GameplayUI gameUI;

        public Image cardBorder;
        public Image titanBorder;
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI manaCostText;
        public TextMeshProUGUI levelText;
        public Color boostColor;

        public Image cardArt;
        public Image cardEffectIcon;

        public Image dissolveMask;
        public Image dissolveColor;

        public Image manaGlow;

        private int playerId;
        public int cardIndex;
        public int cardId { get; set; }
        public bool isStaged { get; private set; }
        private bool isStaging;
        private bool isUnstaging;
        private bool isDrawing;
        private bool isDiscarding;
        private bool isPlaying;
        public bool isPlayable { get; set; }
        public bool interactable { get; set; }

        /// <summary>
        /// Screen aspect divided by 3. For example, 1920x1080 gives 1.778 / 3, which is about
        /// 0.593.
        /// </summary>
        public float screenAspectRatioFactor { get { return ((float)Screen.width / (float)Screen.height) / 3f; } }

        public Ease stageEase;
        public Ease unstageEase;
        public Ease drawEase;
        public Ease discardEase;
        public Ease playYPosEase;
        public Ease playAlphaEase;
        public Ease hideEase;

        /// <summary>
        /// Handles to running tweens, kept so KillAllMotionTweens and CardAnimInProgress can stop
        /// or query them. Each one is null until its animation first runs.
        /// </summary>
        Tween stageTween, unstageTween, drawTween, discardTween;
        Sequence playTweenSequence;
        Tween playTweenYPos, playTweenAlpha;
        Tween fadeTweenAlpha;
        Tween dissolveTweenAlpha, dissolveTweenColor;
        Sequence darkenTweenSequence;
        Tween hideTweenYPos;
        Tween hideTweenDarkenArt, hideTweenDarkenTitle, hideTweenDarkenCost;

        public float stageunstageAnimDuration = 0.25f;
        public float drawdiscardAnimDuration = 0.25f;
        public float playAnimDuration = 0.25f;
        public float hidingAnimDuration = 0.25f;
        public float hidingDarkenPercent = 0.5f;
        public float manaPopTweenSize = 0.15f;
        public float manaPopTweenDuration = 0.15f;

        /// <summary>
        /// Height multipliers are fractions of the card's own height (sizeDelta.y) and are used as
        /// the anchored Y target. For a 200-unit card, resting is 50, staged is 150 plus
        /// gameUI.unitButtonTweenHeight, a draw starts at -50, and a play rises to 250 plus that
        /// height.
        /// </summary>
        private float stagingHeightMultipler = 0.75f;
        private float playingHeightMultipler = 1.25f;
        private float defaultHeightMutliplier = 0.25f;
        private float startingHeightMultiplier = -0.25f;
        private float hidingHeightMutliplier;
        private bool isHidden;

        /// <summary>
        /// While true, drag begin, drag and end-drag all return at once.
        /// </summary>
        private bool playLock;

        public RectTransform uiTrans;
        public CanvasGroup uiCanvG;
        public CanvasGroup borderCanvasGroup;

        public ParticleSystem playCardEffect;
        public Transform playCardEffectOrigin;
        public Image portraitCooldown;

        private SharedDataDefinitions.CardRule cardRule;
        private GameSimulationContext context;

        public Material grayscaleMaterial;

        public CanvasGroup tutorialHighlight;
        private Tweener highlightPulse;

        /// <summary>
        /// Recomputed on every OnDrag from the pointer's height on screen and read by Update, which
        /// scrolls the cameras or shows the cancel zone.
        /// </summary>
        bool draggingUp, draggingDown, dragCancel;

        Vector2 lastPos;

        bool isBoosted;
        bool isCardOfTheDay;
        bool isCardManaDifferent;
        private SharedDataDefinitions.Rarity cardRarity;

        Color clearWhite = new Color(1f, 1f, 1f, 0f);

        /// <summary>
        /// Used by OnEndDrag to treat a short, small drag as a tap that cancels instead of playing.
        /// </summary>
        float dragStartTime;
        Vector2 dragStartPos;

        bool passedDragThreshold;

        /// <summary>
        /// Starts at -1, which is outside the 0 to 1 fill range, so the first cooldown value in
        /// that range always gets written.
        /// </summary>
        float lastCooldownValue = -1;

        private void Awake()
        {
            interactable = true;
        }

        /// <summary>
        /// Clears the drag flags and the shared drag owner when the card is enabled again. This way
        /// a drag that was cut off by disabling does not leave any card owning the drag. It also
        /// restores the portrait scale that a mana punch can leave mid-tween.
        /// </summary>
        void OnEnable()
        {
            draggingDown = false;
            draggingUp = false;
            dragCancel = false;
            currentDragObject = null;
            portraitCooldown.transform.parent.localScale = Vector3.one;
        }

        public void SetBasePosition()
        {
            // Changes only Y and keeps X, because the hand's horizontal layout sets X.
            uiTrans.anchoredPosition = new Vector2(uiTrans.anchoredPosition.x, uiTrans.sizeDelta.y * defaultHeightMutliplier);
        }

        public void LoadCardUI(int card, SharedDataDefinitions.CardRule rule, GameSimulationContext gameContext, int playerId)
        {
            // context is null only on the first load, so only a card's first load plays the draw
            // animation here. Later loads rely on the discard and play completion callbacks to
            // start the draw.
            if (context == null)
                StartCardDrawingAnimation();

            this.playerId = playerId;

            context = gameContext;
            cardId = card;
            cardRule = rule;
            cardRarity = rule.Rarity;
            // The effective cost from the card factory can differ from the rule's base ManaCost.
            // Any difference turns the cost text to boostColor.
            var cardManaCost = context.cardFactory.GetCardManaCost(card, playerId);

            isCardManaDifferent = cardManaCost != cardRule.ManaCost;


            // While a play animation runs, the art, cost, level and title are left unchanged, so
            // the rising card keeps showing the card being played.
            if (!isPlaying)
            {
                isCardOfTheDay = gameContext.IsCardBoosted(playerId, card);

                SpriteManager.instance.SetCardArt(cardId, cardArt, cardBorder, titanBorder, isCardOfTheDay);

                manaCostText.text = cardManaCost.ToString();

                // Scans the active deck's spell cards for entries with this cardId. If several
                // match, the last one decides the level text. If none match, the level text and
                // cost colour keep their earlier values.
                for (int i = 0; i < gameContext.playerProfiles[playerId].ActiveDeck.SpellCards.Length; i++)
                {
                    int cardID = gameContext.playerProfiles[playerId].ActiveDeck.SpellCards[i].CardId;
                    if (gameContext.playerProfiles[playerId].ActiveDeck.SpellCards[i].CardId == cardId)
                    {
                        int currentLevel = gameContext.GetCardBoostedLevel(playerId, cardID, gameContext.playerProfiles[playerId].ActiveDeck.SpellCards[i].Level);
                        // The level is shown one-based: a boosted level of 2 is formatted into the
                        // localized LevelDisplay string as 3.
                        levelText.text = string.Format(ScriptLocalization.Get("LevelDisplay"), currentLevel + 1);

                        isBoosted = gameContext.playerProfiles[playerId].ActiveDeck.SpellsBoosted;

                        if (isBoosted || isCardOfTheDay)
                            levelText.gameObject.SetActive(true);
                        else
                            levelText.gameObject.SetActive(false);

                        if (isCardManaDifferent)
                        {
                            manaCostText.color = boostColor;
                        }
                        else
                        {
                            manaCostText.color = Color.white;
                        }
                    }
                }

                titleText.text = ScriptLocalization.Get(Names.CardNames[cardId] + "_Name");


                // The title starts fully transparent and is made visible only when the card is
                // staged.
                titleText.color = clearWhite;
            }
            // Shows the effect icon from the count of connected Xbox controllers. Player 0 needs
            // two of them and player 1 needs one, so with a single controller only player 1's
            // cards show the icon.
            if (playerId == 0 && XboxControllerCount() > 1)
                cardEffectIcon.gameObject.SetActive(true);
            else if (playerId == 1 && XboxControllerCount() > 0)
                cardEffectIcon.gameObject.SetActive(true);
            else
                cardEffectIcon.gameObject.SetActive(false);

            // Every load starts as not playable, which darkens the art. A later
            // SetIsPlayableVisuals(true) is needed to light the card up.
            SetIsPlayableVisuals(false);
        }

        /// <summary>
        /// Counts joystick names that contain the upper-case text "XBOX". Null or empty names are
        /// skipped, and the match is case-sensitive.
        /// </summary>
        int XboxControllerCount()
        {
            int count = 0;
            string[] joystickArray = Input.GetJoystickNames();
            foreach (string controller in joystickArray)
            {
                if (!string.IsNullOrEmpty (controller) && controller.Contains ("XBOX"))
                    count++;
            }
            return count;
        }

        public void PlayCard()
        {
            TryPlayCard(false);
        }

        /// <summary>
        /// hotkeyActivated is not read here. The card asks gameUI to display its hand index and
        /// flags that a card is waiting to be played.
        /// </summary>
        public void TryPlayCard(bool hotkeyActivated)
        {
            gameUI.DisplayCard(cardIndex);
            gameUI.WaitingForCardToBePlayed = true;
         }

        public bool HaveManaForCard()
        {
            // Available mana is total minus spent, and an exact match counts as enough. Example:
            // cost 4 with 6.5 total and 2.5 spent gives 4 <= 4, so true.
            return context.cardFactory.GetCardManaCost(cardId, playerId) <= context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId) ; 
        }

        public int GetManaCost()
        {
            return context.cardFactory.GetCardManaCost(cardId, playerId);
        }

        public bool CardSpawnsUnit()
        {
            // Any nonzero SpawnsUnit value counts as spawning a unit.
            return cardRule.SpawnsUnit != 0;
        }

        public bool CardPlayableZoneRestricted()
        {
            // Six bounds values count as zone-restricted. Everywhere and any other value fall
            // through to false.
            switch (cardRule.Bounds)
            {
                case CardBounds.TowerLimited:
                case CardBounds.GroundLimited:
                case CardBounds.AirLimited:
                case CardBounds.CapturePoint:
                case CardBounds.Bunker:
                case CardBounds.FarthestCapturePoint:
                    return true;
            }
            return false;
        }

        public bool CardRestrictedToCapturePoints()
        {
            return cardRule.Bounds == CardBounds.CapturePoint;
        }

        public bool CardRestrictedToFarthestCapturePoint ()
        {
            return cardRule.Bounds == CardBounds.FarthestCapturePoint;
        }

        public bool CardRestrictedToBunkers()
        {
            return cardRule.Bounds == CardBounds.Bunker;
        }

        public bool CardZoneIsWholeField()
        {
            return cardRule.Bounds == CardBounds.Everywhere;
        }

        #region Card Animations

        /// <summary>
        /// Lifts the card to the staged height plus the unit button tween height, lowers the unit
        /// button container, and makes the title opaque. LowerEmoteUI gets true only while some
        /// card is being dragged. If this card has a tutorial pulse, the tutorial's card highlights
        /// are stopped.
        /// </summary>
        public void StartCardStagingAnimation()
        {
            bool _unstage = true;
            KillAllMotionTweens();
            titleText.color = Color.white;
            stageTween = uiTrans.DOAnchorPosY(uiTrans.sizeDelta.y * stagingHeightMultipler + gameUI.unitButtonTweenHeight, stageunstageAnimDuration).SetEase(stageEase);
            stageTween.Play();
            gameUI.LowerUnitButtonContainer(_unstage);
            gameUI.LowerEmoteUI(currentDragObject && _unstage);
            isStaged = true;
            AudioManager.instance.PlayUISound(gameUI.stageCardSfx, 1);
            if (TutorialUI.instance != null && highlightPulse != null)
            {
                TutorialUI.instance.StopCardHighlights();
            }
        }

        /// <summary>
        /// Drops back to the resting height and hides the title again. Unlike staging, it leaves
        /// the unit button container and emote UI alone.
        /// </summary>
        public void StartCardUnstagingAnimation()
        {
            KillAllMotionTweens();
            titleText.color = clearWhite;
            unstageTween = uiTrans.DOAnchorPosY(uiTrans.sizeDelta.y * defaultHeightMutliplier, stageunstageAnimDuration).SetEase(unstageEase);
            unstageTween.Play();

            isStaged = false;
            AudioManager.instance.PlayUISound(gameUI.unstageCardSfx, 1);
        }

        /// <summary>
        /// Snaps the card below its resting height, resets its alpha and dissolve colours, then
        /// slides it up to resting. SetUpdate(true) runs the tween on unscaled time, so it still
        /// plays when Time.timeScale is zero.
        /// </summary>
        public void StartCardDrawingAnimation()
        {
            uiTrans.anchoredPosition = new Vector2(uiTrans.anchoredPosition.x, uiTrans.sizeDelta.y * startingHeightMultiplier);
            uiCanvG.alpha = 1;
            dissolveMask.color = Color.black;
            dissolveColor.color = Color.black;
            KillAllMotionTweens();
            titleText.color = clearWhite;
            borderCanvasGroup.alpha = 1f;
            drawTween = uiTrans.DOAnchorPosY(uiTrans.sizeDelta.y * defaultHeightMutliplier, drawdiscardAnimDuration).SetEase(drawEase).SetUpdate(true);
            drawTween.Play();
            isStaged = false;
            AudioManager.instance.PlayUISound(gameUI.drawCardSfx);
        }

        public void StartCardDiscardingAnimation()
        {
            KillAllMotionTweens();
            // The discard tween goes to the resting height, and its completion starts a draw, so a
            // discard always flows into the next card's draw.
            discardTween = uiTrans.DOAnchorPosY(uiTrans.sizeDelta.y * defaultHeightMutliplier, drawdiscardAnimDuration).SetEase(discardEase).OnComplete(OnDiscardAnimComplete);
            discardTween.Play();
            isStaged = false;
            AudioManager.instance.PlayUISound(gameUI.discardCardSfx);
        }

        public void OnDiscardAnimComplete()
        {
            StartCardDrawingAnimation();
        }

        /// <summary>
        /// The rise and the border fade are joined into one sequence, so they run together over
        /// playAnimDuration. isPlaying stays true until the sequence completes or is interrupted,
        /// and it blocks presses and card reloads in the meantime.
        /// </summary>
        public void StartCardPlayingAnimation()
        {
            isPlaying = true;
            KillAllMotionTweens();
            playTweenSequence = DOTween.Sequence();

            playTweenYPos = uiTrans.DOAnchorPosY(uiTrans.sizeDelta.y * playingHeightMultipler + gameUI.unitButtonTweenHeight, playAnimDuration).SetEase(playYPosEase);
            fadeTweenAlpha = borderCanvasGroup.DOFade(0, playAnimDuration).SetEase(playAlphaEase);
            playTweenSequence.Join(playTweenYPos);
            playTweenSequence.Join(fadeTweenAlpha);
            playTweenSequence.OnComplete(OnPlayAnimComplete);
            playTweenSequence.Play();

            isStaged = false;
            AudioManager.instance.PlayUISound(gameUI.playCardSfx);
        }

        /// <summary>
        /// Puts the card back at resting height, asks gameUI to refresh the hand, then plays the
        /// draw animation. The next card therefore appears to be drawn in the slot that was just
        /// played.
        /// </summary>
        public void OnPlayAnimComplete()
        {
            isPlaying = false;
            uiTrans.anchoredPosition = new Vector2(uiTrans.anchoredPosition.x, uiTrans.sizeDelta.y * defaultHeightMutliplier);
            gameUI.UpdateCardUI();
            StartCardDrawingAnimation();
        }

        /// <summary>
        /// Counts only the motion tweens. Hide, darken, punch and highlight tweens are not checked.
        /// </summary>
        public bool CardAnimInProgress()
        {
            return
                (stageTween != null && stageTween.IsPlaying()) ||
                (unstageTween != null && unstageTween.IsPlaying()) ||
                (drawTween != null && drawTween.IsPlaying()) ||
                (discardTween != null && discardTween.IsPlaying()) ||
                (playTweenSequence != null && playTweenSequence.IsPlaying());
        }

        public void KillAllMotionTweens()
        {
            if (hideTweenYPos != null) hideTweenYPos.Kill();
            if (stageTween != null) stageTween.Kill();
            if (unstageTween != null) unstageTween.Kill();
            if (drawTween != null) drawTween.Kill();
            if (discardTween != null) discardTween.Kill();

            // The play sequence is checked before it is killed, because once killed it no longer
            // reports playing. Interrupting it restores resting height, full alpha and isPlaying,
            // so the card is not left half raised and faded.
            if (playTweenSequence != null && playTweenSequence.IsPlaying())
            {
                OnPlayAnimInterrupt();
            }

            if (playTweenSequence != null) playTweenSequence.Kill();
        }

        /// <summary>
        /// Resets the same state a finished play would, and refreshes the hand through gameUI, but
        /// starts no draw animation.
        /// </summary>
        public void OnPlayAnimInterrupt()
        {
            uiTrans.anchoredPosition = new Vector2(uiTrans.anchoredPosition.x, uiTrans.sizeDelta.y * defaultHeightMutliplier);
            uiCanvG.alpha = 1;
            borderCanvasGroup.alpha = 1;
            dissolveMask.color = Color.black;
            dissolveColor.color = Color.black;
            isPlaying = false;

            gameUI.UpdateCardUI();
        }

        #endregion

        #region Card State Animations

        /// <summary>
        /// Darkens the card and moves it to the hidden height plus the unit button tween height on
        /// unscaled time. A hidden card is never staged.
        /// </summary>
        public void StartCardHideAnim()
        {
            KillAllMotionTweens();
            StartCardDarkenAnim();
            hideTweenYPos = uiTrans.DOAnchorPosY(uiTrans.sizeDelta.y * hidingHeightMutliplier + gameUI.unitButtonTweenHeight, hidingAnimDuration).SetEase(hideEase).SetUpdate(true);
            hideTweenYPos.Play();
            isHidden = true;
            isStaged = false;
            titleText.color = clearWhite;
        }

        /// <summary>
        /// Undarkens only a playable card, so an unplayable card stays grey when it returns to
        /// resting height.
        /// </summary>
        public void StartCardUnhideAnim()
        {
            KillAllMotionTweens();
            if (isPlayable)
                StartCardUndarkenAnim();
            hideTweenYPos = uiTrans.DOAnchorPosY(uiTrans.sizeDelta.y * defaultHeightMutliplier, hidingAnimDuration).SetEase(hideEase);
            hideTweenYPos.Play();
            isHidden = false;
            isStaged = false;
            titleText.color = clearWhite;
        }

        /// <summary>
        /// Kills any running darken or undarken sequence first, so the two never fight over the art
        /// colour. Grayscale art is tinted to hidingDarkenPercent on each channel: for example, 0.5
        /// gives half-brightness grey.
        /// </summary>
        public void StartCardDarkenAnim()
        {
            if (darkenTweenSequence != null) darkenTweenSequence.Kill();
            darkenTweenSequence = DOTween.Sequence();
            cardArt.material = grayscaleMaterial;
            hideTweenDarkenArt = cardArt.DOColor(new Color(hidingDarkenPercent, hidingDarkenPercent, hidingDarkenPercent), hidingAnimDuration);
            darkenTweenSequence.Join(hideTweenDarkenArt);
            darkenTweenSequence.Join(hideTweenDarkenTitle);
            darkenTweenSequence.Play();
        }

        /// <summary>
        /// Removes the grayscale material and tweens the tint back to full white.
        /// </summary>
        public void StartCardUndarkenAnim()
        {
            if (darkenTweenSequence != null) darkenTweenSequence.Kill();
            darkenTweenSequence = DOTween.Sequence();
            cardArt.material = null;
            hideTweenDarkenArt = cardArt.DOColor(new Color(1f, 1f, 1f), hidingAnimDuration);
            darkenTweenSequence.Join(hideTweenDarkenArt);
            darkenTweenSequence.Join(hideTweenDarkenTitle);
            darkenTweenSequence.Join(hideTweenDarkenCost);
            darkenTweenSequence.Play();
        }

        /// <summary>
        /// Playable cards show the mana glow, restore the level and cost styling, undarken unless
        /// hidden (hidden cards stay dark until unhidden), and punch the portrait scale. Unplayable
        /// cards lose the glow and darken.
        /// </summary>
        public void SetIsPlayableVisuals(bool cardIsPlayable)
        {
            isPlayable = cardIsPlayable;
            if (isPlayable)
            {
                manaGlow.gameObject.SetActive (true);
                if (isBoosted || isCardOfTheDay)
                    levelText.gameObject.SetActive(true);
                else
                    levelText.gameObject.SetActive(false);
                if (isCardManaDifferent)
                    manaCostText.color = boostColor;
                else
                    manaCostText.color = Color.white;

                if (!isHidden)
                    StartCardUndarkenAnim();

                // Punch uses vibrato 10 and elasticity 1. The completion callback forces the scale
                // back to one.
                var punch = portraitCooldown.transform.parent.DOPunchScale(new Vector3(manaPopTweenSize, manaPopTweenSize, manaPopTweenSize), manaPopTweenDuration, 10, 1f);
                punch.OnComplete (()=> {
                    portraitCooldown.transform.parent.localScale = Vector3.one;
                });
            }
            else if (!isPlayable)
            {
                manaGlow.gameObject.SetActive (false);
                StartCardDarkenAnim();
            }
        }

        public void SetPortraitCooldownRadial(float percentTimeLeft)
        {
            // Writes the fill only when the value changes, using an exact float comparison, so
            // repeated calls with the same value do nothing.
            if (lastCooldownValue != percentTimeLeft)
            { 
                portraitCooldown.fillAmount = percentTimeLeft;
                lastCooldownValue = percentTimeLeft;
            }
        }

        /// <summary>
        /// Restarts the pulse from alpha 0. It loops forever, fading to 0.5 and back in half-second
        /// legs on unscaled time. StartCardStagingAnimation uses a non-null highlightPulse as its
        /// sign to stop the tutorial highlights.
        /// </summary>
        public void StartTutorialHighlight()
        {
            if (highlightPulse != null)
            {
                highlightPulse.Kill();
                highlightPulse = null;
            }

            tutorialHighlight.alpha = 0f;

            highlightPulse = tutorialHighlight.DOFade (0.5f, 0.5f).SetUpdate (true).SetEase (Ease.InCubic).SetLoops (-1, LoopType.Yoyo);
        }

        public void StopTutorialHighlight ()
        {
            if (highlightPulse != null)
            {
                highlightPulse.Kill();
                highlightPulse = null;
            }

            tutorialHighlight.alpha = 0f;
        }

        #endregion

        #region Input Handing

        /// <summary>
        /// Ignored while the card is not interactable or is playing. A staged card only cancels the
        /// activation UI, and only when no drag is in progress. A hidden card cancels in the same
        /// way and then tries to play. A resting card tries to play.
        /// </summary>
        public void OnCardPressUp (bool hotkeyActivated)
        {
            if (!interactable || isPlaying)
                return;
            else if (isStaged)
            {
                if (currentDragObject == null)
                    gameUI.CancelActivationUI();
            }
            else if (isHidden == true)
            {
                if (currentDragObject == null)
                    gameUI.CancelActivationUI();
                TryPlayCard(hotkeyActivated);
            }
            else TryPlayCard(hotkeyActivated);
        }

        public void OnPointerUp (PointerEventData eventData)
        {
            // During a replay, taps on cards are ignored.
            var replayGameCoordinator = GameCoordinator.instance as ReplayGameCoordinator;
            if (replayGameCoordinator != null)
                return;
            
            OnCardPressUp(false);
        }

        #endregion

        #region Drag Handling

        public void OnBeginDrag(PointerEventData eventData)
        {
            var replayGameCoordinator = GameCoordinator.instance as ReplayGameCoordinator;
            if (replayGameCoordinator != null)
                return;
            
            if (playLock)
                return;

            if (!interactable)
                return;

            // The border fades to 0.2 for the length of the drag. The end of the drag or a loss of
            // focus sets it back to 1.
            borderCanvasGroup.alpha = 0.2f;

            // Set before OnCardPressUp, so pressing a staged card to drag it does not cancel its
            // activation UI.
            currentDragObject = gameObject;

            OnCardPressUp(false);

            dragStartTime = Time.unscaledTime;
            // Offset 60 units up. OnDrag applies the same offset to lastPos, so the threshold
            // distance compares like with like and the reticle point sits 60 units above the
            // pointer.
            dragStartPos = eventData.position + new Vector2(0f, 60f);

            passedDragThreshold = false; 

            // The cancel frame is shown unless the tutorial is in battle handholding mode.
            if (TutorialUI.instance == null || !TutorialUI.instance.InBattleHandholdingMode())
                gameUI.dragCancelFrame.SetActive(true);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (currentDragObject != gameObject)
                return;

            var replayGameCoordinator = GameCoordinator.instance as ReplayGameCoordinator;
            if (replayGameCoordinator != null)
                return;

            if (playLock)
                return;

            // The flags are recomputed from the pointer's height fraction on every event. Above
            // 0.9 scrolls up, below 0.1 scrolls down, and below 0.18 cancels unless the tutorial
            // is handholding. On a 1080-high screen, y = 150 (0.139) only cancels, while y = 80
            // (0.074) both scrolls down and cancels.
            draggingUp = false;
            draggingDown = false;
            dragCancel = false;

            lastPos = eventData.position + new Vector2(0f, 60f);

            // Once the pointer has moved more than 50 units from the start, the drag counts as a
            // real drag for the rest of it.
            if (Vector2.Distance (dragStartPos, lastPos) > (50f))
            {
                passedDragThreshold = true;
            }

            if (eventData.position.y / Screen.height > 0.9f)
            {
                draggingUp = true;
            }

            if (eventData.position.y / Screen.height < 0.1f)
            {
                draggingDown = true;
            }

            if (TutorialUI.instance == null || !TutorialUI.instance.InBattleHandholdingMode())
            {
                if (eventData.position.y / Screen.height < 0.18f)
                {
                    dragCancel = true;
                }
            }
                
            gameUI.ShowDragSpellReticle(lastPos, cardId, cardRule);
        }

        /// <summary>
        /// If the app loses focus while any card is being dragged, the drag is dropped without
        /// playing. The shared drag owner is cleared, and the reticle, activation UI and cancel
        /// zone are hidden.
        /// </summary>
        private void OnApplicationFocus(bool focused)
        {
            if (!focused && currentDragObject != null) {
                borderCanvasGroup.alpha = 1f;
                currentDragObject = null;
                gameUI.EndDragSpellReticle ();
                gameUI.CancelActivationUI ();
                gameUI.HideCancelDrag ();
                dragCancel = false;
                draggingUp = false;
                draggingDown = false;
            }
        }

        /// <summary>
        /// Runs only on the dragging card and does nothing during tutorial handholding. While the
        /// pointer rests in an edge band, both cameras scroll every frame even without pointer
        /// motion. The reticle is redrawn at the same screen point because the view under it moved.
        /// </summary>
        void Update ()
        {
            if (currentDragObject == gameObject)
            {
                if (TutorialUI.instance != null && TutorialUI.instance.InBattleHandholdingMode())
                    return;

                if (draggingUp)
                {
                    // Each of the two camera slots is checked for null separately, so one missing
                    // camera does not stop the other from scrolling.
                    if(SiegeCameraControl.siegeCameras[0] != null)
                        SiegeCameraControl.siegeCameras[0].ScrollUp();
                    if (SiegeCameraControl.siegeCameras[1] != null)
                        SiegeCameraControl.siegeCameras[1].ScrollUp();
                    gameUI.ShowDragSpellReticle(lastPos, cardId, cardRule);
                }
                if (draggingDown)
                {
                    if (SiegeCameraControl.siegeCameras[0] != null)
                        SiegeCameraControl.siegeCameras[0].ScrollDown();
                    if (SiegeCameraControl.siegeCameras[1] != null)
                        SiegeCameraControl.siegeCameras[1].ScrollDown();
                    gameUI.ShowDragSpellReticle(lastPos, cardId, cardRule);
                }

                // Inside the cancel band the reticle is removed and the cancel indicator is shown,
                // and both are reversed once the pointer leaves the band.
                if (dragCancel)
                {
                    gameUI.EndDragSpellReticle();
                    gameUI.ShowCancelDrag();
                }
                else
                {
                    gameUI.HideCancelDrag();
                }
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (currentDragObject != gameObject)
                return;

			var replayGameCoordinator = GameCoordinator.instance as ReplayGameCoordinator;
			if (replayGameCoordinator != null)
				return;
            
            if (playLock)
                return;

            // The cancel frame is hidden before deciding the outcome, so it goes away whether the
            // card is played or cancelled.
            gameUI.dragCancelFrame.SetActive(false);

            // A release within 0.25 unscaled seconds that never passed the 50-unit threshold
            // counts as a tap and cancels. For example, a 0.1-second drag of 20 units cancels.
            if (Time.unscaledTime - dragStartTime < 0.25f && !passedDragThreshold)
            {
                dragCancel = true;
            }
            
            borderCanvasGroup.alpha = 1f;
            currentDragObject = null;
            gameUI.EndDragSpellReticle();

            // Tutorial handholding forces a play at the last drag point even inside the cancel
            // band or after a quick tap. Otherwise a drag that is not cancelled hands lastPos to
            // gameUI as a playfield click.
            if (!dragCancel || (TutorialUI.instance != null && TutorialUI.instance.InBattleHandholdingMode()))
                gameUI.PlayfieldClicked(lastPos);
            else
                gameUI.CancelActivationUI();

            gameUI.HideCancelDrag();
            dragCancel = false;
        }
        #endregion

        /// <summary>
        /// Offset is the card height times the hidden multiplier plus 0.5. For example, a 200-unit
        /// card with a multiplier of 0 gives 100.
        /// </summary>
        public float GetHidingOffset()
        {
            return uiTrans.sizeDelta.y * (hidingHeightMutliplier + 0.5f);
        }

        public float GetDefaultOffset()
        {
            return uiTrans.sizeDelta.y * defaultHeightMutliplier;
        }

        /// <summary>
        /// Restores flags, colours, material and border alpha to the resting look. It neither kills
        /// tweens nor moves the card, so a running tween can still change these values afterwards.
        /// </summary>
        public void ResetUI()
        {
            isStaged = false;
            isHidden = false;
            cardArt.color = new Color(1f, 1f, 1f);
            cardArt.material = null;
            titleText.color = clearWhite;
            manaCostText.color = new Color(1f, 1f, 1f);
            borderCanvasGroup.alpha = 1f;
        }
    }
}
