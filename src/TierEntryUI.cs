/*
 * Builds and animates one tier row of a tier list. Initialize fills in the text, the kingdom
 * banner and the card entries for the tier. For tiers 9 and up it also sets up the prestige chest
 * rewards, then greys out locked content and optionally plays an intro tween. Released cards go
 * into cards, and unreleased upcoming cards also go into comingSoonCards. Update rechecks the
 * unreleased cards about once a minute and turns released ones into normal entries. Initialize
 * must run before Update, because Update reads the lists that Initialize creates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;

public class TierEntryUI : MonoBehaviour {
	public RectTransform iconShine;
	/// <summary>
	/// Holds every entry created for this tier, coming-soon ones included. comingSoonCards holds
	/// only the entries still waiting for release.
	/// </summary>
	public List<DeckBuildingCardUI> cards { get; set; }
	public List<DeckBuildingCardUI> comingSoonCards { get; set; }
	public TextMeshProUGUI   requiredVictoryPoints;
	public TextMeshProUGUI   prestigeBannerLabel;
	public TextMeshProUGUI   tierLabel;
	public CanvasGroup       victoryPointsAlpha;
	public Color             glowColor;
	public Color             greyscaleGlowColor;
	public RectTransform     cardUIContainer;
	public DeckBuildingCardUI spellCardUIPrefab;
	public DeckBuildingCardUI warriorCardUIPrefab;
	public List<Image>       imagesToGreyscale;
	public ChestUI           prestigeChestReward;
	public ChestUI           prestigeBattleReward;
	public Slider            dropRateSlider;
	public ChestPopupCard[]  bonusCards;
	public GameObject        prestigeChestRewardBackground;
	public ParticleSystem    prestigeChestFanfare;
	public Image             seasonRewardBG;
	public float             tierIconIntroDuration;
	public float             tierIconIntroDelay;
	public GameObject        battlefieldContainer;
	public Image             battlefieldImage;
	public TextMeshProUGUI   battlefieldName;
	public RectTransform     battlefieldRect { get; private set; }
	/// <summary>
	/// The banner's resting Y position, captured in Initialize. The intro tween moves the banner
	/// relative to this value.
	/// </summary>
	private float   battlefieldPosY;
	private int     tier;
	/// <summary>
	/// Set only when the intro sequence completes. Disable does nothing until then.
	/// </summary>
	private bool    tierUISequenceComplete = false;
	public Sequence tierCardAnimation;
	private List<int> upcomingCards;
	/// <summary>
	/// The Time.time at which Update next refreshes coming-soon cards. Starting at 0 makes the
	/// first Update refresh at once.
	/// </summary>
	private float nextComingSoonUpdate = 0;

	/// <summary>
	/// upcoming is kept by reference, so when Update removes released cards, the caller's list
	/// changes too.
	/// </summary>
	public void Initialize(int tier, PlayerModelCoordinator pmc, int playerTier, bool doingTierChangeAnim, List<int> upcoming) {
		this.tier = tier;
		this.cards = new List<DeckBuildingCardUI>();
		this.comingSoonCards = new List<DeckBuildingCardUI>();
		upcomingCards = upcoming;

		MetaRuleset ruleset = GameMaster.instance.MetaRuleset;
		battlefieldRect = battlefieldContainer.GetComponent<RectTransform>();
		battlefieldPosY = battlefieldRect.anchoredPosition.y;

		iconShine.gameObject.SetActive(false);

		// TierRules is indexed by tier, so tier must be a valid index into it.
		requiredVictoryPoints.text = ruleset.TierRules[tier].ToString();

		// Tiers 9 and above count as prestige. They hide the numbered label, and tier minus 9 is
		// used as the prestige index.
		var prestigeTier = tier >= 9;
		KingdomId kingdomId = KingdomLogic.GetKingdomForTier(tier);
		battlefieldImage.sprite = SpriteManager.instance.kingdomBanners[(int)kingdomId];
		battlefieldName.text = ScriptLocalization.Get(kingdomId+"_Name");
		if(!prestigeTier){
			tierLabel.gameObject.SetActive(true);
			// The number shown is one-based, so tier 0 displays as 1.
			tierLabel.text = string.Format(ScriptLocalization.Get("TierNumber"), tier+1);
		}else{
			tierLabel.gameObject.SetActive(false);
		}

		// First pass: playable cards whose AvailableTier is this tier. An upcoming card is skipped
		// here unless the player owns it, so owned upcoming cards appear as normal entries.
		foreach(var cardMetaRule in ruleset.Cards) {
			if(!ruleset.IsCardPlayable(cardMetaRule.CardId))
				continue;
			if(upcoming.Contains(cardMetaRule.CardId) && !pmc.player.HasCard(cardMetaRule.CardId))
				continue;
			if(cardMetaRule.AvailableTier == tier) {
				var prefabToUse = cardMetaRule.CardType == CardType.Spell ? spellCardUIPrefab : warriorCardUIPrefab;
				var newUI = Instantiate<DeckBuildingCardUI>(prefabToUse,cardUIContainer);
				newUI.Awake();
				newUI.transform.localScale = Vector3.one;
				newUI.Initialize(pmc, cardMetaRule, GameMaster.instance.BattleRuleset.GetCardRule(cardMetaRule.CardId), 0, DeckBuildingCardUI.DisplayLocation.TierUI);
				if(!pmc.player.PlayerProgress.HasCard(cardMetaRule.CardId))
					newUI.MarkCardUnfound();
				cards.Add(newUI);
			}
		}

		// Second pass: upcoming cards that the player does not own and that belong to this tier
		// become coming-soon entries. k is the card's position in upcomingCards.
		for(int k=0; k<upcomingCards.Count; k++) {
			int id = upcomingCards[k];
			var card = GameMaster.instance.MetaRuleset.GetCardRule(id);
			if(pmc.player.HasCard(card.CardId))
				continue;
			if(card.AvailableTier == tier) {
				var prefabToUse = card.CardType == CardType.Spell ? spellCardUIPrefab : warriorCardUIPrefab;
				var newUI = Instantiate<DeckBuildingCardUI>(prefabToUse,cardUIContainer);
				newUI.Awake();
				newUI.transform.localScale = Vector3.one;
				newUI.Initialize(pmc, card, GameMaster.instance.BattleRuleset.GetCardRule(card.CardId), 0, DeckBuildingCardUI.DisplayLocation.TierUI);
				cards.Add(newUI);
				comingSoonCards.Add(newUI);
				newUI.MarkCardComingSoon();
				newUI.DoComingSoonUpdate(k);

				// This overrides the TierUI location that Initialize was given two lines earlier.
				newUI.displayLocation = DeckBuildingCardUI.DisplayLocation.ComingSoon;
			}
		}

		// With no entries at all, the card container is hidden.
		if(cards.Count == 0)
			cardUIContainer.gameObject.SetActive(false);


		prestigeChestRewardBackground.SetActive(prestigeTier);
		prestigeBannerLabel.transform.parent.gameObject.SetActive(prestigeTier);
		if(prestigeTier) {
			int displayTier = tier - 9;
			prestigeBannerLabel.text = ScriptLocalization.Get(string.Format("PrestigeTier_{0}", displayTier));
			prestigeChestReward = SpriteManager.instance.ReplaceChestUI(GameMaster.instance.MetaRuleset.GetChestIDByName("Prestige"),displayTier, prestigeChestReward);
			// The prestige chest stays colored only when this is the current season's best tier
			// and no tier-change animation is running.
			if(tier != pmc.player.PlayerProgress.CurrentSeasonBestTier || (tier == pmc.player.PlayerProgress.CurrentSeasonBestTier && doingTierChangeAnim)) {
				prestigeChestReward.SetGrayscale(true);
			}

			// Battle chest ids are taken as consecutive after GuardianBattle3. For example, tier
			// 11 gives displayTier 2, which gives the GuardianBattle3 id plus 2.
			int battleChestId = GameMaster.instance.MetaRuleset.GetChestIDByName("GuardianBattle3") + displayTier;
			prestigeBattleReward = SpriteManager.instance.ReplaceChestUI(battleChestId, displayTier, prestigeBattleReward);
			if(tier > pmc.player.PlayerProgress.Tier || (tier == pmc.player.PlayerProgress.Tier && doingTierChangeAnim)) {
				prestigeBattleReward.SetGrayscale(true);
			}
			var bonusCardAwards = ruleset.GetChestById(battleChestId).BonusCardAwards;
			// Every slot is cleared first and then filled in award order. The award count must not
			// exceed bonusCards.Length, or the indexing throws.
			foreach(var bonusCard in bonusCards){
				bonusCard.SetEmpty();
			}
			for(int j=0; j<bonusCardAwards.Count; j++) {
				var bonusAward = bonusCardAwards[j];
				bonusCards[j].Initialize(bonusAward.CardId,bonusAward.CardQuantity, bonusAward.IntChance);
			}
			// Tier 9 gives 1 and tier 10 gives 2.
			dropRateSlider.value = (tier - 9 + 1);
		}

		// Tiers above the player's tier are shown greyed.
		if(tier > playerTier) {
			SetGrayscale(pmc,true);
		} else {
			SetGrayscale(pmc,false);
		}

		// Clearing the material restores the normal look of the season reward background, but only
		// on the season-best tier.
		if(tier == pmc.player.PlayerProgress.CurrentSeasonBestTier){
			seasonRewardBG.material = null;
		}

		// The intro runs only without a tier-change animation. The banner starts 250 below rest,
		// overshoots to 60 above in 70% of the duration, then settles in the remaining 30%. The
		// points fade is joined, so it plays during the settle step.
		if(!doingTierChangeAnim) {
			battlefieldRect.anchoredPosition = new Vector2(0, battlefieldPosY - 250);
			tierCardAnimation = DOTween.Sequence()
				.SetDelay(tierIconIntroDelay)
				.OnComplete(() => {
					tierUISequenceComplete = true;
				});
			var battleFieldtweener = battlefieldRect.DOAnchorPosY(battlefieldPosY + 60, tierIconIntroDuration*0.7f).SetEase(Ease.OutCubic);
			tierCardAnimation.Append(battleFieldtweener);
			var battleFieldtweener2 = battlefieldRect.DOAnchorPosY(battlefieldPosY, tierIconIntroDuration*0.3f).SetEase(Ease.InCubic);
			tierCardAnimation.Append(battleFieldtweener2);

			victoryPointsAlpha.alpha = 0;
			var vpFader = victoryPointsAlpha.DOFade(1.0f, 0.2f);
			tierCardAnimation.Join(vpFader);


			// The shine sweep from -280 to 280 is appended after the banner steps, and only on the
			// player's current tier.
			if(tier == playerTier) {
				iconShine.gameObject.SetActive(true);
				iconShine.anchoredPosition = new Vector2(-280,0);
				var iconShineAction = iconShine.DOAnchorPosX(280, 0.5f);
				tierCardAnimation.Append(iconShineAction);
			}

			tierCardAnimation.Play();
			AnimateCardsUp();
		}
	}
	/// <summary>
	/// Each card starts 250 below and rises with a delay staggered in groups of four. For example,
	/// index 5 waits (5%4)*0.05 = 0.05 plus tierIconIntroDelay.
	/// </summary>
	public void AnimateCardsUp(){
		for(var i=0; i<cards.Count; i++) {
			cards[i].contentRoot.anchoredPosition = new Vector2(0, -250);
			float timer = (i%4)*0.05f+tierIconIntroDelay;
			cards[i].contentRoot
				.DOAnchorPosY(0, 0.6f)
				.SetDelay(timer)
				.SetEase(Ease.OutBack);
		}
	}
	/// <summary>
	/// Cards still in the upcoming pile are skipped, so their coming-soon look is kept. skipCards
	/// changes only the images. Grey uses the deck builder's grayscale material, and null restores
	/// the default.
	/// </summary>
	public void SetGrayscale(PlayerModelCoordinator pmc, bool isGray, bool skipCards = false) {
		var cardsInPile = Card.GetUpcomingCards(GameMaster.instance.MetaRuleset, GameMaster.instance.ClientTimeUTC());
		if(isGray) {
			if(!skipCards)
				foreach(var card in cards) {
					if(cardsInPile.Contains(card.cardId))
						continue;
					card.MarkCardUnfound();
				}
			foreach(var imageIterator in imagesToGreyscale)
				imageIterator.material = pmc.mainMenu.deckBuilder.grayscaleMaterial;
		} else {
			if(!skipCards)
				foreach(var card in cards) {
					if(cardsInPile.Contains(card.cardId))
						continue;
					card.MarkCardFound();
				}
			foreach(var imageIterator in imagesToGreyscale)
				imageIterator.material = null;
		}
	}
	/// <summary>
	/// Each press handler returns early if GameMaster, its pmc or mainMenu is missing. The chest
	/// index passed is tier minus 9, the same offset used in Initialize.
	/// </summary>
	public void OnChestPress() {
		if(GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.mainMenu == null)
			return;
		var pmc = GameMaster.instance.pmc;
		pmc.mainMenu.unlockChestPopup.Show(pmc,ScriptLocalization.Get("Prestige_Name"),GameMaster.instance.MetaRuleset.GetChestIDByName("Prestige"),tier - 9, int.MaxValue);
	}
	public void OnBattleChestInfoPress() {
		if(GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.mainMenu == null)
			return;
		GameMaster.instance.pmc.mainMenu.tierUI.ShowPrestigeBattleChestInfo();
	}
	public void OnBattleChestPress() {
		if(GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.mainMenu == null)
			return;
		var pmc = GameMaster.instance.pmc;
		int displayTier = tier - 9;
		// The battle chest id is computed the same way as in Initialize, so the popup matches the
		// chest shown.
		int battleChestId = GameMaster.instance.MetaRuleset.GetChestIDByName("GuardianBattle3") + displayTier;

		pmc.mainMenu.unlockChestPopup.Show(pmc,ScriptLocalization.Get(string.Format("{0}_Name",GameMaster.instance.MetaRuleset.GetChestById(battleChestId).ChestName)), battleChestId,tier - 9, int.MaxValue);
	}

	/// <summary>
	/// The intro sequence is killed only after it has finished. A sequence still running is left
	/// alone.
	/// </summary>
	public void Disable() {
		if(!tierUISequenceComplete)
			return;
		if(tierCardAnimation != null) {
			tierCardAnimation.Kill();
			tierCardAnimation = null;
		}
	}

	void Update(){
		// Refreshes run every 60 seconds, or 1 second later if any card's DoComingSoonUpdate
		// returns true.
		if(Time.time > nextComingSoonUpdate){
			nextComingSoonUpdate = Time.time + 60;

			var removeCards = new List<DeckBuildingCardUI>();
			for(var upcomingCardIndex = 0; upcomingCardIndex<upcomingCards.Count; ++upcomingCardIndex){
				for(int j=0; j<comingSoonCards.Count; j++) {
					var card = comingSoonCards[j];
					var upcomingCardId = upcomingCards.IndexOf(card.cardId);
					// A card that is no longer coming soon is queued for conversion. Otherwise its
					// index in upcomingCards drives its countdown update.
					if(!SharedConstants.CardComingSoon(card.cardId, GameMaster.instance.MetaRuleset.GetCardRule(card.cardId),GameMaster.instance.ClientTimeUTC())){
						removeCards.Add(card);
					}else if(card.DoComingSoonUpdate(upcomingCardId)){
						nextComingSoonUpdate = Time.time + 1;
					}
				}
			}
			// Conversion happens after the scan, so the lists are not changed while being
			// iterated. Each queued card is re-initialized as a normal TierUI entry.
			for(int k=0; k<removeCards.Count; k++) {
				var removeCard = removeCards[k];
				removeCard.Initialize(GameMaster.instance.pmc, GameMaster.instance.MetaRuleset.GetCardRule(removeCard.cardId), GameMaster.instance.BattleRuleset.GetCardRule(removeCard.cardId), 0, DeckBuildingCardUI.DisplayLocation.TierUI);
				if(!GameMaster.instance.pmc.player.PlayerProgress.HasCard(removeCard.cardId))
					removeCard.MarkCardUnfound();
				// Remove returns true only the first time, so the release popup shows once per
				// card even if the card was queued more than once.
				if(upcomingCards.Remove(removeCard.cardId))
					CardReleasePopup.instance.Show(removeCard.cardId);
			}
		}
	}

}
