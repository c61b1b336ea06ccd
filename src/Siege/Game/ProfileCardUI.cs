/*
 * Shows one card's art and rarity in a profile view and opens the card info panel when tapped.
 * Either Initialize overload must run before OnClick, which rebuilds a PublicCard from the stored
 * id and level and reads the stored coordinator. Only the five-argument overload decides whether
 * the card counts as boosted; the four-argument one leaves showBoosted at its earlier value, false
 * on a fresh component.
 */
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ProfileCardUI : MonoBehaviour
    {
		public RectTransform contentRoot;

		private int cardId;
		private PlayerModelCoordinator pmc;
		public Image cardImage;
		public Image border;
		public Image titanDecoration;
		public Image raritySprite;

		int cardLevel;

		bool showBoosted;

		/// <summary>
		/// Hands playerLevel straight to SetCardArt. The rarity sprite comes from casting the
		/// rule's Rarity to an index into raritySprites, and is skipped when the card has no rule
		/// or no rarity image is wired.
		/// </summary>
		public void Initialize(PlayerModelCoordinator coordinator, int cId, int level, int playerLevel)
		{
			cardId = cId;
			cardLevel = level;
			pmc = coordinator;
			SpriteManager.instance.SetCardArt(cId, cardImage, border, titanDecoration, playerLevel);
			MetaCardRule rule = GameMaster.instance.MetaRuleset.GetCardRule(cId);
			if (rule != null && raritySprite != null)
			{
				raritySprite.sprite = SpriteManager.instance.raritySprites[(int)rule.Rarity];
			}
		}

		public void Initialize(PlayerModelCoordinator coordinator, int cId, int level, int playerLevel, int boostedCard)
		{
			cardId = cId;
			cardLevel = level;
			pmc = coordinator;

			// Both conditions are needed: a card equal to boostedCard is still drawn unboosted
			// while the player is below the display level.
			if (playerLevel >= GameMaster.instance.BattleRuleset.MatchRuleset.CardOfTheDayMinPlayerDisplayLevel && cId == boostedCard)
			{
				showBoosted = true;
			}
			else
			{
				showBoosted = false;
			}

			SpriteManager.instance.SetCardArt(cId, cardImage, border, titanDecoration, showBoosted);

			MetaCardRule rule = GameMaster.instance.MetaRuleset.GetCardRule(cId);
			if (rule != null && raritySprite != null)
			{
				raritySprite.sprite = SpriteManager.instance.raritySprites[(int)rule.Rarity];
			}
		}

		/// <summary>
		/// The boosted flag chosen in Initialize is forwarded, so the info panel matches the card
		/// face.
		/// </summary>
		public void OnClick()
		{
			PublicCard card = new PublicCard
			{
				CardId = cardId,
				Level = cardLevel
			};
			pmc.mainMenu.infoPanel.InitializeCardUI(card, false, showBoosted, false);
		}
    }
}
