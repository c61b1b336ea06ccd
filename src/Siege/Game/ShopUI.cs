/*
 * Drives the shop screen: it fills daily deal cards, gold packs, gem packs, chests, discount tags
 * and the tier bundle panel from the player's StoreContents and the MetaRuleset, and it turns
 * button presses into web requests or in-app purchases. Initialize must run first because it
 * stores the PlayerModelCoordinator that nearly every method reads, and it performs the first
 * RefreshShopContents. Deal cards move through DealAnimState: they are hidden when a new rotation
 * is seen, animated in by DoDealAnimations after a scroll finishes or a refresh arrives, then set
 * to normal. Update counts down to the next rotation once per unscaled second, hides the deals in
 * the last three seconds and requests new contents once the time has passed. Real-money prices
 * come from a cached dictionary filled by the IAP callback registered in Awake.
 */
#pragma warning disable 0219
#pragma warning disable 0649
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine.EventSystems;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// HIDDEN means the deal cards sit at zero scale waiting to animate in, ANIMATING covers the
	/// DoDealAnimations sequence, and NORMAL is the settled full-scale state.
	/// </summary>
	public enum DealAnimState { HIDDEN, NORMAL, ANIMATING }
	
	/// <summary>
	/// The last instance to run Awake is published through the static instance field; the rest of
	/// the shop reaches this object through it.
	/// </summary>
	public class ShopUI : MonoBehaviour 
	{
		/// <summary>
		/// Duration in seconds used by every scroll tween in this class, not only the gem scroll.
		/// </summary>
		public const float gemScrollDuration = 0.5f;
		
		public static ShopUI instance;
		/// <summary>
		/// Set in Initialize and null before that; most methods dereference it without a check, so
		/// they must not run before Initialize.
		/// </summary>
		PlayerModelCoordinator pmc;
        /// <summary>
        /// Becomes true when the popup scale-in tween starts playing and false in ClosePopup;
        /// PopupCard plays the scale-in only while it is false, so re-showing an open popup does
        /// not shrink and regrow it.
        /// </summary>
        public bool isPopUpOpen {
        	get;
        	set;
        }

        /// <summary>
        /// Rebuilt on every OpenChestPopup and killed by ResetUI.
        /// </summary>
        public DG.Tweening.Sequence chestPurchaseSequence {
        	get;
        	set;
        }
        
		[Header("Base Refs")]
		public Canvas canvas;
		public RectTransform goldContainer;
		public RectTransform gemsContainer;
		public RectTransform chestContainer;
		public RectTransform cardContainer;

		/// <summary>
		/// The four UI arrays are filled by index from the matching rule lists; when a rules list
		/// is longer than its array, the extra entries are skipped.
		/// </summary>
		public GoldUIItem[] goldUIItems;
		public GemUIItem[] gemUIItems;
		public ChestUIItem[] chestUIItems;
		public ShopCardUI[] shopCardUIs;
		
		public Material grayscaleMaterial;
		
		public TextMeshProUGUI shopResetTimer;
        public TextMeshProUGUI shopResetLabel;
        public RectTransform scrollerTransform;
		public ShopChestPopup chestPopup;
		public RectTransform chestPopupRect;
		
		public CanvasGroup newCardBG;

        [Header("Popup")]
        public PopupHandler buyCardPopup;
        public ShopCardUI shopPopupCard;
        public Button buyCardButton;
        public Transform buyCardPopupScaler;
        public RectTransform popUpCardXPRect; 
        
        public PurchaseCoinsPopup purchaseCoinsPopup;
		
		/// <summary>
		/// Indexed by deal slot in step with shopCardUIs; UpdateCardContents expects at least six
		/// entries in each.
		/// </summary>
		public GameObject[] locksprites;
		public TextMeshProUGUI[] lockTexts;

		[Header("Animation")]
        public ParticleSystem[] newCardEffects;

        [Header("Settings")]
        public Color canAffordColor;
        public Color cantAffordColor;
        public Color normalDealColor;
        public Color freeDealColor;
        
        [Header("Animation Settings")]        
        public float cardPreFlipDuration;
        public float cardFlipDuration;
        public float cardFlipOffset;
        public float cardFaceDownScale;
        public float cardFaceDownOffsetY;
        public AnimationCurve chestPosAnimCurve;
        public AnimationCurve chestRotAnimCurve;
        public AnimationCurve chestScaleAnimCurve;
        public AnimationCurve chestScaleYAnimCurve;
        public AnimationCurve chestScaleXAnimCurve;
        public AnimationCurve popUpCardScaleCurve;
        public AnimationCurve popUpCardAlphaCurve;
        public AnimationCurve popUpCardNewMoveXCurve;
        public AnimationCurve popUpCardNewMoveYCurve;
        public AnimationCurve popUpCardNewScaleCurve;
        public AnimationCurve popUpCardNewAlphaCurve;
        public AnimationCurve scaleInAnimCurve;
		public AnimationCurve slotMachineReelCurve;
               
        public float popUpCardMoveDuration;
        public float popUpCardNewMoveDuration;
        public Vector2 popUpCardMovePos;

        public float scaleInDuration;
        public float fadeInDuration;

        /// <summary>
        /// Spawned popup card objects; ClosePopup and RemovePopUpCard kill their move tweens and
        /// destroy their GameObjects.
        /// </summary>
        List<PopUpCard> popUpCards = new List<PopUpCard>();
		Tweener popUpXPPunch;
		Tweener popUpXPFlash;
        bool popUpCanUpgrade = false;
        bool forcePopUpUpgrade = false;
        /// <summary>
        /// While either animating flag is set, PopupCard leaves the card contents and the
        /// background fade alone; only ClosePopup clears them here.
        /// </summary>
        bool popUpCountAnimating = false;
        bool popUpNewAnimating = false;
        bool popUpIsNew = false;
        int popUpDisplayLevel;
        int currentPopUpCount;
		/// <summary>
		/// Set by Update when it sends a store fetch, so only one fetch is in flight; cleared in
		/// RefreshShopContents once the new contents arrive while the deals are hidden.
		/// </summary>
		bool doingRefresh;

        [Header("Special Offer")]
        public static string GoStoreLastOffer;
        public SpecialOfferCarouselUI specialOfferCarouselA;
        public SpecialOfferCarouselUI specialOfferCarouselB;

        [Header("Audio")]
		public string addCardSound;
        public string upgradeAvailableSound;
        public string flipCardFaceDownSound;
        public string flipCardFaceUpSound;
        public string flipCardOverSound;

        /// <summary>
        /// Slot index of the deal shown in the buy popup, or -1 when no popup is open; PopupCard,
        /// PurchaseSlot and the info methods all index DailyDeals with it.
        /// </summary>
        int nowShowing = -1;

        private StoreContents shopContents;
        bool cardRefreshPending = false;

        /// <summary>
        /// Starts hidden, so the first OnScrollToComplete animates the cards in unless Initialize
        /// sets them to normal.
        /// </summary>
        DealAnimState dealAnimState = DealAnimState.HIDDEN;

        /// <summary>
        /// Registers for IAP price delivery before anything else runs; OnDestroy removes the
        /// handler. GameMaster.instance must already exist here.
        /// </summary>
        private void Awake() {
            GameMaster.instance.iapInitializedCallbacks += this.GotIAPPrices;
            instance = this;
        }

        /// <summary>
        /// In offline mode it returns before storing contents, so shopContents stays null and
        /// Update does nothing for the whole session.
        /// </summary>
        public void Initialize(PlayerModelCoordinator coordinator) {
			pmc = coordinator;
			if( GameMaster.instance.offlineMode ) {
				return;
			}

			for( int i=0; i < shopCardUIs.Length; i++ ) {
				shopCardUIs[i].cardUI.SetPMC(coordinator);
			}
			shopPopupCard.cardUI.SetPMC(coordinator);
			// Resets popup state and sets nowShowing to -1, so the refresh that follows does not
			// reopen a popup.
			ClosePopup();
			
			RefreshShopContents(pmc.player.StoreContents, pmc.player.StoreDealState, false);

            // Set the deals to hide if this is the first time opening the shop on a new rotation, otherwise set them to be shown normally.
            int animRotationValue = PlayerPrefs.GetInt("StoreAnimationRotation",0);
			// Example: if PlayerPrefs holds 4 and the store is on rotation 5, the cards are hidden
			// and will animate in; DoDealAnimations then stores 5, so later opens during rotation
			// 5 show them at once.
			if (animRotationValue != shopContents.RotationCount) {
                SetDealsHidden();
            } else {
                SetDealsNormal();
            }
        }

		/// <summary>
		/// GameMaster may already be destroyed during teardown, so the handler is removed only if
		/// it still exists.
		/// </summary>
		void OnDestroy(){
			if(null != GameMaster.instance) {
				GameMaster.instance.iapInitializedCallbacks -= this.GotIAPPrices;
			}
		}

		/// <summary>
		/// Reveals special offers that were queued while scrolling, skipping any carousel whose
		/// container is already active, and starts the deal animation if the cards are still
		/// hidden.
		/// </summary>
		public void OnScrollToComplete(){
			if(specialOfferCarouselA.showSpecialOfferPending && specialOfferCarouselA.specialOfferContainer.activeInHierarchy == false){
				specialOfferCarouselA.ShowSpecialOffer();
			}

			if(specialOfferCarouselB.showSpecialOfferPending && specialOfferCarouselB.specialOfferContainer.activeInHierarchy == false){
				specialOfferCarouselB.ShowSpecialOffer();
			}
            if (dealAnimState == DealAnimState.HIDDEN) {
                DoDealAnimations();
            }
		}


        /// <summary>
        /// Rebuilds every shop section from the given contents and stores them in shopContents for
        /// the popup, timer and purchase methods. Discounts, however, are read from
        /// pmc.player.StoreContents rather than the contents argument. Gems and the tier bundle are
        /// shown only when YellowSun is 0.
        /// </summary>
        public void RefreshShopContents(StoreContents contents, PlayerStoreDealState dealState, bool contentsAreNew){
			if( GameMaster.instance.offlineMode ) {
				return;
			}

			shopContents = contents;
            MetaRuleset rules = GameMaster.instance.MetaRuleset;
            UpdateCardContents(contents);
            UpdateSpecialOffer();
            
			for( int i=0; i < rules.StoreRules.GoldItems.Count; i++ ) {
                GoldStoreItemRule item = rules.StoreRules.GoldItems[i];
                if( goldUIItems.Length < i+1 ) { break; }
                GoldUIItem gui = goldUIItems[i];

                gui.gemCostText.text = item.GemCost.ToString("N0");
                gui.goldAmountText.text = item.GoldAmount.ToString("N0");
				gui.gemCostText.color = ( !pmc.player.PlayerProgress.CanAfforGold(item) ? cantAffordColor : canAffordColor );
				gui.goldNameText.text = I2.Loc.ScriptLocalization.Get(item.GoldId + "_Name");
                // The sprite index is clamped to the last sprite; with 3 sprites, item 5 uses
                // index 2.
                gui.goldImage.sprite = SpriteManager.instance.goldPackageSprites[Mathf.Min(i,SpriteManager.instance.goldPackageSprites.Count-1)];

                // Discounts are keyed by the gold id as a string and hold a percentage; when the
                // id has no entry, the discount section keeps whatever active state it already
                // had.
                if(pmc.player.StoreContents.GoldDiscounts.ContainsKey(item.GoldId.ToString())){
                    if(pmc.player.StoreContents.GoldDiscounts[item.GoldId.ToString()] > 0){
                        gui.discountSection.SetActive(true);
                        // The value shown is the cost divided by the percentage over 100: a cost
                        // of 100 with a discount of 50 shows 200, and 25 shows 400.
                        float val = ((float)item.GemCost)/(((float)pmc.player.StoreContents.GoldDiscounts[item.GoldId.ToString()])/100f);
                        gui.discountText.text = val.ToString("N0");
                    }else{
                        gui.discountSection.SetActive(false);
                    }
                }
			}

			// The gem pack section is visible only when YellowSun is 0; the IAP ids stored on each
			// item are later used by UpdateIAPPrices to look up prices.
			if(contents.YellowSun == 0){
				gemsContainer.gameObject.SetActive(true);
                for (int i = 0; i < rules.StoreRules.GemItems.Count; i++) {
                    IapRule gemItem = rules.StoreRules.GemItems[i];
                    if( gemUIItems.Length < i+1 ) { break; }
                    GemUIItem gui = gemUIItems[i];

                    gui.gemIAPId = gemItem.IAPId;
                    gui.gemID = gemItem.GemId;
                    gui.gemAmountText.text = gemItem.GemAwardAmount.ToString("N0");
                    gui.gemNameText.text = I2.Loc.ScriptLocalization.Get(gemItem.GemId + "_Name");
                    gui.gemImage.sprite = SpriteManager.instance.gemPackageSprites[Mathf.Min(i,SpriteManager.instance.gemPackageSprites.Count-1)];
                }
			}else{
				gemsContainer.gameObject.SetActive(false);
			}
			
            foreach (ChestUIItem cui in chestUIItems){
				// The chest cost comes from PlayerProgress for the current ruleset; it is compared
				// directly with the player's gem balance for the affordability colour.
				int currentCost = pmc.player.PlayerProgress.GetChestCost(rules, cui.chestId);
				cui.chestTierText.text = string.Format(I2.Loc.ScriptLocalization.Get("TierNumber"), pmc.player.CappedDisplayTier());
				// ReplaceChestUI returns the chest visual to use, so the result is assigned back
				// onto the item.
				cui.chestUI = SpriteManager.instance.ReplaceChestUI(cui.chestId,0,cui.chestUI);
				string chestName = GameMaster.instance.MetaRuleset.GetChestById(cui.chestId).ChestName;
				cui.chestNameText.text = I2.Loc.ScriptLocalization.Get(chestName + "_Name");
				cui.gemCostText.text = currentCost.ToString("N0");
				cui.gemCostText.color = ( pmc.player.PlayerProgress.Gems < currentCost ? cantAffordColor : canAffordColor );
				
				if(pmc.player.StoreContents.ChestDiscounts.ContainsKey(chestName)){
                    if(pmc.player.StoreContents.ChestDiscounts[chestName] > 0){
                        cui.discountSection.SetActive(true);
                        // Same formula as the gold discount, keyed by the chest's name instead of
                        // an id: a cost of 60 with 30 shows 200.
                        float val = ((float)currentCost)/(((float)pmc.player.StoreContents.ChestDiscounts[chestName])/100f);
                        cui.discountText.text = val.ToString("N0");
                    }else{
                        cui.discountSection.SetActive(false);
                    }
                }

				cui.chestCountLeft.SetActive(false);
            }
            
            // If a deal popup was open, it is shown again so it reflects the refreshed deal in
            // that slot.
            if( nowShowing != -1 ) {
                PopupCard(nowShowing);
            }
			// Gem buttons stay disabled while a purchase is still outstanding with the IAP
			// manager.
			if( GameMaster.instance.iapManager != null ) {
				SetGemButtonsInteractable( !GameMaster.instance.iapManager.OutstandingPurchaseExists() );
			}
			
			if( !string.IsNullOrEmpty( shopContents.tierBundleOffer ) && contents.YellowSun == 0 ) {
				ShowTierBundlePopup( contents, rules );
			} else {
				tierBundleContainer.SetActive( false );
			}
			// The main menu flag uses the same condition as the panel above: the offer id is
			// non-empty and YellowSun is 0.
			pmc.mainMenu.ShopHasBundleOffer = !string.IsNullOrEmpty( shopContents.tierBundleOffer ) && contents.YellowSun == 0;
			specialOfferCarouselA.OnShopRefresh();
			specialOfferCarouselB.OnShopRefresh();
			pmc.mainMenu.launchCarousel.OnShopRefresh();
			
			UpdateIAPPrices();
			// Update hides the deals in the three seconds before rotation, so a refresh that
			// Update requested normally lands while HIDDEN; that case replays the card entrance
			// and frees Update to fetch again later.
			if(doingRefresh && dealAnimState == DealAnimState.HIDDEN){
				DoDealAnimations();
				doingRefresh = false;
			}
        }

        private void UpdateSpecialOffer() {            
            specialOfferCarouselA.UpdateSpecialOffers(); 
            specialOfferCarouselB.UpdateSpecialOffers();
            pmc.mainMenu.launchCarousel.UpdateSpecialOffers();
        }

        /// <summary>
        /// Keeps the first TierBundleItemsV2 rule whose bundleID matches the offer in the
        /// bundleRule field, which UpdateIAPPrices and OnTierBundlePurchasePress also read.
        /// </summary>
        private void ShowTierBundlePopup( StoreContents contents, MetaRuleset rules ) {
			foreach (var rule in rules.StoreRules.TierBundleItemsV2) {
                if (rule.bundleID == contents.tierBundleOffer) {
                    bundleRule = rule;
                    break;
                }
            }

            if (bundleRule != null) {
                tierBundleValueLabel.text = string.Format("{0}X", bundleRule.ValueAmount);
				// Tier is zero-based in the rule, so 1 is added for display; a Tier of 2 shows as
				// 3.
				tierBundleGemLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("TierBundleGems"),bundleRule.Tier+1);
				tierBundleGoldLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("TierBundleCoins"),bundleRule.Tier+1);
                // The countdown is the time left until the next store rotation; Update later
                // writes the same string into this label.
                tierBundleTimeLabel.text = UIStringUtils.TimeStringForSeconds(contents.NextStoreRotation - GameMaster.instance.ClientTimeUTC(),true,true);
                tierBundleGoldAmt.text = bundleRule.GoldCount.ToString("N0");
                tierBundleGemsAmt.text = bundleRule.GemCount.ToString("N0");
                tierBundleHeaderLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("TierBundleHeader"),bundleRule.Tier+1);
                tierBundleSubheaderLabel.text = contents.isNewOffer ? string.Format(I2.Loc.ScriptLocalization.Get("TierBundleNewDescription"),bundleRule.Tier+1) : string.Format(I2.Loc.ScriptLocalization.Get("TierBundleMissedDescription"),bundleRule.Tier+1);
                tierBundleCurrencyValue.text = GetCachedPrice(bundleRule.BundleStoreId);
                tierBundleTierIcon.sprite = SpriteManager.instance.tierIcons[bundleRule.Tier];
                // The gold icon index is GoldIcon minus 1, clamped to the last sprite; the gem
                // icon uses GemIcon directly with the same clamp.
                tierBundleGoldIcon.sprite = SpriteManager.instance.goldPackageSprites[Mathf.Min((int)bundleRule.GoldIcon-1,SpriteManager.instance.goldPackageSprites.Count-1)];
                tierBundleGemsIcon.sprite = SpriteManager.instance.gemPackageSprites[Mathf.Min((int)bundleRule.GemIcon,SpriteManager.instance.gemPackageSprites.Count-1)];
                tierBundleChest.chestUI = SpriteManager.instance.ReplaceChestUI(bundleRule.Chest,0,tierBundleChest.chestUI);
                tierBundleChest.chestTierText.text = string.Format(I2.Loc.ScriptLocalization.Get("TierNumber"),bundleRule.Tier+1);
                tierBundleChest.chestNameText.text = I2.Loc.ScriptLocalization.Get(rules.GetChestById(bundleRule.Chest).ChestName + "_Name");
                tierBundleContainer.SetActive(true);
            }
        }

        public void SetCardButtonsInteractable( bool enabled ) {
			for( int i=0; i < shopCardUIs.Length; i++ ) {
				shopCardUIs[i].button.interactable = enabled;
			}
		}

        /// <summary>
        /// Lays out exactly six deal slots: a locked deal hides its card and shows the lock sprite
        /// with its unlock level, and an unlocked deal shows the card set up from the deal.
        /// </summary>
        public void UpdateCardContents(StoreContents contents){
            
            if( contents == null ) {
            	Debug.Log("contents = null");
            	return;
            }
            
            for (int i=0; i < 6; ++i ) {
                DailyDeal ddeal = contents.DailyDeals[i];
                if (ddeal.Locked) {
                    shopCardUIs[i].gameObject.SetActive(false);
                    locksprites[i].SetActive(true);
					lockTexts[i].text = string.Format(I2.Loc.ScriptLocalization.Get("UnlocksAtLevel"),ddeal.DisplayUnlockLevel);
				}
				else {
                    shopCardUIs[i].gameObject.SetActive(true);
                    locksprites[i].SetActive(false);
                    shopCardUIs[i].Setup(ddeal);
                }
            }
            
        }

        /// <summary>
        /// Each card is reset to alpha 0 and scale 0, then given its own sequence that waits 0.1 ×
        /// index seconds before fading in over 0.5 s, with a flip sound at the end of the fade and
        /// an OutBack scale to 1. The card sequences are joined so they run side by side and the
        /// delays stagger them: card 3 begins 0.3 s after card 0.
        /// </summary>
        public void DoDealAnimations() {
        	Debug.Log("setting deals animations");
            dealAnimState = DealAnimState.ANIMATING;

            Sequence animSequence = DOTween.Sequence();
            
            for (int i=0; i < shopCardUIs.Length; i++ ) {
                ShopCardUI uic = shopCardUIs[i];
                RectTransform rt = uic.GetComponent<RectTransform>();
                CanvasGroup cg = uic.GetComponent<CanvasGroup>();
                cg.alpha = 0f;
                rt.localScale = Vector3.zero;

                Sequence cardSequence = DOTween.Sequence();
                Tweener canvasTween = cg.DOFade(1f,0.5f).SetEase(Ease.OutCubic);
                Tweener cardTween = rt.DOScale(1f,0.25f).SetEase(Ease.OutBack);

                cardSequence.AppendInterval(0.1f*i);
                cardSequence.Append(canvasTween);
                cardSequence.AppendCallback(() => {
                    AudioManager.instance.PlayUISound(flipCardOverSound,1f);
                });
                cardSequence.Join(cardTween);
                animSequence.Join(cardSequence);
            }
            // Runs after the longest card sequence ends, snapping every card to full scale and
            // moving to NORMAL.
            animSequence.AppendCallback(SetDealsNormal);
            animSequence.Play();
            // Stores the rotation as soon as the animation starts, so Initialize will not hide the
            // deals again for this rotation.
            PlayerPrefs.SetInt("StoreAnimationRotation", shopContents.RotationCount);
        }

        public void SetDealsNormal() {
        	Debug.Log("setting deals normal");
            for (int i=0; i < shopCardUIs.Length; i++ ) {
                ShopCardUI uic = shopCardUIs[i];
                uic.GetComponent<RectTransform>().localScale = Vector3.one;
                uic.GetComponent<Button>().enabled = true;
            }
            dealAnimState = DealAnimState.NORMAL;
        }

        /// <summary>
        /// Disabling the Animator keeps it from overriding the zeroed scale until DoDealAnimations
        /// takes over.
        /// </summary>
        public void SetDealsHidden() {
        	Debug.Log("setting deals hidden");
            for (int i=0; i < shopCardUIs.Length; i++ ) {
                ShopCardUI uic = shopCardUIs[i];
                uic.GetComponent<RectTransform>().localScale = Vector3.zero;
                uic.GetComponent<Animator>().enabled = false;
            }
            dealAnimState = DealAnimState.HIDDEN;
        }
      
		/// <summary>
		/// Marks the Tiny gem pack as free; a later UpdateIAPPrices call overwrites every gem price
		/// label.
		/// </summary>
		public void SetFirstGemOptionFree() {
			foreach( var gui in gemUIItems ) {
				if (gui.gemID == GemId.Tiny) {
					gui.realMoneyCostText.text = I2.Loc.ScriptLocalization.Get("Free");
				}
			}
		}

		/// <summary>
		/// Writes a price label for each gem pack and for the tier bundle if one was found. In
		/// debug purchase mode it shows a debug label instead of a price.
		/// </summary>
		public void UpdateIAPPrices() {
            foreach( var gui in gemUIItems ) {
				gui.realMoneyCostText.text = GameMaster.instance.DebugGemPurchase ? "Debug: FREE!" : GetCachedPrice( gui.gemIAPId );
            }
            if (bundleRule != null) {
                tierBundleCurrencyValue.text = GameMaster.instance.DebugGemPurchase ? "Debug: FREE!" : GetCachedPrice(bundleRule.BundleStoreId);
            }
			// This call runs after the loop, so any button disabling done by GetCachedPrice inside
			// the loop is replaced by the outstanding-purchase check.
			SetGemButtonsInteractable( !GameMaster.instance.iapManager.OutstandingPurchaseExists() );
		}
		/// <summary>
		/// Taken from GameMaster.gemStorePrices on first use or replaced whenever GotIAPPrices
		/// fires.
		/// </summary>
		Dictionary<string,string> cachedPrices;

        /// <summary>
        /// When the cache is missing or lacks the id, every gem label is set to Unavailable and all
        /// gem buttons are disabled. Inside UpdateIAPPrices, later iterations then write their own
        /// labels over that.
        /// </summary>
        private string GetCachedPrice(string iapId)
        {
			if( null == cachedPrices) {
				cachedPrices = GameMaster.instance.gemStorePrices;
			}
            
            if (null == cachedPrices || !cachedPrices.ContainsKey(iapId))
            {
				UpdateGemPricesUnavailable();
                return I2.Loc.ScriptLocalization.Get("Unavailable");
            }

            return cachedPrices[iapId];
        }
        
        /// <summary>
        /// In debug purchase mode the labels and buttons are left untouched.
        /// </summary>
        public void UpdateGemPricesUnavailable()
        {
			if( GameMaster.instance.DebugGemPurchase ) {
				return;
			}

            foreach( var gui in gemUIItems ) {
                gui.realMoneyCostText.text = I2.Loc.ScriptLocalization.Get("Unavailable");
            }
			SetGemButtonsInteractable( false );
        }

        public void GotIAPPrices(Dictionary <string,string> iapPrices) {
			cachedPrices = iapPrices;
			UpdateIAPPrices();
        }
       
        /// <summary>
        /// Unlike the other scroll methods, this target is not clamped to the scrollable range and
        /// it does not reveal pending special offers on completion.
        /// </summary>
        public void ScrollToGems(){
            ClosePopup();
            chestPopup.Hide();
            scrollerTransform.DOAnchorPos(new Vector2( 0f, -gemsContainer.anchoredPosition.y), gemScrollDuration);
        }

		/// <summary>
		/// maxScroll is the content height minus the viewport height; the target is the smaller of
		/// that and the negated container offset. Example: content 3000, viewport 1200 gives 1800,
		/// and a gem container at y = -2500 scrolls to 1800 instead of 2500.
		/// </summary>
		public void ScrollToGemsSlow(){
			RectTransform scrollContainer = scrollerTransform.parent.GetComponent<RectTransform>();
			float maxScroll = scrollerTransform.sizeDelta.y - scrollContainer.rect.height;
			
            ClosePopup();
            chestPopup.Hide();
			// Once the scroll finishes, queued special offers are revealed, the same way
			// OnScrollToComplete does it, but the deal animation is not triggered.
			scrollerTransform.DOAnchorPos(new Vector2( 0f, System.Math.Min(-gemsContainer.anchoredPosition.y,maxScroll)), gemScrollDuration).OnComplete(()=>{
				if(specialOfferCarouselA.showSpecialOfferPending && specialOfferCarouselA.specialOfferContainer.activeInHierarchy == false){
					specialOfferCarouselA.ShowSpecialOffer();
				}
	
				if(specialOfferCarouselB.showSpecialOfferPending && specialOfferCarouselB.specialOfferContainer.activeInHierarchy == false){
					specialOfferCarouselB.ShowSpecialOffer();
				}
			});
		}
        
        /// <summary>
        /// Same clamped scroll as ScrollToGemsSlow, aimed at the gold section.
        /// </summary>
        public void ScrollToGold(){
   			RectTransform scrollContainer = scrollerTransform.parent.GetComponent<RectTransform>();
			float maxScroll = scrollerTransform.sizeDelta.y - scrollContainer.rect.height;
			
            ClosePopup();
            chestPopup.Hide();
			scrollerTransform.DOAnchorPos(new Vector2( 0f, System.Math.Min(-goldContainer.anchoredPosition.y,maxScroll)), gemScrollDuration).OnComplete(()=>{
				if(specialOfferCarouselA.showSpecialOfferPending && specialOfferCarouselA.specialOfferContainer.activeInHierarchy == false){
					specialOfferCarouselA.ShowSpecialOffer();
				}
	
				if(specialOfferCarouselB.showSpecialOfferPending && specialOfferCarouselB.specialOfferContainer.activeInHierarchy == false){
					specialOfferCarouselB.ShowSpecialOffer();
				}
			});
        }

        /// <summary>
        /// Scrolls back to the top with no clamp needed, then reveals any queued special offers.
        /// </summary>
        public void ScrollToTop(){
            ClosePopup();
            chestPopup.Hide();
            scrollerTransform.DOAnchorPos(new Vector2( 0f, 0f), gemScrollDuration).OnComplete(()=>{
				if(specialOfferCarouselA.showSpecialOfferPending && specialOfferCarouselA.specialOfferContainer.activeInHierarchy == false){
					specialOfferCarouselA.ShowSpecialOffer();
				}
	
				if(specialOfferCarouselB.showSpecialOfferPending && specialOfferCarouselB.specialOfferContainer.activeInHierarchy == false){
					specialOfferCarouselB.ShowSpecialOffer();
				}
			});
        }

        /// <summary>
        /// Same clamped scroll, aimed at the chest section.
        /// </summary>
        public void ScrollToChests(){
			RectTransform scrollContainer = scrollerTransform.parent.GetComponent<RectTransform>();
			float maxScroll = scrollerTransform.sizeDelta.y - scrollContainer.rect.height;
			
            ClosePopup();
            chestPopup.Hide();
			scrollerTransform.DOAnchorPos(new Vector2( 0f, System.Math.Min(-chestContainer.anchoredPosition.y,maxScroll)), gemScrollDuration).OnComplete(()=>{
				if(specialOfferCarouselA.showSpecialOfferPending && specialOfferCarouselA.specialOfferContainer.activeInHierarchy == false){
					specialOfferCarouselA.ShowSpecialOffer();
				}
	
				if(specialOfferCarouselB.showSpecialOfferPending && specialOfferCarouselB.specialOfferContainer.activeInHierarchy == false){
					specialOfferCarouselB.ShowSpecialOffer();
				}
			});
        }

        /// <summary>
        /// Same clamped scroll, aimed at the daily deal cards.
        /// </summary>
        public void ScrollToDeals(){
			RectTransform scrollContainer = scrollerTransform.parent.GetComponent<RectTransform>();
			float maxScroll = scrollerTransform.sizeDelta.y - scrollContainer.rect.height;
			
            ClosePopup();
            chestPopup.Hide();
			scrollerTransform.DOAnchorPos(new Vector2( 0f, System.Math.Min(-cardContainer.anchoredPosition.y,maxScroll)), gemScrollDuration).OnComplete(()=>{
				if(specialOfferCarouselA.showSpecialOfferPending && specialOfferCarouselA.specialOfferContainer.activeInHierarchy == false){
					specialOfferCarouselA.ShowSpecialOffer();
				}
	
				if(specialOfferCarouselB.showSpecialOfferPending && specialOfferCarouselB.specialOfferContainer.activeInHierarchy == false){
					specialOfferCarouselB.ShowSpecialOffer();
				}
			});
        }

        public void ScrollToDealsDelayed(){
			StartCoroutine(ScrollDelayForSeconds(1f,ScrollToDeals));
        }

		/// <summary>
		/// Waits in real time, so the delay still runs while Time.timeScale is 0.
		/// </summary>
		public IEnumerator ScrollDelayForSeconds(float seconds, System.Action scrollAction){
			yield return new WaitForSecondsRealtime(seconds);
			scrollAction();               
		}

        /// <summary>
        /// Opens or refreshes the buy popup for a deal slot. The buy button is hidden for deals
        /// already purchased. The XP bar is hidden for currency, chest and rune deals, and for
        /// mystery cards until they have been bought.
        /// </summary>
        public void PopupCard(int slot) {
            nowShowing = slot;
            DailyDeal deal = shopContents.DailyDeals[nowShowing];
            buyCardPopup.Show();
            
            if( !isPopUpOpen ) {
                // Only a closed popup starts at half scale; OnPlay sets isPopUpOpen so later calls
                // skip this scale-in.
                buyCardPopupScaler.localScale = new Vector3(0.5f,0.5f,0.5f);
                buyCardPopupScaler.DOScale( 1f, scaleInDuration).SetEase(scaleInAnimCurve).OnPlay(()=>{isPopUpOpen=true;});
            }
            
            if( !(popUpCountAnimating || popUpNewAnimating) ) {
                shopPopupCard.Setup(deal);
                shopPopupCard.RefreshUI();
                UpdateCardPopUpStatus();
			}
            
            if( !(popUpCountAnimating || popUpNewAnimating) ) {
                newCardBG.DOFade(0.75f, fadeInDuration).SetEase(Ease.OutCubic);
            }
            
            buyCardButton.gameObject.SetActive(true);
            if( deal.Purchased ) {
                buyCardButton.gameObject.SetActive(false);
            }
            
			popUpCardXPRect.gameObject.SetActive(true);
            switch( deal.DealType ) {
            	case DailyDealType.Dust:
            	case DailyDealType.Gems:
            	case DailyDealType.Gold:
            	case DailyDealType.Chest:
            	case DailyDealType.Runes:
                	popUpCardXPRect.gameObject.SetActive(false);
                	break;
                case DailyDealType.MysteryCard:
                	if( !deal.Purchased ) {
                    	popUpCardXPRect.gameObject.SetActive(false);
                    }
                	break;
            }
        }

        /// <summary>
        /// Reads the player's copy of the deal's card. If one is owned, its level and quantity are
        /// recorded; otherwise the card is flagged as new and the level and count keep their
        /// previous values.
        /// </summary>
        public void UpdateCardPopUpStatus() {
            DailyDeal deal = shopContents.DailyDeals[nowShowing];
            int cardId = deal.CardId;
            Card card = null;
            if( pmc != null && pmc.player != null ) {
            	card = pmc.player.GetCardById(cardId,false);
            }
            
            if( card != null ) {
                popUpIsNew = false;
                popUpDisplayLevel = card.DisplayLevel();
                currentPopUpCount = card.Quantity;
            }
            else {
                popUpIsNew = true;
            }
            forcePopUpUpgrade = false;
        }

        /// <summary>
        /// Mystery cards show no info. A chest opens the unlock-chest popup at the player's current
        /// tier, and currency, universal-card and rune deals do nothing; every other type shows
        /// card info.
        /// </summary>
        public void PopupInfo() {
        	DailyDeal deal = shopContents.DailyDeals[nowShowing];
        	if( deal.DealType == DailyDealType.MysteryCard ) {
        		return;
        	}
        	
            switch( deal.DealType ) {
                case DailyDealType.Chest:
                    var rule = GameMaster.instance.MetaRuleset.GetChestById(deal.ChestId);
                    GameMaster.instance.pmc.mainMenu.unlockChestPopup.Show(GameMaster.instance.pmc, I2.Loc.ScriptLocalization.Get(rule.ChestName + "_Name"),deal.ChestId, GameMaster.instance.pmc.player.PlayerProgress.Tier,0,false,false,null,null,null);
                    break;
                case DailyDealType.Gold:
                case DailyDealType.Gems:
                case DailyDealType.Dust:
                case DailyDealType.UniversalCard:
                case DailyDealType.Runes:
                    break;
                default:
                    InfoForCard( nowShowing );
                    break;
            }
        }

        /// <summary>
        /// Builds a public card for the info panel with level 0 when the player does not own the
        /// card; the second argument tells the panel whether it is owned.
        /// </summary>
        public void InfoForCard( int slot ) {
            DailyDeal deal = shopContents.DailyDeals[slot];
            int cardId = deal.CardId;
            Card card = pmc.player.GetCardById(cardId, false);
			PublicCard pcard = new PublicCard { CardId = cardId };
			if( null != card ) {
				pcard.Level = card.Level;
			} else {
				pcard.Level = 0;
			}
			pmc.mainMenu.infoPanel.InitializeCardUI( pcard, null != card );
        }
        
        /// <summary>
        /// Kill(false) stops each popup card tween without jumping it to its end state before the
        /// object is destroyed. The background is hidden by disabling its Canvas.
        /// </summary>
        public void ClosePopup() {
            for( int i=0; i < popUpCards.Count; ++i ) {
                popUpCards[i].moveSequence.Kill( false );
                Destroy(popUpCards[i].go);
            }
            popUpCards.Clear();
            popUpCountAnimating = false;
            popUpNewAnimating = false;
            popUpIsNew = false;
            isPopUpOpen = false;
            nowShowing = -1;
            buyCardPopup.Hide();
            newCardBG.GetComponent<Canvas>().enabled = false;
        }

        /// <summary>
        /// The special offer carousels are updated every frame, but the shop timer logic runs at
        /// most once per unscaled second, gated by nextShopTimerUpdate. During a tutorial the timer
        /// is blanked and nothing else in Update runs.
        /// </summary>
        public void Update() {
            // Can be null when game is closed and deleted
            if (GameMaster.instance != null && shopContents != null) {
				if( GameMaster.instance.offlineMode ) {
					return;
				}

				if( null != pmc && null != pmc.player && pmc.player.currentActiveTutorial != Tutorial.None ) {
					shopResetTimer.text = string.Empty;
		            shopResetLabel.gameObject.SetActive(false);
					return;
				}

	            shopResetLabel.gameObject.SetActive(true);
	            specialOfferCarouselA.UIUpdate();
	            specialOfferCarouselB.UIUpdate();
	            pmc.mainMenu.launchCarousel.UIUpdate();
	            TimeSpan timeRemaining = shopContents.NextStoreRotation - GameMaster.instance.ClientTimeUTC();

	            if(Time.unscaledTime > nextShopTimerUpdate){
			        // Once rotation time has passed, a single fetch is sent (doingRefresh blocks
			        // repeats) and the timer holds at 0s until RefreshShopContents receives new
			        // contents.
			        if (timeRemaining < TimeSpan.Zero) {
			            if (!doingRefresh) {
			                var fetchStoreReq = new FetchStoreContentsWebRequest();
			                fetchStoreReq.Send();
			                doingRefresh = true;
			            }
						
						if(canvas.enabled){
							shopResetTimer.text = "0s";
				        }
			        }
			        else {
						// Start hiding the cards 3 seconds before store rotates
					    if (timeRemaining < TimeSpan.FromSeconds(3) && timeRemaining > TimeSpan.Zero) {
							// Example: 2.4 s remaining falls in this window, so the cards shrink
							// to zero and any open popup is closed before the deals change.
							SetDealsHidden();
							nowShowing = -1;
							cardRefreshPending = true;
							ClosePopup();
						}
						else {
							if( cardRefreshPending ) {
								cardRefreshPending = false;
							}
						}
									
						if(canvas.enabled){
							string time = UIStringUtils.TimeStringForSeconds(shopContents.NextStoreRotation - GameMaster.instance.ClientTimeUTC(),true,true);
				        	// The same countdown string is written to the shop timer and the tier
				        	// bundle label.
				        	shopResetTimer.text = tierBundleTimeLabel.text = time;
				        }
			        }
			        // Scheduling from unscaledTime keeps the one-second tick running even when the
			        // game is paused.
			        nextShopTimerUpdate = Time.unscaledTime + 1f;
			    }
            }
        }

        /// <summary>
        /// The popup is closed right after the request is sent, which also resets nowShowing to -1.
        /// </summary>
        public void PurchaseDailyDeal( int slot, int rotation, bool useGems) {
			var req = new PurchaseDailyDealWebRequest();
			req.Send(slot, rotation, useGems);
            ClosePopup();
        }
        
        void RemovePopUpCard(PopUpCard card) {
            card.moveSequence.Kill(false);
            Destroy(card.go);
            popUpCards.Remove(card);
        }

        /// <summary>
        /// Ad-free deals are bought after an ad finishes, and this path is checked before the
        /// offline-mode return. Other deals are bought directly when affordable. A gold deal the
        /// player cannot afford offers to convert gems, and that purchase is sent with useGems set.
        /// An unaffordable deal of any other type does nothing.
        /// </summary>
        public void PurchaseSlot() {
            // The PurchaseType is whether we need to watch an ad or pay via gold or gems
            DailyDeal deal = shopContents.DailyDeals[nowShowing];
            if (deal.PurchaseType == PurchaseType.AdFree) {
                AdsManager.instance.ShowAd(() => {
                    PurchaseDailyDeal(nowShowing, shopContents.RotationCount, false);
                });
            } else {
				if( GameMaster.instance.offlineMode ) {
					return;
				}
				
                if (shopCardUIs[nowShowing].CanAfford()) {
                    PurchaseDailyDeal(nowShowing, shopContents.RotationCount, false);
                }
                else
                {
                    var ddeal = shopContents.DailyDeals[nowShowing];
                    if (ddeal.PurchaseType == PurchaseType.Gold)
                    {
						PurchaseCoinsForGemsPopup.instance.ShowPopup(GameMaster.instance.MetaRuleset.StoreRules.GemsRequiredForGoldBalance(shopContents.DailyDeals[nowShowing].Price,pmc.player.PlayerProgress), ()=>{
							PurchaseDailyDeal(nowShowing,shopContents.RotationCount, true);
						},pmc);
                    }
                }
            }
        }

        public int GetDealsRotationCount() {
            return shopContents.RotationCount;
        }

        public void ShowPurchaseGold(int index) {
			var rules = GameMaster.instance.MetaRuleset;
			var item = rules.StoreRules.GoldItems[index];
			// The popup receives the gold pack details and whether the player can currently afford
			// it.
			purchaseCoinsPopup.Show(item.GoldId,item.GemCost,item.GoldAmount, index, pmc.player.PlayerProgress.CanAfforGold(item));
        }

        public void PurchaseGold(int index) {
			if( GameMaster.instance.offlineMode ) {
				return;
			}

			var rules = GameMaster.instance.MetaRuleset; 
            var item = rules.StoreRules.GoldItems[index];
            // The not-enough-gems popup appears only when YellowSun is 0; when YellowSun is
            // non-zero, the request is sent even if the gems fall short.
            if (!pmc.player.PlayerProgress.CanAfforGold(item) && pmc.player.StoreContents.YellowSun == 0) {
                NotEnoughGemsPopup.instance.ShowPopup(pmc);
            } else {
				var req = new PurchaseGoldWebRequest();
				req.Send(item.GoldId);
            }
        }

        public void PurchaseGems(int index) {
			if( GameMaster.instance == null || GameMaster.instance.offlineMode ) {
				return;
			}
			
            var rules = GameMaster.instance.MetaRuleset;
            var item = rules.StoreRules.GemItems[index];
            // Gem buttons are disabled before the purchase starts; UpdateIAPPrices or
            // RefreshShopContents enable them again once no purchase is outstanding.
            SetGemButtonsInteractable(false);
	        GameMaster.instance.iapManager.BeginPurchase(item.IAPId, "GEMS", item.GemId.ToString());
        }

		public void SetGemButtonsInteractable( bool enabled ) {
			foreach( var gui in gemUIItems ) {
				gui.purchaseButton.interactable = enabled;
			}
		}

        /// <summary>
        /// The popup starts at zero scale, tilted −25° at (40, 450). Over 0.7 s it moves to (0,
        /// 250), straightens and grows to full scale, with all five tweens joined so they run
        /// together; each tween follows its own curve or ease.
        /// </summary>
        public void OpenChestPopup(int index)
        {      
            chestPurchaseSequence = DOTween.Sequence();

            chestPopupRect.localScale = new Vector3(0f,0f,0f);
            chestPopupRect.localRotation = Quaternion.Euler(0,0,-25);
            chestPopupRect.anchoredPosition = new Vector3(40f,450f,0);

            Tweener yTween = chestPopupRect.DOAnchorPosY(250f,0.7f).SetEase(chestPosAnimCurve);
            Tweener xTween = chestPopupRect.DOAnchorPosX(0f,0.7f).SetEase(Ease.OutQuad);
            Tweener rotTween = chestPopupRect.DOLocalRotateQuaternion(Quaternion.Euler(0,0,-0),0.7f).SetEase(chestRotAnimCurve);
            Tweener scaleYTween = chestPopupRect.DOScaleY(1,0.7f).SetEase(chestScaleYAnimCurve);
            Tweener scaleXTween = chestPopupRect.DOScaleX(1,0.7f).SetEase(chestScaleXAnimCurve);            
            
            chestPurchaseSequence.Append(yTween);
            chestPurchaseSequence.Join(xTween);
            chestPurchaseSequence.Join(rotTween);
            chestPurchaseSequence.Join(scaleYTween);
            chestPurchaseSequence.Join(scaleXTween);       
            
            chestPopup.Show(pmc, index, this);
        }
        
        public void PurchaseChest(int index) {
			if( GameMaster.instance.offlineMode ) {
				return;
			}
			
            ChestUIItem cui = chestUIItems[index];
            int gemCost = pmc.player.PlayerProgress.GetChestCost(GameMaster.instance.MetaRuleset,cui.chestId);
            // Uses the same chest cost and YellowSun rule as PurchaseGold: the shortfall popup
            // appears only when YellowSun is 0.
            if (pmc.player.PlayerProgress.Gems < gemCost && pmc.player.StoreContents.YellowSun == 0) {
                NotEnoughGemsPopup.instance.ShowPopup(pmc);
            } else {
                var req = new PurchaseChestWebRequest();
                req.Send(cui.chestId);
            }
        }
        
		/// <summary>
		/// Unscaled time at which Update may next refresh the timer; it starts at 0, so the first
		/// Update refreshes immediately.
		/// </summary>
		float nextShopTimerUpdate;
        
        /// <summary>
        /// Closes both currency popups, stops any chest popup animation and snaps the scroll back
        /// to the top.
        /// </summary>
        public void ResetUI() {
            PurchaseCoinsForGemsPopup.instance.CloseWindow();
            NotEnoughGemsPopup.instance.CloseWindow();            
            chestPurchaseSequence.Kill();
            scrollerTransform.anchoredPosition = Vector2.zero;
        }

        [Header("Tier Bundle")]
        public GameObject tierBundleContainer;
        public TextMeshProUGUI tierBundleValueLabel;
        public TextMeshProUGUI tierBundleGemLabel;
        public TextMeshProUGUI tierBundleGoldLabel;
        public TextMeshProUGUI tierBundleTimeLabel;
        public TextMeshProUGUI tierBundleGoldAmt;
        public TextMeshProUGUI tierBundleGemsAmt;
        public TextMeshProUGUI tierBundleHeaderLabel;
        public TextMeshProUGUI tierBundleSubheaderLabel;
        public TextMeshProUGUI tierBundleCurrencyValue;
        public Image tierBundleTierIcon;
        public Image tierBundleGoldIcon;
        public Image tierBundleGemsIcon;
        public ChestUIItem tierBundleChest;

        /// <summary>
        /// Rule for the offered tier bundle, set by ShowTierBundlePopup; it stays null until a
        /// matching rule has been found.
        /// </summary>
        private TierBundleRuleV2 bundleRule;

        /// <summary>
        /// Starts the real-money purchase of the current bundle, using the bundle's store id and
        /// bundle id; gem buttons are disabled while it is in progress.
        /// </summary>
        public void OnTierBundlePurchasePress() {
			if( GameMaster.instance == null || GameMaster.instance.offlineMode ) {
				return;
			}
			
            var rules = GameMaster.instance.MetaRuleset;
            SetGemButtonsInteractable(false);
            GameMaster.instance.iapManager.BeginPurchase(bundleRule.BundleStoreId, "TIERBUNDLE", bundleRule.bundleID);
        }
    }
    
}
