/*
 * Renders one shop deal tile and decides whether it can be bought. Setup stores a DailyDeal and
 * calls RefreshUI. RefreshUI first hides every optional element through DisableUIs and re-enables
 * the button. It then turns on the parts for the deal's type (chest, a currency bundle or a card),
 * and last shows either the price or a purchased or claimed label. The price is tinted by
 * CanAfford, which compares the player's gold or gems with the deal's price. Each refresh starts
 * from a hidden state, so calling RefreshUI again after the deal's Purchased flag changes leaves
 * no stale elements on screen.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Random = UnityEngine.Random;
using Dalvodor.Siege.SharedDataDefinitions;
using System;

namespace Dalvodor.Siege.Game
{
    public class ShopCardUI : MonoBehaviour
    {
        public UnityEngine.UI.Button button;
        public DeckBuildingCardUI cardUI;
        public TextMeshProUGUI goldCostText;
        public TextMeshProUGUI skuCostText;
        public TextMeshProUGUI cardQuantityText;
        public TextMeshProUGUI dealName;
        public TextMeshProUGUI rarityText;
        public TextMeshProUGUI mysteryCardRarityText;
        public TextMeshProUGUI chestTier;
        public TextMeshProUGUI purchasedText;
        public GameObject cardContainer;
        public GameObject freeText;
        public GameObject adFreeText;
        public GameObject goldDiscount;
        public GameObject chestDisplay;
        public GameObject costSection;
        public GameObject xpSection;
        public GameObject draftChestBadge;

        public UnityEngine.UI.Image bgImage;
        public UnityEngine.UI.Image objectImage;
        public UnityEngine.UI.Image objectBG;
        public UnityEngine.UI.Image mysteryCardBG;
        public UnityEngine.UI.Image mysteryRarity;
        public UnityEngine.UI.Image raritySprite;

        /// <summary>
        /// ReplaceChestUI returns the chest view to use, and it is stored back here so the next
        /// chest refresh passes in the current instance.
        /// </summary>
        public ChestUI chestUI;

        /// <summary>
        /// Set only by Setup and read by RefreshUI and CanAfford, so Setup must run before either
        /// of them is called.
        /// </summary>
        DailyDeal deal;

        /// <summary>
        /// Fetched in Awake from this GameObject; EnableButton and DisableButton do nothing when no
        /// Button component was found.
        /// </summary>
        private Button myButton;

        void Awake()
        {
            myButton = GetComponent<Button>();
        }

        public void Setup(DailyDeal theDeal)
        {
            deal = theDeal;
            RefreshUI();
        }

        public void DisableButton()
        {
            if (myButton != null)
            {
                myButton.interactable = false;
            }
        }

        public void EnableButton()
        {
            if (myButton != null)
            {
                myButton.interactable = true;
            }
        }

        public void RefreshUI()
        {
            Debug.Log(deal.ToString());

            // Every optional element is hidden first so only the ones for this deal are switched
            // on below; the button is re-enabled here and disabled again further down only when
            // the deal is already purchased.
            DisableUIs();
            EnableButton();
            bgImage.color = GameMaster.instance.pmc.mainMenu.Shop.normalDealColor;

            switch (deal.DealType)
            {
                case DailyDealType.Chest:
                    // A chest id of 0 leaves the chest display hidden, so the tile shows nothing
                    // specific to the chest type.
                    if (deal.ChestId != 0)
                    {
                        chestDisplay.SetActive(true);
                        chestUI = SpriteManager.instance.ReplaceChestUI(deal.ChestId, deal.ChestPrestigeTier, chestUI);
                        ChestContentsRarityRule chestRule = GameMaster.instance.MetaRuleset.GetChestById(deal.ChestId);

                        // The localization key is built from the chest rule's name plus "_Name".
                        dealName.text = I2.Loc.ScriptLocalization.Get(chestRule.ChestName + "_Name");
                        // The tier label uses the player's display tier, not the deal's
                        // ChestPrestigeTier.
                        chestTier.text = string.Format(I2.Loc.ScriptLocalization.Get("TierNumber"), GameMaster.instance.pmc.player.DisplayTier());

                        // The draft badge appears only when the chest rule grants at least one
                        // draft.
                        draftChestBadge.SetActive(chestRule.Drafts > 0);

                        cardQuantityText.text = string.Empty;
                    }

                    break;

                case DailyDealType.Dust:
                    objectBG.gameObject.SetActive(true);
                    objectImage.sprite = SpriteManager.instance.dustIcon;
                    // "N0" adds group separators and drops decimals, so a quantity of 1500 shows
                    // as "x1,500" under an English culture.
                    cardQuantityText.text = "x" + deal.Quantity.ToString("N0");
                    dealName.text = I2.Loc.ScriptLocalization.Get("BowlOfDust");

                    break;

                case DailyDealType.Gold:
                    objectBG.gameObject.SetActive(true);
                    objectImage.sprite = SpriteManager.instance.goldPackageSprites[0];
                    cardQuantityText.text = "x" + deal.Quantity.ToString("N0");

                    dealName.text = I2.Loc.ScriptLocalization.Get("GoldStoreItem1_Name");
                    break;

                case DailyDealType.Gems:
                    objectBG.gameObject.SetActive(true);
                    objectImage.sprite = SpriteManager.instance.gemPackageSprites[1];
                    cardQuantityText.text = "x" + deal.Quantity.ToString("N0");

                    dealName.text = I2.Loc.ScriptLocalization.Get("Package2_Name");
                    break;

                case DailyDealType.Runes:
                    objectBG.gameObject.SetActive(true);
                    objectImage.sprite = SpriteManager.instance.runeIcon;
                    cardQuantityText.text = "x" + deal.Quantity.ToString("N0");

                    dealName.text = I2.Loc.ScriptLocalization.Get("RunePoints");
                    break;
                // Any deal type not listed above is treated as a card deal; the XP section is
                // shown only for RandomCard.
                default:
                    xpSection.SetActive(deal.DealType == DailyDealType.RandomCard);

                    rarityText.gameObject.SetActive(true);
                    raritySprite.gameObject.SetActive(true);

                    MetaCardRule cardRule = GameMaster.instance.MetaRuleset.GetCardRule(deal.CardId);
                    // If no rule exists for CardId, only the rarity text and sprite are enabled,
                    // and they keep whatever content they last held; the quantity label stays
                    // blank.
                    if (cardRule != null)
                    {
                        // An unpurchased mystery card reveals only its rarity. Once purchased, it
                        // falls into the else branch and shows the real card.
                        if (deal.DealType == DailyDealType.MysteryCard && !deal.Purchased)
                        {
                            // The rarity enum cast to int indexes the colour and sprite arrays, so
                            // each array needs an entry for every rarity value.
                            mysteryCardRarityText.color = SpriteManager.instance.cardRarityColor[(int)cardRule.Rarity];
                            mysteryCardRarityText.text = I2.Loc.ScriptLocalization.Get("Rarity_" + (int)cardRule.Rarity);

                            mysteryCardBG.gameObject.SetActive(true);
                            mysteryRarity.sprite = SpriteManager.instance.raritySprites[(int)cardRule.Rarity];
                            dealName.text = I2.Loc.ScriptLocalization.Get("MysteryDeal");

                            // The material is cleared on every refresh so a heroic border from an
                            // earlier deal does not carry over to a non-heroic one.
                            mysteryCardBG.material = null;
                            if (cardRule.Rarity == Rarity.Heroic)
                            {
                                mysteryCardBG.material = SpriteManager.instance.heroicTitanBorderMaterial;
                            }
                        }
                        else
                        {
                            rarityText.color = SpriteManager.instance.cardRarityColor[(int)cardRule.Rarity];
                            rarityText.text = I2.Loc.ScriptLocalization.Get("Rarity_" + (int)cardRule.Rarity);
                            raritySprite.sprite = SpriteManager.instance.raritySprites[(int)cardRule.Rarity];

                            cardContainer.SetActive(true);
                            cardUI.RefreshUI(deal.CardId, true);

                            // The arrow is turned on by default; universal cards switch it off
                            // again below.
                            cardUI.levelUpArrow.gameObject.SetActive(true);

                            // Show UniversalCardCount rather than Level if it's this type of card.
                            if (cardRule.CardType == CardType.Universal)
                            {
                                // Update the card count text.
                                int cardCount = GameMaster.instance.pmc.player.GetUniversalCardCount(cardRule.Rarity);
                                cardUI.levelProgressText.text = cardCount.ToString();

                                cardUI.levelUpArrow.gameObject.SetActive(false);

                                // Remove the need progress bar
                                cardUI.progresSlider.value = 0;
                            }
                        }
                        // show card quantity
                        cardQuantityText.text = "x" + deal.Quantity.ToString("N0");
                    }

                    break;
            }

            // The colour is reset before the purchase switch; free and ad-free deals override it
            // with the free-deal colour.
            bgImage.color = GameMaster.instance.pmc.mainMenu.Shop.normalDealColor;
            if (!deal.Purchased)
            {
                switch (deal.PurchaseType)
                {
                    case PurchaseType.Gold:

                        costSection.SetActive(true);

                        // TextMeshPro rich-text tags append the coin sprite at 80% size after the
                        // formatted price.
                        goldCostText.text = deal.Price.ToString("N0") + "<size=80%><sprite=\"Coin\" index=0></size>";
                        goldCostText.color = CanAfford() ? ShopUI.instance.canAffordColor : ShopUI.instance.cantAffordColor;
                        break;

                    case PurchaseType.Gems:
                        costSection.SetActive(true);

                        goldCostText.text = deal.Price.ToString("N0") + "<size=80%><sprite=\"Gem\" index=0></size>";
                        goldCostText.color = CanAfford() ? ShopUI.instance.canAffordColor : ShopUI.instance.cantAffordColor;
                        break;

                    case PurchaseType.Free:

                        freeText.SetActive(true);
                        bgImage.color = ShopUI.instance.freeDealColor;
                        break;

                    case PurchaseType.AdFree:

                        adFreeText.SetActive(true);
                        bgImage.color = ShopUI.instance.freeDealColor;
                        break;

                    // Only the SKU price label is made visible here; its text is not set in this
                    // method.
                    case PurchaseType.SKU:

                        skuCostText.gameObject.SetActive(true);
                        break;
                }
            }
            else
            {
                // A purchased tile can't be pressed. Free and ad-free deals read "Claimed" and all
                // other types read "Purchased".
                DisableButton();

                if (deal.PurchaseType == PurchaseType.Free || deal.PurchaseType == PurchaseType.AdFree)
                {
                    purchasedText.text = I2.Loc.ScriptLocalization.Get("Claimed");
                }
                else
                {
                    purchasedText.text = I2.Loc.ScriptLocalization.Get("Purchased");
                }

                purchasedText.gameObject.SetActive(true);
                // The XP section is hidden once the deal is bought, even for RandomCard deals.
                xpSection.SetActive(false);
            }
        }

        /// <summary>
        /// Hides the optional elements so that each RefreshUI starts from a blank tile.
        /// </summary>
        public void DisableUIs(bool disableCard = true)
        {
            cardContainer.SetActive(false);
            objectBG.gameObject.SetActive(false);

            freeText.SetActive(false);
            adFreeText.SetActive(false);
            skuCostText.gameObject.SetActive(false);
            costSection.SetActive(false);
            goldDiscount.SetActive(false);
            chestDisplay.SetActive(false);

            rarityText.gameObject.SetActive(false);
            raritySprite.gameObject.SetActive(false);
            mysteryCardBG.gameObject.SetActive(false);

            purchasedText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Gold and gem deals compare the player's balance with the price; for example, a price of
        /// 500 with 499 gold gives false. Every other purchase type returns true.
        /// </summary>
        public bool CanAfford()
        {
            Player player = GameMaster.instance.pmc.player;

            switch (deal.PurchaseType)
            {
                case PurchaseType.Gold:
                    return player.PlayerProgress.Gold >= deal.Price;
                case PurchaseType.Gems:
                    return player.PlayerProgress.Gems >= deal.Price;
            }
            return true;
        }

    }
}
