/*
 * Builds a spell card face from the ruleset, the card factory and the opponent's active deck, then
 * plays its pop-in, hold and fade animation. When the animation ends, the object destroys itself.
 * Each text or image field is optional and is skipped when unassigned. If the object is destroyed
 * early, OnDestroy kills the animation. With the default timings the whole show lasts 0.65 seconds
 * of animation plus a 2-second hold.
 */
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A copy of the spell card the opponent just played: it pops in on the opponent's side of the
    /// HUD, stays a moment and fades away, then removes itself.
    /// </summary>
    public class OpponentCardUI : MonoBehaviour
    {
        public Image cardArt;
        public Image cardBorder;
        public Image titanBorder;
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI manaCostText;
        public TextMeshProUGUI levelText;
        public CanvasGroup canvasGroup;
        public Color boostColor;

        public float popInDuration = 0.25f;
        public float displayDuration = 2f;
        public float fadeOutDuration = 0.4f;
        public Ease popInEase = Ease.OutBack;

        private Sequence displaySequence;

        public void InitializeUI(int cardId, int player, GameSimulationContext context, GameplayUI gameplayUI)
        {
            CardRule rule = context.ruleset.GetCardRule(cardId);
            // The card-of-the-day flag picks the boosted card art and can also reveal the level.
            bool cardOfTheDay = context.IsCardBoosted(player, cardId);

            if (cardArt != null)
            {
                SpriteManager.instance.SetCardArt(cardId, cardArt, cardBorder, titanBorder, cardOfTheDay);
            }
            if (titleText != null)
            {
                titleText.text = ScriptLocalization.Get(Names.CardNames[cardId] + "_Name");
            }

            int manaCost = context.cardFactory.GetCardManaCost(cardId, player);
            if (manaCostText != null)
            {
                manaCostText.text = manaCost.ToString();
                // The cost is tinted with boostColor only when this player's cost differs from the
                // rule's base cost. It stays white when the card has no rule.
                manaCostText.color = rule != null && manaCost != rule.ManaCost ? boostColor : Color.white;
            }

            if (levelText != null)
            {
                // The level stays hidden unless the card is found among the deck's spell cards. If
                // it appears more than once, the last match decides.
                levelText.gameObject.SetActive(false);
                PublicDeck deck = context.playerProfiles[player].ActiveDeck;
                for (int i = 0; i < deck.SpellCards.Length; i++)
                {
                    if (deck.SpellCards[i].CardId == cardId)
                    {
                        int level = context.GetCardBoostedLevel(player, cardId, deck.SpellCards[i].Level);
                        // Levels are stored from zero, so a stored 2 shows as 3.
                        levelText.text = string.Format(ScriptLocalization.Get("LevelDisplay"), level + 1);
                        levelText.gameObject.SetActive(deck.SpellsBoosted || cardOfTheDay);
                    }
                }
            }

            // Starting from zero scale lets the first tween grow the card in from nothing.
            transform.localScale = Vector3.zero;

            displaySequence = DOTween.Sequence();
            displaySequence.Append(transform.DOScale(Vector3.one, popInDuration).SetEase(popInEase));
            displaySequence.AppendInterval(displayDuration);
            if (canvasGroup != null)
            {
                // Alpha is reset to fully opaque before the fade is queued, so the card is visible
                // during the hold.
                canvasGroup.alpha = 1f;
                displaySequence.Append(canvasGroup.DOFade(0f, fadeOutDuration));
            }
            displaySequence.OnComplete(() =>
            {
                // Clearing the field first keeps OnDestroy from killing a sequence that has
                // already finished.
                displaySequence = null;
                Destroy(gameObject);
            });
            displaySequence.Play();
        }

        private void OnDestroy()
        {
            // A live sequence is killed here so its tweens stop driving this object's transform
            // and canvas group after it is gone.
            if (displaySequence != null)
            {
                displaySequence.Kill();
            }
        }
    }
}
