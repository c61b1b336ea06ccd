/*
 * Drives the deck-building screen: it holds the spell and warrior tab controllers, sends each card
 * press to the tab matching the card's type, and keeps shared widgets in step with the player's
 * current deck. These widgets are average mana, dust count, the deck-selection highlight and the
 * sort order. Initialize must run first, because later methods read the player through the stored
 * coordinator. Page switches, refreshes, sorting and deck animations fan out to both tabs. Deck
 * switching and copying go to the coordinator and a web request, and the two info popups compare
 * player level with the crafting rules.
 */
using UnityEngine;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using DG.Tweening;
using I2.Loc;

public class DeckBuildingUI : MonoBehaviour
{
	/// <summary>
	/// Set only in Initialize; ShowCardScreen, RefreshUI, FightTrainer, SelectDeck and CopyDeck
	/// read the player through it, so they need Initialize to have run.
	/// </summary>
	PlayerModelCoordinator pmc;

	public Canvas canvas;

	/// <summary>
	/// Sort mode shared by both tabs; Initialize resets it to Cost and only ToggleSort advances it.
	/// </summary>
	public CardSorting currentSort { get; private set; }

	public DeckBuildingSpellTabUI spellTabUI;
	public DeckBuildingWarriorTabUI warriorTabUI;

	public RectTransform verticalScroll;
	public UnityEngine.UI.ScrollRect scrollRect;
	public RectTransform cardTabButton;
	public RectTransform unitTabButton;
	public RectTransform cardShadow;
	public RectTransform unitShadow;
	public RectTransform spellPage;
	public RectTransform unitPage;
	public PopupHandler dustInfoDisabler;
	public PopupHandler universalInfoDisabler;
	public TMPro.TextMeshProUGUI unlockText;
	public TMPro.TextMeshProUGUI unlockText2;
	public TMPro.TextMeshProUGUI dustAmt;
	public Material grayscaleMaterial;

	public RectTransform[] deckSelectionButton;
	public RectTransform deckSelectionHighlight;
	public float deckHighlightAnimDiration;
	public AnimationCurve deckHighlightAnimEase;
	public UnityEngine.UI.Image deckSelectionFlash;
	public RectTransform deskSelectionFlashContainer;

	public GameObject craftingButton;
	public TMPro.TextMeshProUGUI averageMana;

	/// <summary>
	/// Subtracted from a deck button's position, this places the highlight 12 units lower on y.
	/// </summary>
	private Vector2 deckSelectionOffset = new Vector3(0, 12);

	/// <summary>
	/// Static so other code can see that a trainer fight is waiting on rune selection; it is true
	/// from FightTrainer until the rune callback starts the fight.
	/// </summary>
	public static bool PlayTrainerPending { get; set; }

	public void Initialize(PlayerModelCoordinator coordinator)
	{
		// Stored before anything else because ShowCardScreen below reads the current deck through
		// it.
		pmc = coordinator;
		// Both tabs are initialized before ShowCardScreen, which calls DeSelectEverything on each.
		spellTabUI.Initialize(pmc);
		warriorTabUI.Initialize(pmc);

		ShowCardScreen();

		// N1 gives one decimal, so an average of 3.46 reads 3.5.
		averageMana.text = string.Format("{0:N1}", pmc.player.Decks[pmc.player.CurrentDeck].AverageMana(GameMaster.instance.BattleRuleset));

		currentSort = CardSorting.Cost;
		SortCards();
	}

	/// <summary>
	/// A spell/troop tab was pressed, animation before showing the tabs
	/// </summary>
	public float tabScaleDuration;
	public float tabScaleX;
	public float tabScaleY;
	public float tabGlowDuration;

	public RectTransform spellsRect;
	public UnityEngine.UI.Image spellsGlow;
	public Color spellsGlowColor;
	public RectTransform warriorsRect;
	public UnityEngine.UI.Image warriorsGlow;
	public Color warriorsGlowColor;
	private Tweener tabPunchTween;
	private Tweener tabGlowTween;

