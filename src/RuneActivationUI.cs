/*
 * Drives one rune's slot on the battle screen with DOTween animations. Initialize fills in the
 * icon, name, description, rank tint, level blips and mana cost, and builds a paused, reusable
 * open sequence that ToggleDisplay plays forward and Retract plays backward. A small AnimState
 * machine, shared by ToggleDisplay, OnOpenComplete, the WaitForDelay coroutine and Retract,
 * decides whether the description stays open, closes itself after autoRetractDelay, or is already
 * closing. Separate sequences run the entrance pop, the timeout countdown slider and the
 * activation fly-out, and each is killed and rebuilt when restarted. Initialize must run before
 * ToggleDisplay or Retract, because they use the open sequence it creates.
 */
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RuneActivationUI : MonoBehaviour
{
    public Image benefitIcon, iconBackground;
    public TextMeshProUGUI benefitDescription;
    public RectTransform descriptionContainer;
    public CanvasGroup descriptionCanvG;

    /// <summary>
    /// Position in the open/close cycle, read by OnOpenComplete, WaitForDelay and Retract to decide
    /// whether to start the auto-retract timer or leave the panel alone.
    /// </summary>
    private AnimState retractState = AnimState.Begin;
    /// <summary>
    /// Built paused with auto-kill off in Initialize, so it survives reaching either end and can be
    /// played forward and backward repeatedly.
    /// </summary>
    private Sequence openSequence;
    public float openTime, fadeTime, fadeDelay;
    public float autoRetractDelay;
    public float openDistance = 440f;
    public Ease openEase;

    public TextMeshProUGUI runeBenefitText;
    public TextMeshProUGUI runeName;

    // Load Bar Blips
    public GameObject[] blips, blipCenters;

    // Rune Activation UI
    public GameObject activatedShine;
    public GameObject useButton, useText;
    public Image portraitCooldown;
    public Image portrait;
    public GameObject manaGlow;
    public float manaPopTweenSize = 0.15f, manaPopTweenDuration = 0.15f;

    public TextMeshProUGUI manaCostText;
    public Material grayscaleMaterial;
    /// <summary>
    /// The portrait's material as found in Initialize; it is put back when the cooldown reaches
    /// ready, and grayscaleMaterial replaces it when the cooldown leaves ready.
    /// </summary>
    private Material portraitMaterial;

    public bool isOpen { get; private set; }
    public bool isActivated { get; private set; }

    private GameplayUI gameUI;

    public RectTransform contentRoot;
    public float entranceDuration;
    public float entranceStartScale;
    public ParticleSystem entranceEffectPrefab;
    public ParticleSystem selectionEffect;

    public RectTransform activationMoveTarget;
    public float activateMoveOutDuration;
    public float activateScale;
    public float activateFade;
    public AnimationCurve activateMoveOutCurveX, activateMoveOutCurveY;
    public float activatePunchScale, activatePunchDuration;
    public float activatePauseDuration;
    public float activateMoveInDuration;
    public AnimationCurve activateMoveInCurveX, activateMoveInCurveY;
    public ParticleSystem activatedBackgroundEffect;
    public ParticleSystem activationEffectPrefab;

    private Sequence entranceSequence;
    private Sequence activateSequence;
    /// <summary>
    /// Captured once in Awake. ResetUI, ShowRuneEntrance, SetEntranceVisuals and the activation
    /// move-in all return contentRoot to this point.
    /// </summary>
    private Vector2 rootStartPosition;
    private Color rankColor;
    /// <summary>
    /// Particle instance spawned partway through the activation sequence; it is destroyed at the
    /// end of that sequence or by the next ResetUI.
    /// </summary>
    private ParticleSystem activationEffect;

    private Tweener timeoutFade;
    private Sequence timeoutSequence;
    public float timeoutCycleDuration;
    public float timeoutFadeTarget;
    public Ease timeoutFadeEase;
    public CanvasGroup timeoutArrows;
    public CanvasGroup timeoutSliderGroup;
    public Image[] timeoutRankColorImages;
    public Image timeoutSliderFill;
    public ParticleSystem timeoutEffect;

    private bool isOpponentsUI = false;

    public string runeAvailableSound, activationStartSound, activationHitSound;

    /// <summary>
    /// cooldownReady holds the previous ready state so SetPortraitCooldownRadial reacts only to
    /// changes. showRuneName keeps the name visible through Retract from a use press until the
    /// activation sequence ends.
    /// </summary>
    private bool cooldownReady, showRuneName;
    /// <summary>
    /// Starts outside the 0..1 fill range, so the first SetPortraitCooldownRadial call always
    /// writes the fill.
    /// </summary>
    private float lastFillAmount = -1.0f;
    private const float BLIP_DEGREE_SPACING = 20f;

    public void Awake()
    {
        rootStartPosition = contentRoot.anchoredPosition;
    }

    /// <summary>
    /// Sets up the UI for display and action. Maps rune information from rule data to UI elements
    /// </summary>
    /// <param name="gameUI">parent game UI to respond to actions invoked by this UI</param>
    /// <param name="runeId">the id of the rune to display</param>
    /// <param name="rules">the ruleset for the match, this is inaccessible directly from gameplay, which is why it is supplied as an argument</param>
    /// <param name="isOpponentsUI">a check used to determin if hidden information should be shown</param>
    /// <param name="playerDisplayLevel">the level passed from player data, unused; rune level in ruleset is used instead</param>
    /// <param name="runeLevel">gameplay level, tracked by in the meters below the rune</param>
    public void Initialize(GameplayUI gameUI, int runeId, BattleRuleset rules, bool isOpponentsUI, int playerDisplayLevel, int runeLevel)
    {
        // Puts the description back to its closed size and hides it before the new open sequence
        // is built.
        ResetUI();
        RuneRule runeRule = rules.GetRuneRule(runeId);
        this.gameUI = gameUI;
        this.isOpponentsUI = isOpponentsUI;
        portraitMaterial = portrait.material;

        runeName.text = ScriptLocalization.Get($"RuneName_{runeId}");
        // The icon table is indexed from zero, so runeId 1 reads entry 0.
        benefitIcon.sprite = SpriteManager.instance.runeIcons[runeId - 1];
        benefitDescription.text = new B17RuneImplementation().GetRuneDescription(runeId, runeLevel);
        // Find returns null when the season has no entry for this rune, and the existing
        // background color is then kept, as for the opponent's UI.
        SeasonRuneInfo srInfo = GameMaster.instance.MetaRuleset.SeasonRule.RuneInfo.ToList().Find(r => r.RuneId == runeId);
        rankColor = (isOpponentsUI || srInfo == null) ? iconBackground.color : SpriteManager.instance.runeRankColors[(int)srInfo.Rank];
        iconBackground.color = rankColor;
        benefitIcon.color = rankColor;

        activatedBackgroundEffect.Stop();
        // The main module is a struct handle whose setters write through to the particle system,
        // so assigning to the local copy recolors the effect.
        var emission = activatedBackgroundEffect.main;
        emission.startColor = rankColor;
        var selectEff = selectionEffect.main;
        selectEff.startColor = rankColor;
        var timeoutEff = timeoutEffect.main;
        timeoutEff.startColor = rankColor;
        foreach (Image img in timeoutRankColorImages)
            img.color = rankColor;

        var rImages = activatedShine.GetComponentsInChildren<RawImage>();
        foreach (RawImage img in rImages)
            img.color = rankColor;

        isOpen = false;
        retractState = AnimState.Begin;
        // Cancels a pending WaitForDelay left over from a previous setup, so it cannot retract the
        // freshly initialized panel.
        StopAllCoroutines();

        // Kill(false) stops the old sequence where it is, without jumping to its end, before a new
        // one replaces it.
        if (openSequence != null)
        {
            openSequence.Kill(false);
            openSequence = null;
        }
        if (timeoutFade != null)
        {
            timeoutFade.Kill(false);
        }
        timeoutSliderGroup.alpha = 0f;
        if (timeoutArrows != null)
            timeoutArrows.alpha = 0f;

        // Spreads the active blips in a fan centered on zero degrees. With RuneLevels 3: i=0 gives
        // (2 × -20)/2 = -20°, i=1 gives 0°, i=2 gives 20°.
        for (int i = 0; i < rules.MatchRuleset.RuneLevels && i < blips.Length; ++i)
        {
            blips[i].transform.localEulerAngles = Vector3.forward * (((float)rules.MatchRuleset.RuneLevels - 1f) * -BLIP_DEGREE_SPACING / 2f + BLIP_DEGREE_SPACING * i);
            blips[i].SetActive(true);
        }
        // Blips beyond the ruleset's level count are hidden. The loop does not run when blips is
        // no longer than RuneLevels.
        for (int i = rules.MatchRuleset.RuneLevels; i < blips.Length; ++i)
            blips[i].SetActive(false);
        // Lights one center per reached level, counting from zero. With runeLevel 1 and RuneLevels
        // 3, centers 0 and 1 turn on and center 2 turns off.
        for (int i = 0; i < runeLevel + 1 && i < blipCenters.Length; ++i)
            blipCenters[i].SetActive(true);
        for (int i = runeLevel + 1; i < rules.MatchRuleset.RuneLevels && i < blipCenters.Length; ++i)
            blipCenters[i].SetActive(false);

        // The container widens to openDistance while the description fades in after fadeDelay.
        // Both are joined at time zero, and the benefit text fade of 0.1 seconds is appended after
        // the longer of the two.
        openSequence = DOTween.Sequence();
        var openDSizeTween =descriptionContainer.DOSizeDelta(new Vector2(openDistance, descriptionContainer.sizeDelta.y), openTime).SetEase(openEase);
        var descrFadeTween = descriptionCanvG.DOFade(1f, fadeTime).SetDelay(fadeDelay);
        var runeBenefitFadeTween = runeBenefitText.DOFade(1f, 0.1f);
        openSequence.Join(openDSizeTween);
        openSequence.Join(descrFadeTween);
        openSequence.OnComplete(OnOpenComplete);
        openSequence.Append(runeBenefitFadeTween);
        // Left paused so that nothing plays until ToggleDisplay. Auto-kill is off so that Retract
        // can later play the same sequence backward.
        openSequence.Pause();
        openSequence.SetAutoKill(false);
        // The cooldown radial is hidden for the opponent.
        portraitCooldown.transform.parent.gameObject.SetActive(!isOpponentsUI);

        if (manaCostText != null)
        {
            manaCostText.text = runeRule.ManaCost.ToString("N0");
            // The mana cost badge is hidden when the cost is zero or less. "N0" gives grouped
            // digits with no decimals.
            manaCostText.transform.parent.gameObject.SetActive(runeRule.ManaCost > 0);
        }
    }

    public void ResetUI()
    {
		runeName.gameObject.SetActive (false);
        contentRoot.anchoredPosition = rootStartPosition;
        contentRoot.localScale = Vector3.one;
        if (activationEffect != null)
            Destroy(activationEffect.gameObject);
        // Records the designed size on the first call, while the field is still zero, and restores
        // that size on every later call.
        if (startingSizeDelta == Vector2.zero)
            startingSizeDelta = descriptionContainer.sizeDelta;
        else
            descriptionContainer.sizeDelta = startingSizeDelta;
        descriptionCanvG.alpha = 0f;
        runeBenefitText.alpha = 0f;
        if (useButton != null)
        {
            useText.SetActive(false);
            useButton.SetActive(false);
        }
    }
    /// <summary>
    /// toggles either retraction or extension
    /// </summary>
    public void ToggleDisplay()
    {
        // Closes the panel if open. Otherwise it marks Entering, so that OnOpenComplete starts the
        // auto-retract timer once the forward play finishes.
        if (isOpen)
        {
            Retract();
        }
        else
        {
            retractState = AnimState.Entering;
            openSequence.PlayForward();
            isOpen = true;
        }
    }
    /// <summary>
    /// Zero means the designed description size has not been recorded yet; ResetUI fills it in and
    /// Disable restores it.
    /// </summary>
    Vector2 startingSizeDelta = Vector2.zero;

    public void OnUsePress()
    {
        // Asks the game UI to play the rune, then sets showRuneName so that the Retract below
        // keeps the name visible while activation follows.
        gameUI.PlayRune();
        AudioManager.instance.PlayUISound(activationStartSound);
        selectionEffect.Play();
        showRuneName = true;
        if (isOpen)
            Retract();
    }

    public void OnOpenComplete()
    {
        // Runs only after an open started by ToggleDisplay. It shows the use controls unless the
        // rune is already activated, shows the name, and starts the auto-retract timer.
        if (retractState == AnimState.Entering)
        {
            retractState = AnimState.Delaying;
            if (useButton != null && !isActivated)
            {
                useText.SetActive(true);
                useButton.SetActive(true);
            }
            runeName.color = Color.white;
             runeName.gameObject.SetActive(true);
            StartCoroutine(WaitForDelay());
        }
        else if (retractState == AnimState.Exiting)
            retractState = AnimState.Begin;
    }

    IEnumerator WaitForDelay()
    {
        // After the wait, retracts only if nothing else has changed the state. A manual retract
        // has already moved the state on, so the timer then does nothing.
        yield return new WaitForSeconds(autoRetractDelay);
        if (retractState == AnimState.Delaying)
        {
            // The state becomes Exiting before Retract is called, so Retract skips its
            // StopAllCoroutines branch while this coroutine is still running.
            retractState = AnimState.Exiting;
            Retract();
        }
    }
    /// <summary>
    /// reverses the play of the opening animation
    /// </summary>
    public void Retract()
    {
        // A retract during the Delaying state cancels the pending auto-retract timer.
        if (retractState == AnimState.Delaying)
            StopAllCoroutines();
        if (useButton != null)
        {
            useText.SetActive(false);
            useButton.SetActive(false);

        }
        // The name stays visible when a use press is leading into the activation sequence.
        if(!showRuneName)
            runeName.gameObject.SetActive(false);
        // The state is set to Exiting before Complete, so any completion callback takes the
        // Exiting branch. Complete jumps to the open end, so the backward play always runs the
        // full close, even if the panel was still opening.
        retractState = AnimState.Exiting;
        openSequence.Complete();
        openSequence.PlayBackwards();
        isOpen = false;
    }

    void OnEnable()
    {
        // Hides the description text each time the object is enabled, whatever alpha it had
        // before.
        descriptionCanvG.alpha = 0f;
        runeBenefitText.alpha = 0f;
    }

    public void StartTimeoutFade(float timeoutDuration, bool showArrows = false)
    {
        // Replaces any running icon pulse, so repeated calls never stack two fades on benefitIcon.
        if (timeoutFade != null)
        {
            timeoutFade.Kill(false);
        }
        // Loops forever in yoyo, moving the icon alpha toward timeoutFadeTarget and back over
        // timeoutCycleDuration per leg, until the next call or PlayActivationSequence kills it.
        timeoutFade = benefitIcon.DOFade(timeoutFadeTarget, timeoutCycleDuration)
            .SetEase(timeoutFadeEase).SetLoops(-1, LoopType.Yoyo);
        timeoutFade.Play();

        if (timeoutSequence != null)
        {
            timeoutSequence.Kill(false);
            timeoutSequence = null;
        }

        // Timeline: the fade in and scale up from 0.25 take 0.5 seconds, with the arrows optional;
        // the slider drains alongside them; the fade and shrink out are appended after the longest
        // of these.
        timeoutSequence = DOTween.Sequence();

        timeoutSliderGroup.alpha = 0f;
        var groupFadeTween = timeoutSliderGroup.DOFade(1f, 0.5f);
        timeoutSequence.Append(groupFadeTween);

        var scaleRoot = timeoutSliderGroup.GetComponent<RectTransform>();
        scaleRoot.localScale = Vector3.one * 0.25f;
        var sliderGroupScaleUp = scaleRoot.DOScale(1f, 0.5f).SetEase(Ease.OutBack);
        timeoutSequence.Join(sliderGroupScaleUp);

        if (showArrows)
        {
            timeoutEffect.Play();
            if (timeoutArrows != null)
            {
                var arrowsFade = timeoutArrows.DOFade(1f, 0.5f);
                timeoutSequence.Join(arrowsFade);
            }
        }

        // The fill restarts full and drains to empty over the whole timeoutDuration.
        timeoutSliderFill.fillAmount = 1f;
        var sliderTween = timeoutSliderFill.DOFillAmount(0f, timeoutDuration);

        // The OnComplete is attached to the sequence returned by Join, so the timeout particles
        // stop when the whole sequence ends, after the fade out.
        timeoutSequence.Join(sliderTween).OnComplete(() => { timeoutEffect.Stop(); });

        // Appended after the longest joined tween. With timeoutDuration 10, the fade out runs from
        // 10 to 10.5 seconds; with a duration under 0.5 seconds, it starts at 0.5.
        var groupFadeDown = timeoutSliderGroup.DOFade(0f, 0.5f);
        timeoutSequence.Append(groupFadeDown);
        var sliderGroupScaleDown = scaleRoot.DOScale(0.25f, 0.5f).SetEase(Ease.InBack);
        timeoutSequence.Join(sliderGroupScaleDown);

        if (showArrows && timeoutArrows != null)
        {
            var arrowsFade = timeoutArrows.DOFade(0f, 0.5f);
            timeoutSequence.Join(arrowsFade);
        }
        
        timeoutSequence.Play();
    }

    public void ShowRuneEntrance()
    {
        if (entranceSequence != null)
        {
            entranceSequence.Kill(false);
            entranceSequence = null;
        }
        // Starts from alpha 0 at entranceStartScale and the rest position, then grows to full
        // scale with an ease-in cubic.
        entranceSequence = DOTween.Sequence();
        var canvasGroup = contentRoot.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        contentRoot.localScale = Vector3.one * entranceStartScale;
        contentRoot.anchoredPosition = rootStartPosition;


        float duration = entranceDuration;

        // The opponent's entrance takes an extra 0.25 seconds.
        if (isOpponentsUI)
            duration += 0.25f;

        var scaleTween = contentRoot.DOScale(Vector3.one, duration).SetEase(Ease.InCubic);
        entranceSequence.Append(scaleTween);
        // The fade finishes at the halfway point of the scale, so the slot is fully visible before
        // it reaches full size.
        var fadeTween = canvasGroup.DOFade(1.0f, duration * 0.5f);
        entranceSequence.Join(fadeTween);

        // The burst is spawned under contentRoot and tinted now, but the callback appended after
        // the scale plays it only once the slot reaches full size.
        var entranceEffect = Instantiate(entranceEffectPrefab, contentRoot);
        var effects = entranceEffect.GetComponentsInChildren<ParticleSystem>();
        foreach(ParticleSystem eff in effects)
        {
            var emj = eff.main;
            emj.startColor = rankColor;
        }
        entranceSequence.AppendCallback(() => {
            entranceEffect.Play();
        });
        AudioManager.instance.PlayUISound(runeAvailableSound);
        entranceSequence.Play();
    }

    /// <summary>
    /// Jumps straight to the end state of ShowRuneEntrance, with no sound and no particles.
    /// </summary>
    public void SetEntranceVisuals()
    {
        if (entranceSequence != null)
        {
            entranceSequence.Kill(false);
            entranceSequence = null;
        }

        var canvasGroup = contentRoot.GetComponent<CanvasGroup>();
        contentRoot.anchoredPosition = rootStartPosition;
        contentRoot.localScale = Vector3.one;
        canvasGroup.alpha = 1f;
    }

    public void ActivateEffect()
    {
        // Hides the cooldown and use controls, marks the rune activated, and runs the animated
        // sequence.
        portraitCooldown.transform.parent.gameObject.SetActive(false);
        if (useButton != null)
        {
            useText.SetActive(false);
            useButton.SetActive(false);

        }
        isActivated = true;
        PlayActivationSequence();
    }

    /// <summary>
    /// Shows the activated state without the fly-out animation. Stop followed by Clear removes live
    /// particles, so Play restarts the background effect from empty.
    /// </summary>
    public void ActivateEffectImmediate()
    {
        activatedBackgroundEffect.Stop();
        activatedBackgroundEffect.Clear();
        activatedBackgroundEffect.Play();
        activatedShine.SetActive(true);
        isActivated = true;
    }

    public void PlayActivationSequence()
    {
        if (activateSequence != null)
        {
            activateSequence.Kill(false);
            activateSequence = null;
        }

        activateSequence = DOTween.Sequence();
        // The description container is hidden for the flight, and the name is shown at full white.
        descriptionContainer.gameObject.SetActive(false);
        runeName.gameObject.SetActive(true);
        runeName.color = Color.white;

        // Any timeout pulse, slider and arrows are cancelled, because activation ends the
        // countdown.
        if (timeoutFade != null)
        {
            timeoutFade.Kill(false);
        }

        if (timeoutSequence != null)
        {
            timeoutSequence.Kill(false);
        }

        timeoutSliderGroup.alpha = 0f;
        timeoutEffect.Stop();
        if (timeoutArrows != null)
            timeoutArrows.alpha = 0f;

        // Reparenting the target briefly under contentRoot's parent keeps its world position. This
        // lets its anchoredPosition be read in the same space as contentRoot's anchoredPosition,
        // after which the original parent is restored.
        var parent = activationMoveTarget.parent;
        activationMoveTarget.SetParent(contentRoot.parent);
        Vector2 targetPosition = activationMoveTarget.anchoredPosition;
        activationMoveTarget.SetParent(parent);

        // Phase one: X, Y and scale move to the target over activateMoveOutDuration, each with its
        // own curve, while the background fades to activateFade.
        var scaleDown = contentRoot.DOAnchorPosX(targetPosition.x, activateMoveOutDuration).SetEase(activateMoveOutCurveX);
        activateSequence.Append(scaleDown);
        var scaleDownY = contentRoot.DOAnchorPosY(targetPosition.y, activateMoveOutDuration).SetEase(activateMoveOutCurveY);
        activateSequence.Join(scaleDownY);
        var scaleDownSc = contentRoot.DOScale(activateScale, activateMoveOutDuration).SetEase(activateMoveOutCurveY);
        activateSequence.Join(scaleDownSc);
        var fadeTween = iconBackground.DOFade(activateFade, activateMoveOutDuration).SetEase(Ease.InSine);
        activateSequence.Join(fadeTween);
        // After a pause, the shine, background effect, tinted activation burst and hit sound all
        // fire at once.
        activateSequence.AppendInterval(activatePauseDuration);
        activateSequence.AppendCallback(() => {
            activatedShine.SetActive(true);
            activatedBackgroundEffect.Play();
            activationEffect = Instantiate(activationEffectPrefab, contentRoot);
            var effects = activationEffect.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem eff in effects)
            {
                var emj = eff.main;
                emj.startColor = rankColor;
            }
            activationEffect.Play();
            AudioManager.instance.PlayUISound(activationHitSound);
        });
        // A punch of 5 vibrations with elasticity 0.25 follows the hit, then a second pause.
        var punch = contentRoot.DOPunchScale(Vector3.one * activatePunchScale, activatePunchDuration, 5, 0.25f);
        activateSequence.Append(punch);
        activateSequence.AppendInterval(activatePauseDuration);
        // Phase two returns the slot to rootStartPosition and scale 1 over activateMoveInDuration.
        var scaleUp = contentRoot.DOAnchorPosX(rootStartPosition.x, activateMoveInDuration).SetEase(activateMoveInCurveX);
        activateSequence.Append(scaleUp);
        var scaleUpY = contentRoot.DOAnchorPosY(rootStartPosition.y, activateMoveInDuration).SetEase(activateMoveInCurveY);
        activateSequence.Join(scaleUpY);
        var scaleUpSc = contentRoot.DOScale(1f, activateMoveInDuration).SetEase(Ease.InSine);
        activateSequence.Join(scaleUpSc);
        // Joined at the start of the move-in, the background fade back to opaque and the name fade
        // to zero both run over activateMoveOutDuration.
        var fadeUp = iconBackground.DOFade(1f, activateMoveOutDuration).SetEase(Ease.InSine);
        activateSequence.Join(fadeUp);
        var runeNameFade = runeName.DOFade(0f, activateMoveOutDuration).SetEase(Ease.InSine);
        activateSequence.Join(runeNameFade);
        // Final cleanup: it clears showRuneName, resets the name color after its fade to zero so
        // later shows are opaque, hides the name, restores the description and removes the burst.
        activateSequence.AppendCallback(() =>
        {
            showRuneName = false;
            runeName.color = Color.white;
            runeName.gameObject.SetActive(false);
            descriptionContainer.gameObject.SetActive(true);
            if (activationEffect != null)
                Destroy(activationEffect.gameObject);
        });

        activateSequence.Play();
    }

    public void DeactivateEffect()
    {
        // Stop with its default behavior halts emission only, so particles already alive finish on
        // their own.
        activatedBackgroundEffect.Stop();
        activatedShine.SetActive(false);
        isActivated = false;
    }

    public void Disable()
    {
        // Kill(true) jumps the tweens to their end state first. The alpha and size resets below
        // come after it, so the panel is left closed rather than open.
        if (openSequence != null)
        {
            openSequence.Kill(true);

        }

        if (timeoutFade != null)
        {
            timeoutFade.Kill(true);
        }

        StopAllCoroutines();
        activatedBackgroundEffect.Stop();
        activatedShine.SetActive(false);
        descriptionCanvG.alpha = 0f;
        if (startingSizeDelta != Vector2.zero)
            descriptionContainer.sizeDelta = startingSizeDelta;
        runeBenefitText.alpha = 0f;
        // Shrinks the slot to nothing over 0.4 seconds, then deactivates the whole GameObject.
        contentRoot.DOScale(0f, 0.4f).SetEase(Ease.InBack).OnComplete(() => { gameObject.SetActive(false); });

    }
    /// <summary>
    /// Just like it says, used in playback/reply to reset the rune for the playback
    /// </summary>
    /// <param name="isActive"></param>
    public void SetActivated(bool isActive)
    {
        // Passing true runs the full animated activation, not the immediate version.
        isActivated = isActive;
        if (isActive)
            ActivateEffect();
        else
            DeactivateEffect();
    }
    /// <summary>
    /// how long before the rune is ready, pop into visibility if set to 0
    /// </summary>
    /// <param name="percentTimeLeft"></param>
    public void SetPortraitCooldownRadial(float percentTimeLeft)
    {
        // Reacts to edges only. Going from not ready to ready pops the frame, restores the
        // original material and shows the glow; going the other way swaps in grayscale and hides
        // the glow.
        bool oldReadyState = cooldownReady;
        // Approximately absorbs float noise, so a value such as 1e-9 still counts as zero and
        // ready.
        cooldownReady = Mathf.Approximately(0f, percentTimeLeft);
        if (!oldReadyState && cooldownReady)
        {
            portraitCooldown.transform.parent.DOPunchScale(new Vector3(manaPopTweenSize, manaPopTweenSize, manaPopTweenSize), manaPopTweenDuration, 10, 1.0f);
            portrait.material = portraitMaterial;
            manaGlow.gameObject.SetActive(true);
        }
        else if (oldReadyState && !cooldownReady)
        {
            portrait.material = grayscaleMaterial;
            manaGlow.gameObject.SetActive(false);
        }

        // The fill is written only when the value changes.
        if (percentTimeLeft != lastFillAmount)
        {
            portraitCooldown.fillAmount = percentTimeLeft;
            lastFillAmount = percentTimeLeft;
        }
    }


    /// <summary>
    /// Cycle: Begin, then Entering from ToggleDisplay, then Delaying from OnOpenComplete, then
    /// Exiting from Retract or the timer, then back to Begin in OnOpenComplete.
    /// </summary>
    private enum AnimState
    {
        Begin, Entering, Delaying, Exiting
    }
}
