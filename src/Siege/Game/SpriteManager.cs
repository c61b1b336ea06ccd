/*
 * Holds the inspector-assigned art for the game UI and turns ids and indices into sprites,
 * materials, colours and prefabs. Other code reaches it through the static instance, which Awake
 * sets. The SetCardArt overloads all lead to the bool overload, which does the drawing. The
 * shorter forms pass null borders, and the display-level form first works out the card-of-the-day
 * flag from the player model and rulesets. ReplaceChestUI builds a chest from a ruleset-chosen
 * prefab and swaps it into the old chest's layout slot. The emote set is static, so it is shared
 * by every instance.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Dalvodor.Siege.Game.ui;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class SpriteManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. A caller that reads it before this component wakes gets null, and if
        /// several instances exist the last one to wake wins.
        /// </summary>
        public static SpriteManager instance;

        /// <summary>
        /// GetButtonSprite uses these values as indices into buttonSprites, so the list order must
        /// match: Teal is element 0 and Red is element 10.
        /// </summary>
        public enum ButtonSprite
        {
            Teal,
            TealSmall,
            Grey,
            StandardBlue,
            StandardBlueSmall,
            LightBlue,
            Purple,
            Purchase,
            Reward,
            Orange,
            Red
        }

        /// <summary>
        /// Pairs a card id with a material for its art. SetCardArt takes the first entry whose id
        /// matches and whose material is not null.
        /// </summary>
        [System.Serializable]
        public class CardMaterial
        {
            public int cardId;
            public Material cardMaterial;
        }

        // Card Art
        public List<Sprite> cardSprites;
        public List<CardMaterial> cardMaterials;
        public Sprite titanBorderSprite;
        public Sprite heroicTitanBorderSprite;
        public Material heroicTitanBorderMaterial;
        public Material additiveUI;
        public RectTransform cardOfTheDayBorderPrefab;
        /// <summary>
        /// When this equals a card id, SetCardArt draws the card-of-the-day border on that card
        /// whatever the player's real card of the day is.
        /// </summary>
        public int debugCardOfDay;

        // Chests
        public List<ChestUI> chestPrefabs;

        /// <summary>
        /// ReplaceChestUI indexes this by prestige tier, but only for the chest whose id matches
        /// the "Prestige" name.
        /// </summary>
        public List<ChestUI> prestigeChestPrefabs;

        // UI
        public List<Sprite> kingdomBanners;
        public List<Sprite> kingdomBenefitIcons;
        public List<Sprite> tierIcons;
        public List<Sprite> goldPackageSprites;
        public List<Sprite> gemPackageSprites;
        public List<Sprite> clanIcons;
        public List<Sprite> clanBorders;
        /// <summary>
        /// SetClanArt uses one clamped border index for clanBorders, this list and clanMasks, so
        /// those lists need at least as many entries as clanBorders.
        /// </summary>
        public List<Color> clanBorderColors;
        public Material clanBorderMaterial;
        public List<Sprite> clanMasks;
        public List<Sprite> clanBackgrounds;
        public List<Sprite> clanSearchBackgrounds;
        public List<Sprite> buttonSprites;
        public List<Sprite> leaderboardSprites;
        public List<Sprite> emotes;
        public List<Sprite> emotes_hw;
        public List<Sprite> emotes_sm;
        public List<Sprite> emotes_vd;
        public List<Sprite> raritySprites;
        public List<Sprite> emotes_sh;
        public List<Sprite> rankIcons;
        public List<Sprite> runeIcons;
        public Sprite mysteryCardSprite; // currently just for the chest end screen
        public EmojiConfig emojiConfig;

        /// <summary>
        /// Static, so the chosen set survives this object and is shared by all instances. An empty
        /// or unknown code selects the default emotes list.
        /// </summary>
        static string _currentEmoteSet = "";
        public List<Sprite> currentEmotes
        {
            get
            {
                switch (_currentEmoteSet)
                {
                    case "HW": return emotes_hw;
                    case "VD": return emotes_vd;
                    case "SM": return emotes_sm;
                    case "SH": return emotes_sh;
                    default: return emotes;
                }
            }
            private set
            {

            }
        }

        public Texture2D repairIcon;

        public Sprite goldCardSprite;
        public Sprite gemCardSprite;
        public Sprite dustCardSprite;
        public Sprite goldIcon;
        public Sprite gemIcon;
        public Sprite cardIcon;
        public Sprite chestIcon;
        public Sprite checkIcon;
        public Sprite universalCommon;
        public Sprite universalUncommon;
        public Sprite universalRare;
        public Sprite universalTitan;
        public Sprite universalHeroic;
        public Sprite dustIcon;
        public Sprite runeIcon;

        /// <summary>
        /// SetCardArt indexes this by the integer value of a card's Rarity when it tints universal
        /// card frames, together with cardRarityMaterial.
        /// </summary>
        public Color[] cardRarityColor;
        public Color[] cardHighlightColor;

        public List<Sprite> cardRarityBorder;
        public List<Material> cardRarityMaterial;

        public Sprite selectedDeckSprite;
        public Sprite unselectedDeckSprite;
        public Sprite selectedLBFilterSprite;
        public Sprite unselectedLBFilterSprite;

        public Sprite normalUpgradeArrow;
        public Sprite upgradeUpgradeArrow;
        public Sprite newCardUpgradeArrow;
        public Sprite normalUpgradeBG;
        public Sprite upgradeUpgradeBG;
        public Sprite newCardUpgradeBG;
        public Material grayscaleMat;

        public Sprite GPGSSprite;
        public Sprite goldFooterButton;
        public Sprite selectionFooterButton;

        public Color XPBarNormal;
        public Color XPBarUpgrade;
        public Color XPBarNewCard;

        public Color[] challengesLightColors;
        public Color[] challengesDarkColors;
        public Color[] challengesDarkestColors;
        /// <summary>
        /// GetChallengeIcon reads elements 0 to 2.
        /// </summary>
        public Sprite[] challengeIcons;

        public Sprite universalCardBG;
        public Sprite universalCardFrame;

        public Color[] runeRankColors;

        void Awake()
        {
            instance = this;
        }

        public void SetCurrentEmoteSet(string emoteSet)
        {
            _currentEmoteSet = emoteSet;
        }

        /// <summary>
        /// The rarity argument is a chest id. A value of 0 or less skips the ruleset lookup and
        /// uses chestPrefabs[0] with no override.
        /// </summary>
        public ChestUI ReplaceChestUI(int rarity, int prestigeTier, ChestUI oldChestUI)
        {
            int prefabIdx = 0;
            ChestContentsRarityRule chestContentsRarityRule = null;
            if (rarity > 0)
            {
                chestContentsRarityRule = GameMaster.instance.MetaRuleset.GetChestById(rarity);
                // An out-of-range prefab index from the rule falls back to element 1. For example,
                // index 7 with 5 prefabs gives 1.
                prefabIdx = (chestContentsRarityRule.ChestPrefabIndex < chestPrefabs.Count) ? chestContentsRarityRule.ChestPrefabIndex : 1;
            }
            ChestUI chestUIToUse = chestPrefabs[prefabIdx];

            //for prestige chests we want the older more detailed chests in VaultScreen
            if (rarity == GameMaster.instance.MetaRuleset.GetChestIDByName("Prestige"))
                chestUIToUse = prestigeChestPrefabs[prestigeTier];
            
            ChestUI replacementChestUI = UnityEngine.Object.Instantiate(chestUIToUse);
            // Overrides apply only when a rule was looked up, which means rarity was above 0.
            if (chestContentsRarityRule != null)
                replacementChestUI.CheckForChestOverride(chestContentsRarityRule);
            RectTransform replacementChestTransform = replacementChestUI.GetComponent<RectTransform>();

            RectTransform oldChestTransform = oldChestUI.GetComponent<RectTransform>();
            // Copying the parent, local transform and sibling index puts the new chest in the old
            // one's place and draw order within the same layout.
            replacementChestTransform.SetParent(oldChestTransform.parent);
            replacementChestTransform.localPosition = oldChestTransform.localPosition;
            replacementChestTransform.localRotation = oldChestTransform.localRotation;
            replacementChestTransform.localScale = oldChestTransform.localScale;
            replacementChestTransform.SetSiblingIndex(oldChestTransform.GetSiblingIndex());

            // The old chest is destroyed here, so callers must keep the returned instance from now
            // on.
            GameObject.Destroy(oldChestUI.gameObject);

            return replacementChestUI;
        }

        public Sprite GetButtonSprite(ButtonSprite id)
        {
            return buttonSprites[(int)id];
        }

        public void SetCardArt(int cardId, Image cardArt)
        {
            SetCardArt(cardId, cardArt, null, null);
        }

        public void SetCardArt(int cardId, Image cardArt, Image border, Image titanBorder)
        {
            // Uses the player's current display level for the card-of-the-day level check.
            SetCardArt(cardId, cardArt, border, titanBorder, GameMaster.instance.pmc.player.DisplayLevel());
        }

        public void SetCardArt(int cardId, Image cardArt, Image border, Image titanBorder, int displayLevel)
        {
            bool isCardOfTheDay = false;
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            if (pmc.cardOfTheDayInfo != null)
            {
                int cardOfTheDay = pmc.cardOfTheDayInfo.CardOfTheDay;
                int minLevel = GameMaster.instance.BattleRuleset.MatchRuleset.CardOfTheDayMinPlayerDisplayLevel;
                // Both conditions must hold. For example, with a minimum of 5, a player at level 4
                // never sees the flag even on the matching card.
                if (displayLevel >= minLevel && cardOfTheDay == cardId)
                {
                    isCardOfTheDay = true;
                }
            }

            SetCardArt(cardId, cardArt, border, titanBorder, isCardOfTheDay);
        }

        public void SetCardArt(int cardId, Image cardArt, bool cardOfTheDay)
        {
            SetCardArt(cardId, cardArt, null, null, cardOfTheDay);
        }

        public void SetCardArt(int cardId, Image cardArt, Image border, Image titanBorder, bool cardOfTheDay)
        {
            if (cardArt == null)
                return;

            // Returns without touching the image when the game master or battle ruleset is not
            // ready.
            if (GameMaster.instance == null || GameMaster.instance.BattleRuleset == null)
                return;

            CardRule battleCardRule = GameMaster.instance.BattleRuleset.GetCardRule(cardId);
            // Takes rarity from the battle ruleset when it knows the card and otherwise from the
            // meta ruleset.
            Rarity rarity = battleCardRule == null ? GameMaster.instance.MetaRuleset.GetCardRule(cardId).Rarity : battleCardRule.Rarity;

            Transform cardArtParent = cardArt.GetComponent<RectTransform>().parent;

            // Destroy Old Card of the Day Borders
            CardOfTheDayBorder[] cardBorders = cardArtParent.GetComponentsInChildren<CardOfTheDayBorder>();
            // Removes borders left by earlier calls under the same parent so they do not pile up.
            // This runs before the universal branch, so universal cards lose old borders too.
            if (cardBorders != null && cardBorders.Length > 0)
            {
                for (int i = 0; i < cardBorders.Length; i++)
                {
                    GameObject.Destroy(cardBorders[i].gameObject);
                }
            }

            // Universal Cards
            if (GameMaster.instance.MetaRuleset.GetCardRule(cardId).CardType == CardType.Universal)
            {
                if (border != null)
                    border.enabled = false;
                cardArt.sprite = universalCardBG;

                if(titanBorder != null)
                {
                    titanBorder.sprite = universalCardFrame;
                    titanBorder.gameObject.SetActive(true);
                    titanBorder.color = cardRarityColor[(int)rarity];
                    titanBorder.material = cardRarityMaterial[(int)rarity];
                }

                return;
            }

            // Titan Cards
            if (titanBorder != null)
            {
                // Clears the tint and material that the universal branch may have put on a reused
                // titan border image.
                titanBorder.color = Color.white;
                titanBorder.material = null;
            }

            // The card id is used directly as the list index, so each sprite's position must equal
            // its card id.
            cardArt.sprite = cardSprites[cardId];
                        
            bool foundMaterial = false;
            for (int i = 0; i < cardMaterials.Count; i++)
            {
                if (cardMaterials[i].cardId == cardId)
                {
                    // Null-material entries are skipped, and the search goes on to later entries
                    // with the same id.
                    if (cardMaterials[i].cardMaterial == null)
                        continue;
                    cardArt.material = cardMaterials[i].cardMaterial;
                    foundMaterial = true;
                    break;
                }
            }

            if (!foundMaterial)
            {
                // Clears any material left on the image by the card it showed before.
                cardArt.material = null;
            }
            
            if (debugCardOfDay == cardId)
                cardOfTheDay = true;

            // Permanent Card of the Day Border Effects
            if (cardOfTheDay)
            {
                // Spawned as a sibling of the card art, which is where the next call to this
                // method finds and destroys it.
                GameObject.Instantiate(cardOfTheDayBorderPrefab, cardArtParent);
            }
        }

        public void SetClanArt(Clan clan, Image border, Image background, Image icon)
        {
            int borderSprite = 0, backgroundSprite = 0, iconSprite = 0;

            // A null clan uses index 0 for its border, background and icon.
            if (clan != null)
            {
                borderSprite = clan.Border;
                backgroundSprite = clan.Background;
                iconSprite = clan.Icon;
            }

            SetClanArt(borderSprite, backgroundSprite, iconSprite, border, background, icon);
        }

        public void SetClanArt(int borderIdx, int backgroundIdx, int iconIdx, Image border, Image background, Image icon)
        {
            // Clamping keeps the index in range. For example, 9 with 4 borders becomes 3, and -1
            // becomes 0.
            borderIdx = Mathf.Clamp(borderIdx, 0, clanBorders.Count - 1);

            border.sprite = clanBorders[borderIdx];
            border.color = clanBorderColors[borderIdx];
            // Border 0 draws with no material, and every higher border uses the shared clan
            // material.
            border.material = borderIdx > 0 ? clanBorderMaterial : null;

            icon.sprite = clanIcons[Mathf.Clamp(iconIdx, 0, clanIcons.Count - 1)];
            background.sprite = clanBackgrounds[Mathf.Clamp(backgroundIdx, 0, clanBackgrounds.Count - 1)];

            // The mask is the Image on the background's parent. It takes the clan mask at the
            // border index, so its shape follows the border.
            Image backgroundMask = background.transform.parent.GetComponent<Image>();

            if (backgroundMask != null)
            {
                backgroundMask.sprite = clanMasks[borderIdx];
            }
            else
            {
                Debug.LogWarning("Clan Art Missing Mask Image");
            }
        }

        public Sprite GetChallengeIcon(string id)
        {
            switch (id)
            {
                case "CHALLENGE_BASIC":
                    return challengeIcons[0];
                case "CHALLENGE_EXPERT":
                    return challengeIcons[1];
                default:
                    // Any other id, null included, gets the third icon.
                    return challengeIcons[2];
            }
        }

        public Sprite GetFlag(string countryCode)
        {
            // Loads from a "flags" folder under Resources, and Resources.Load returns null when no
            // sprite exists at that path.
            Sprite flag = Resources.Load<Sprite>("flags/" + countryCode);
            return flag;
        }
    }
}
