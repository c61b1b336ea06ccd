/*
 * Drives one unit card button in the battle HUD. Initialize binds it to a deck slot, the
 * simulation context and a command forwarder, then sets up the mana cost, art, level label and
 * controller icon. SpawnOnButtonPress sends a spawn request for the slot through the forwarder and
 * darkens the portrait. SpawnSuccess and SpawnFailed flash the result and clear that darkening.
 * SetPortraitCooldownRadial is fed the fraction of time left; it swaps between grayscale and
 * normal art when readiness changes and updates the radial fill, and that readiness gates presses.
 * The tutorial methods pulse an overlay with a looping fade.
 */
using System.Runtime.CompilerServices;
using DG.Tweening;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpawnUnitButton : MonoBehaviour
{
    public TextMeshProUGUI manaCostText;
    public TextMeshProUGUI levelText;
    public Color boostColor;

    public UnityEngine.UI.Image portrait;
    public UnityEngine.UI.Image portraitCooldown;
    public UnityEngine.UI.Image portraitDarken;
    public GameObject manaGlow;
    public Material grayscaleMaterial;
    public UnityEngine.UI.Image controllerImage;
    public UIFlasher successFlash;
    public UIFlasher failFlash;
    public CanvasGroup tutorialHighlight;

    public float manaPopTweenSize = 0.15f;
    public float manaPopTweenDuration = 0.15f;

    public string playedSfx;
    public string failedSfx;
    public int unitId { get; set; }

    /// <summary>
    /// Stays -1 until Initialize assigns the deck slot the spawn command refers to.
    /// </summary>
    private int slotIndex = -1;
    private GameSimulationContext context;
    private ICommandForwarder commandForwarder;
    public Button myButton;

    private int manaCost;
    private GameplayUI gameplayUI;
    private Material portraitMaterial;
    private bool isBoosted;
    private bool isCardOfTheDay;
    private bool isManaCostChanged;
    private Tweener highlightPulse;

    public void Initialize(int unitId, ICommandForwarder commandForwarder, int slotIndex, GameSimulationContext simcontext, GameplayUI parentUI)
    {
        gameplayUI = parentUI;
        context = simcontext;
        this.commandForwarder = commandForwarder;
        this.unitId = unitId;
        this.slotIndex = slotIndex;

        var cost = context.cardFactory.GetCardManaCost(unitId, parentUI.playerId);
        manaCost = cost;
        manaCostText.text = cost.ToString();

        var rule = context.ruleset.GetCardRule(unitId);

        // True when this player's cost differs from the rule's base cost; such costs are tinted
        // with boostColor.
        isManaCostChanged = !(cost == rule.ManaCost);

        isCardOfTheDay = simcontext.IsCardBoosted(parentUI.playerId, unitId);
        SpriteManager.instance.SetCardArt(unitId, portrait, isCardOfTheDay);

        // The material that SetCardArt left on the portrait is saved so it can be restored when
        // the cooldown finishes.
        portraitMaterial = portrait.material;

        var needMana = context.cardFactory.GetCardManaCost(unitId, parentUI.playerId);

        // The art starts grayscale when the cost exceeds available mana (mana minus spent); for
        // example, cost 4 with 5.5 mana and 2 spent leaves 3.5, so it is grayed.
        if (needMana > context.manaManager.GetPlayerManaFloat(parentUI.playerId) - context.manaManager.GetPlayerSpentManaFloat(parentUI.playerId))
        {
            portrait.material = grayscaleMaterial;
        }

        // Player 0 shows the controller icon only with at least two Xbox controllers attached, and
        // player 1 with at least one.
        if (commandForwarder.commandPlayerId == 0 && XboxControllerCount() > 1)
        {
            controllerImage.gameObject.SetActive(true);
        }
        else if (commandForwarder.commandPlayerId == 1 && XboxControllerCount() > 0)
        {
            controllerImage.gameObject.SetActive(true);
        }
        else
        {
            controllerImage.gameObject.SetActive(false);
        }

        // Finds this unit among the commanding player's active troop cards to get its level; if it
        // isn't found, the level label and cost colour keep their prior state.
        for (int i = 0; i < simcontext.playerProfiles[commandForwarder.commandPlayerId].ActiveDeck.TroopCards.Length; i++)
        {
            int cardId = simcontext.playerProfiles[commandForwarder.commandPlayerId].ActiveDeck.TroopCards[i].CardId;
            if (cardId == unitId)
            {
                int level = simcontext.GetCardBoostedLevel(commandForwarder.commandPlayerId, cardId, simcontext.playerProfiles[commandForwarder.commandPlayerId].ActiveDeck.TroopCards[i].Level);
                // The boosted level is zero-based, so 1 is added for display.
                levelText.text = string.Format(I2.Loc.ScriptLocalization.Get("LevelDisplay"), level + 1);

                isBoosted = simcontext.playerProfiles[commandForwarder.commandPlayerId].ActiveDeck.TroopsBoosted;
                if (isBoosted || isCardOfTheDay)
                {
                    levelText.gameObject.SetActive(true);
                }
                else
                {
                    levelText.gameObject.SetActive(false);
                }

                if (isManaCostChanged)
                {
                    manaCostText.color = boostColor;
                }
                else
                {
                    manaCostText.color = Color.white;
                }
            }
        }

        portraitDarken.enabled = false;
        successFlash.Reset();
        failFlash.Reset();
    }

    private int XboxControllerCount()
    {
        // Counts joystick names containing "XBOX"; the match is case-sensitive, and empty entries
        // are skipped.
        var names = Input.GetJoystickNames();
        var xboxCount = 0;
        foreach (var name in names)
        {
            if (!string.IsNullOrEmpty(name) && name.Contains("XBOX"))
            {
                xboxCount++;
            }
        }

        return xboxCount;
    }

    public void SpawnOnButtonPress()
    {
        // While the cooldown isn't finished, pressing shows the low-mana warning and plays the
        // fail sound without sending any command.
        if (!cooldownReady)
        {
            gameplayUI.ShowLowManaWarning(manaCost);
            AudioManager.instance.PlayUISound(failedSfx);
            return;
        }

        if (TutorialUI.instance != null)
        {
            // Only slots 0, 1 and 3 fire tutorial events; the second match reacts to slots 0 and 3
            // only.
            switch (slotIndex)
            {
                case 0:
                    TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.UnitOne);
                    TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMatch, TutorialUI.TutorialAction.UnitOne);
                    break;
                case 1:
                    TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.UnitTwo);
                    break;
                case 3:
                    TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.UnitFour);
                    TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMatch, TutorialUI.TutorialAction.UnitFour);
                    break;
                default:
                    break;
            }

            // A non-null pulse means this button is currently highlighted, so the tutorial's unit
            // highlights are stopped.
            if (highlightPulse != null)
            {
                TutorialUI.instance.StopUnitHighlights();
            }
        }

        gameplayUI.HideLowManaWarning();
        commandForwarder.PlayerActionSpawnUnit(slotIndex);

        // The portrait stays darkened until SpawnSuccess or SpawnFailed clears it.
        portraitDarken.enabled = true;

        AudioManager.instance.PlayUISound(playedSfx);
    }

    public void SpawnSuccess()
    {
        successFlash.Flash();

        portraitDarken.enabled = false;
    }

    public void SpawnFailed()
    {
        failFlash.Flash();

        portraitDarken.enabled = false;
    }

    /// <summary>
    /// Starts at -1 so the first call always writes the fill amount.
    /// </summary>
    private float lastFillAmount = -1;
    /// <summary>
    /// Starts true so the button accepts presses before the first cooldown update arrives.
    /// </summary>
    private bool cooldownReady = true;
    public void SetPortraitCooldownRadial(float percentTimeLeft)
    {
        var before = cooldownReady;
        // Ready only when the remaining fraction is approximately zero.
        cooldownReady = Mathf.Approximately(0, percentTimeLeft);
        // Visuals change only on a transition: becoming ready punches the scale, restores the art
        // and glow and reapplies the label state, while losing readiness grays the art.
        if (!before && cooldownReady)
        {
            portraitCooldown.transform.parent.DOPunchScale(new Vector3(manaPopTweenSize, manaPopTweenSize, manaPopTweenSize), manaPopTweenDuration);
            portrait.material = portraitMaterial;
            manaGlow.gameObject.SetActive(true);
            if (isBoosted || isCardOfTheDay)
            {
                levelText.gameObject.SetActive(true);
            }
            else
            {
                levelText.gameObject.SetActive(false);
            }
            if (isManaCostChanged)
            {
                manaCostText.color = boostColor;
            }
            else
            {
                manaCostText.color = Color.white;
            }
        }
        else if(before && !cooldownReady)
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

    public void SetButtonInteractability(bool interactable)
    {
        // Toggles the Button component itself rather than its interactable flag.
        myButton.enabled = interactable;
    }

    public void StartTutorialHighlight()
    {
        if (highlightPulse != null)
        {
            highlightPulse.Kill();
            highlightPulse = null;
        }
        // Alpha resets to 0, then fades to 0.5 over half a second and back again, looping forever;
        // SetUpdate(true) keeps the pulse running when the time scale changes.
        tutorialHighlight.alpha = 0;
        highlightPulse = tutorialHighlight.DOFade(.5f, .5f).SetUpdate(true).SetEase(Ease.InCubic).SetLoops(-1, LoopType.Yoyo);
    }

    public void StopTutorialHighlight()
    {
        if (highlightPulse != null)
        {
            highlightPulse.Kill();
            highlightPulse = null;
        }
        tutorialHighlight.alpha = 0;
    }
}