	/// <summary>
	/// Kills any running punch or glow and snaps both tabs back to scale one and their configured
	/// glow color, so a new press starts from rest rather than from a half-finished tween.
	/// </summary>
	private void ResetTabTweens()
	{
		if (tabPunchTween != null)
			tabPunchTween.Kill();
		if (tabGlowTween != null)
			tabGlowTween.Kill();

		spellsRect.localScale = Vector3.one;
		spellsGlow.color = spellsGlowColor;

		warriorsRect.localScale = Vector3.one;
		warriorsGlow.color = warriorsGlowColor;
	}

	public void ShowCardScreen(bool animateTab = false)
	{
		// Places the highlight without animation for decks 0 to 2; any other index leaves it where
		// it was.
		if (pmc.player.CurrentDeck == 0)
		{
			deckSelectionHighlight.anchoredPosition = deckSelectionButton[0].anchoredPosition - deckSelectionOffset;
			deskSelectionFlashContainer.anchoredPosition = deckSelectionButton[0].anchoredPosition;
		}
		if (pmc.player.CurrentDeck == 1)
		{
			deckSelectionHighlight.anchoredPosition = deckSelectionButton[1].anchoredPosition - deckSelectionOffset;
			deskSelectionFlashContainer.anchoredPosition = deckSelectionButton[1].anchoredPosition;
		}
		if (pmc.player.CurrentDeck == 2)
		{
			deckSelectionHighlight.anchoredPosition = deckSelectionButton[2].anchoredPosition - deckSelectionOffset;
			deskSelectionFlashContainer.anchoredPosition = deckSelectionButton[2].anchoredPosition;
		}

		// Each call moves a child to the front, so the last call ends first: unit shadow, unit
		// tab, card shadow, card tab. Later siblings draw on top, so the card tab covers the unit
		// tab.
		cardTabButton.SetAsFirstSibling();
		cardShadow.SetAsFirstSibling();
		unitTabButton.SetAsFirstSibling();
		unitShadow.SetAsFirstSibling();
		spellPage.gameObject.SetActive(true);
		verticalScroll.anchoredPosition = Vector2.zero;
		unitPage.gameObject.SetActive(false);

		warriorTabUI.DeSelectEverything();
		spellTabUI.DeSelectEverything();

		if (animateTab)
		{
			ResetTabTweens();
			// Five-vibration punch, while the glow jumps to full alpha and fades back to its
			// configured color.
			tabPunchTween = spellsRect.DOPunchScale(new Vector3(tabScaleX, tabScaleY, 0), tabScaleDuration, 5);
			spellsGlow.color = new Color(spellsGlowColor.r, spellsGlowColor.g, spellsGlowColor.b, 1);
			tabGlowTween = spellsGlow.DOColor(spellsGlowColor, tabGlowDuration).SetEase(Ease.OutCubic);
		}
	}

	public void ShowUnitScreen(bool animateTab = false)
	{
		// Same sibling trick in the reverse order, leaving the unit tab and its shadow drawn over
		// the card tab.
		unitTabButton.SetAsFirstSibling();
		unitShadow.SetAsFirstSibling();
		cardTabButton.SetAsFirstSibling();
		cardShadow.SetAsFirstSibling();
		spellPage.gameObject.SetActive(false);
		unitPage.gameObject.SetActive(true);
		verticalScroll.anchoredPosition = Vector2.zero;

		spellTabUI.DeSelectEverything();
		warriorTabUI.DeSelectEverything();

		if (animateTab)
		{
			ResetTabTweens();
			tabPunchTween = warriorsRect.DOPunchScale(new Vector3(tabScaleX, tabScaleY, 0), tabScaleDuration, 5);
			warriorsGlow.color = new Color(warriorsGlowColor.r, warriorsGlowColor.g, warriorsGlowColor.b, 1);
			tabGlowTween = warriorsGlow.DOColor(warriorsGlowColor, tabGlowDuration).SetEase(Ease.OutCubic);
		}
	}

	public void OnLibraryPress(DeckBuildingCardUI card)
	{
		if (card.metaCardRule.CardType == CardType.Spell)
		{
			spellTabUI.OnLibraryPress(card);
		}
		else
		{
			warriorTabUI.OnLibraryPress(card);
		}
	}
	
