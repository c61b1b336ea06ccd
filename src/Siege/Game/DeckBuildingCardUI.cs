/*
 * Shows one card and routes presses by displayLocation. Initialize stores the coordinator, slot
 * and location, then calls RefreshUI. RefreshUI reloads the meta and battle rules for the card id,
 * sets the art and cost, and takes level and progress from the player's own copy, blanking them
 * when the player has none. The Mark methods change only the overlays and the art material, so
 * callers pick the look after RefreshUI.
 */
using System;
using Dalvodor.Siege.SharedDataDefinitions;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One card as the menus show it: art, mana cost, level and progress towards the next level,
    /// with the found, unfound and coming-soon looks. A press goes to the deck builder or the info
    /// panel, depending on where the card is shown.
    /// </summary>
    public class DeckBuildingCardUI : MonoBehaviour
    {
        public enum DisplayLocation { Deck, Library, TierUI, ComingSoon, CardOfDay }

        public RectTransform contentRoot;
        public Image cardArt;
        public Image border;
        public Image titanBorder;
        public GameObject manaCostBlock;
        public TextMeshProUGUI manaCostText;
        public TextMeshProUGUI levelText;
        public Image levelUpArrow;
        public TextMeshProUGUI levelProgressText;
        public Slider progresSlider;
        public Image selection;
        public GameObject unfoundOverlay;
        public GameObject comingSoonOverlay;
        public TextMeshProUGUI comingSoonText;
        public ParticleSystem tierOpenParticles;
        public Material grayscaleMaterial;

        public DisplayLocation displayLocation;
        /// <summary>
        /// Changes only through RefreshUI, which also reloads metaCardRule; that rule is null for
        /// an id the meta ruleset does not know.
        /// </summary>
        public int cardId { get; private set; }
        public MetaCardRule metaCardRule { get; private set; }

        private PlayerModelCoordinator pmc;
        /// <summary>
        /// Slot index handed back to OnDeckPress; -1 where the card is not in a deck.
        /// </summary>
        private int slotIndex;

        public void Awake()
        {
            // The selection highlight starts hidden; prefabs without one skip this step.
            if (selection != null)
            {
                selection.gameObject.SetActive(false);
            }
        }

        public void Initialize(PlayerModelCoordinator pmc, MetaCardRule metaRule, CardRule rule, int slot, DisplayLocation location)
        {
            this.pmc = pmc;
            slotIndex = slot;
            displayLocation = location;
            metaCardRule = metaRule;
            // RefreshUI looks the battle rule up again by id and overwrites this cost whenever it
            // finds one.
            if (rule != null)
            {
                manaCostText.text = rule.ManaCost.ToString();
            }
            // The id comes from the meta rule, else from the battle rule, else 0.
            RefreshUI(metaRule != null ? metaRule.CardId : rule != null ? rule.CardId : 0, false);
        }

        public void SetPMC(PlayerModelCoordinator pmc)
        {
            this.pmc = pmc;
        }

        /// <summary>
        /// Shows cardId with the player's progress on it; animateChange punches the card when it
        /// now shows another card.
        /// </summary>
        public void RefreshUI(int cardId, bool animateChange)
        {
            // Compared before the new id is stored, so any id other than the one shown, starting
            // from the default 0, counts as a change.
            bool changed = this.cardId != cardId;
            this.cardId = cardId;
            metaCardRule = GameMaster.instance.MetaRuleset.GetCardRule(cardId);
            CardRule rule = GameMaster.instance.BattleRuleset.GetCardRule(cardId);
            if (rule != null)
            {
                manaCostText.text = rule.ManaCost.ToString();
            }

            // Card stays null without a coordinator or player, and the level fields are then
            // cleared as for an unowned card.
            Card card = pmc != null && pmc.player != null ? pmc.player.GetCardById(cardId, false) : null;
            if (metaCardRule != null)
            {
                SpriteManager.instance.SetCardArt(cardId, cardArt, border, titanBorder);
            }

            if (card == null)
            {
                levelText.text = string.Empty;
                levelProgressText.text = string.Empty;
                progresSlider.value = 0;
                levelUpArrow.gameObject.SetActive(false);
            }
            else
            {
                MetaRuleset rules = GameMaster.instance.MetaRuleset;
                levelText.text = string.Format(Text("LevelNumber", "Level {0}"), card.DisplayLevel());
                levelProgressText.text = card.ProgressBarDisplayText(rules);
                // Clamped to 0..1, so a progress value of 1.3 shows a full bar.
                progresSlider.value = Mathf.Clamp01(card.ProgressBarValue(rules));
                levelUpArrow.gameObject.SetActive(card.CanUpgrade(rules));
            }

            if (changed && animateChange)
            {
                // The punch plays only when the shown card actually changed and the caller asked
                // for animation.
                contentRoot.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.25f, 1, 0);
            }
        }

        public void MarkCardUnfound()
        {
            unfoundOverlay.SetActive(true);
            comingSoonOverlay.SetActive(false);
            // The unfound look greys the art; MarkCardFound restores the default material by
            // setting null.
            cardArt.material = grayscaleMaterial;
        }

        public void MarkCardFound()
        {
            unfoundOverlay.SetActive(false);
            comingSoonOverlay.SetActive(false);
            cardArt.material = null;
        }

        public void MarkCardComingSoon()
        {
            unfoundOverlay.SetActive(true);
            comingSoonOverlay.SetActive(true);
            cardArt.material = grayscaleMaterial;
        }

        /// <summary>
        /// Writes the time left until the card's release. upcomingIndex is the card's place in the
        /// upcoming list, -1 when it is not there. True while the countdown shows seconds, so the
        /// caller updates it every second.
        /// </summary>
        public bool DoComingSoonUpdate(int upcomingIndex)
        {
            if (upcomingIndex < 0 || metaCardRule == null)
            {
                comingSoonText.text = Text("ComingSoon", "Coming soon");
                return false;
            }
            // Time until release on the client clock. With 45 minutes left the method returns
            // true; with 2 hours left it returns false.
            TimeSpan remaining = metaCardRule.ReleaseDate - GameMaster.instance.ClientTimeUTC();
            comingSoonText.text = UIStringUtils.TimeStringForSeconds(remaining, true, true);
            return remaining < TimeSpan.FromHours(1);
        }

        public void SetSelected(bool selected)
        {
            selection.gameObject.SetActive(selected);
        }

        public void OnCardPress()
        {
            // Presses are ignored until a coordinator with a main menu is set.
            if (pmc == null || pmc.mainMenu == null)
            {
                return;
            }
            switch (displayLocation)
            {
                case DisplayLocation.Deck:
                    pmc.mainMenu.deckBuilder.OnDeckPress(this, slotIndex);
                    break;
                case DisplayLocation.Library:
                    pmc.mainMenu.deckBuilder.OnLibraryPress(this);
                    break;
                // Tier, coming-soon and card-of-day cards open the info panel with the player's
                // level, or 0, and whether the card is owned.
                default:
                    Card card = pmc.player.GetCardById(cardId, false);
                    pmc.mainMenu.infoPanel.InitializeCardUI(new PublicCard { CardId = cardId, Level = card != null ? card.Level : 0 }, card != null);
                    break;
            }
        }

        static string Text(string term, string fallback)
        {
            // A missing or empty translation falls back to the text the caller passes.
            string text = ScriptLocalization.Get(term);
            return string.IsNullOrEmpty(text) ? fallback : text;
        }
    }
}