	public void OnDeckPress(DeckBuildingCardUI card, int slotIndex)
	{
		// A card with no meta rule goes to the spell tab before CardType is read, which would
		// otherwise dereference null.
		if (card.metaCardRule == null)
		{
			spellTabUI.OnDeckPress(card, slotIndex);
			return;
		}
		
		if (card.metaCardRule.CardType == CardType.Spell)
		{
			spellTabUI.OnDeckPress(card, slotIndex);
		}
		else
		{
			warriorTabUI.OnDeckPress(card, slotIndex);
		}
	}

	/// <summary>
	/// refreshDeck goes straight to both tabs, where true also refreshes every deck slot; mana,
	/// dust and the crafting button update either way.
	/// </summary>
	public void RefreshUI(bool refreshDeck)
	{
		spellTabUI.RefreshUI(refreshDeck);
		warriorTabUI.RefreshUI(refreshDeck);
		averageMana.text = string.Format("{0:N1}", pmc.player.Decks[pmc.player.CurrentDeck].AverageMana(GameMaster.instance.BattleRuleset));
		// N0 prints whole numbers with group separators, e.g. 12345 as 12,345 in English cultures.
		dustAmt.text = GameMaster.instance.pmc.player.PlayerProgress.CraftingDust.ToString("N0");

		craftingButton.SetActive(GameMaster.instance.MetaRuleset.CraftingRules.CraftingEnabled);
	}

	/// <summary>
	/// Full refresh including the deck slots, then back to the spell page with no tab animation.
	/// </summary>
	public void ResetUI()
	{
		RefreshUI(true);
		ShowCardScreen();
	}

	public void FightTrainer()
	{
		// At or above the rune unlock level, runes are picked first and the trainer starts only in
		// the callback, which then clears the pending flag; below it the fight starts at once.
		if (pmc.player.PlayerProgress.Level >= GameMaster.instance.MetaRuleset.RuneUnlockLevel)
		{
			PlayTrainerPending = true;
			pmc.mainMenu.runeSelectionUI.Show(true, () =>
			{
				pmc.PlayAppropriateTrainer();
				PlayTrainerPending = false;
			});
		}
		else
			pmc.PlayAppropriateTrainer();
	}

	/// <summary>
	/// Only indices 0 to 2 animate. For those, the flash image goes to full alpha and fades to zero
	/// over 0.35s while the highlight slides to the button and the button's second and third
	/// children punch. Any other index leaves the flash at zero alpha.
	/// </summary>
	public void AnimateChangeDeckIcon(int deckIndex)
	{
		Color flashColor = deckSelectionFlash.color;
		flashColor.a = 0;
		Color previousColor = deckSelectionFlash.color;
		previousColor.a = 1;
		deckSelectionFlash.color = flashColor;
		var flashTween = deckSelectionFlash.DOFade(0, 0.35f);

		if (deckIndex == 0)
		{
			deskSelectionFlashContainer.anchoredPosition = deckSelectionButton[0].anchoredPosition - deckSelectionOffset;
			deskSelectionFlashContainer.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f, 1, 0);
			deckSelectionFlash.color = previousColor;
			flashTween.Play();

			deckSelectionHighlight.DOAnchorPos(deckSelectionButton[0].anchoredPosition - deckSelectionOffset, deckHighlightAnimDiration).SetEase(deckHighlightAnimEase);
			deckSelectionHighlight.DOPunchScale(new Vector3(0.05f, 0.05f, 0.05f), 0.35f, 1, 0);
			deckSelectionButton[0].GetChild(1).DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f, 1, 0);
			deckSelectionButton[0].GetChild(2).DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f, 1, 0);
        }
		if (deckIndex == 1)
		{
			deskSelectionFlashContainer.anchoredPosition = deckSelectionButton[1].anchoredPosition - deckSelectionOffset;
			deskSelectionFlashContainer.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f, 1, 0);
			deckSelectionFlash.color = previousColor;
			flashTween.Play();

			deckSelectionHighlight.DOAnchorPos(deckSelectionButton[1].anchoredPosition - deckSelectionOffset, deckHighlightAnimDiration).SetEase(deckHighlightAnimEase);
			deckSelectionHighlight.DOPunchScale(new Vector3(0.05f, 0.05f, 0.05f), 0.35f, 1, 0);
			deckSelectionButton[1].GetChild(1).DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f, 1, 0);
			deckSelectionButton[1].GetChild(2).DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f, 1, 0);
		}
		if (deckIndex == 2)
		{
			deskSelectionFlashContainer.anchoredPosition = deckSelectionButton[2].anchoredPosition - deckSelectionOffset;
			deskSelectionFlashContainer.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f, 1, 0);
			deckSelectionFlash.color = previousColor;
			flashTween.Play();

			deckSelectionHighlight.DOAnchorPos(deckSelectionButton[2].anchoredPosition - deckSelectionOffset, deckHighlightAnimDiration).SetEase(deckHighlightAnimEase);
			deckSelectionHighlight.DOPunchScale(new Vector3(0.05f, 0.05f, 0.05f), 0.35f, 1, 0);
			deckSelectionButton[2].GetChild(1).DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f, 1, 0);
			deckSelectionButton[2].GetChild(2).DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f, 1, 0);
		}
	}


	public void SelectDeck(int deckIndex)
	{
		// The deck switch happens in the coordinator before the selector animates toward the same
		// index.
		pmc.SwitchDeck(deckIndex);
		AnimateChangeDeckIcon(deckIndex);
	}

	public void CopyDeck(int deckIndex)
	{
		// The deck on show goes into the other one; the server checks the index and the cards.
		Deck deck = pmc.player.Decks[pmc.player.CurrentDeck];
		// The new lists give the request its own copy of the current deck's spell and troop ids.
		new CopyDeckWebRequest().Send(deckIndex, new System.Collections.Generic.List<int>(deck.SpellCards), new System.Collections.Generic.List<int>(deck.TroopCards));
	}

	public void AnimateDeckChange()
	{
		spellTabUI.AnimateDeckChange();
		warriorTabUI.AnimateDeckChange();
	}

	public void ToggleSort()
	{
		// Steps to the next integer enum value and wraps to Cost on reaching Max, so Max is never
		// kept as a sort mode.
		currentSort = (CardSorting)((int)currentSort + 1);
		if (currentSort == CardSorting.Max)
			currentSort = CardSorting.Cost;
		SortCards();
	}

	void SortCards()
	{
		spellTabUI.SortCards(currentSort);
		spellTabUI.AnimateCardSortChange();
		warriorTabUI.SortCards(currentSort);
		warriorTabUI.AnimateCardSortChange();
	}

	public void OpenDustInfoUI()
	{
		dustInfoDisabler.Show();

		PlayerModelCoordinator pmc = GameMaster.instance.pmc;
		// The note shows only below the unlock level and displays that level plus one, so an
		// unlock level of 4 reads 5. ForceUpdateCanvases lays out the new text at once.
		int unlockLevel = GameMaster.instance.MetaRuleset.CraftingRules.UnlockLevel;
		bool LevelRequirement = pmc.player.PlayerProgress.Level >= unlockLevel;
		unlockText.gameObject.SetActive(!LevelRequirement);
		if (!LevelRequirement)
		{
			unlockText.text = string.Format(ScriptLocalization.Get("UnlockCrafting"), unlockLevel + 1);
		}
		Canvas.ForceUpdateCanvases();
	}
	public void CloseDustInfoUI()
	{
		dustInfoDisabler.Hide();
	}

	public void OpenUniversalInfoUI()
	{
		universalInfoDisabler.Show();

		PlayerModelCoordinator pmc = GameMaster.instance.pmc;
		int unlockLevel = GameMaster.instance.MetaRuleset.CraftingRules.UnlockLevel;
		// Unlike the dust popup, the note here also shows whenever crafting is disabled, whatever
		// the player's level.
		bool LevelRequirement = pmc.player.PlayerProgress.Level >= unlockLevel && GameMaster.instance.MetaRuleset.CraftingRules.CraftingEnabled;
		unlockText2.gameObject.SetActive(!LevelRequirement);
		if (!LevelRequirement)
		{
			unlockText2.text = string.Format(ScriptLocalization.Get("UnlockCrafting"), unlockLevel + 1);
		}
		Canvas.ForceUpdateCanvases();
	}
	public void CloseUniversalInfoUI()
	{
		universalInfoDisabler.Hide();
	}
}
