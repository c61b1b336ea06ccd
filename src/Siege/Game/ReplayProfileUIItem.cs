/*
 * Fills one player's replay profile panel from a PlayerProfile: name, victory points, every card
 * of the active deck, clan art and name, and country flag.
 */
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;

namespace Dalvodor.Siege.Game
{
	public class ReplayProfileUIItem : MonoBehaviour
	{
		public Text nameText;
		public Image clanIcon;
		public Image clanBorder;
		public Image clanBackground;
		public Image countryFlag;
		public Text clanName;
		public TextMeshProUGUI vpText;
		
		public ProfileCardUI[] warriorCards;
		public ProfileCardUI[] spellCards;

		private PlayerModelCoordinator pmc;

		/// <summary>
		/// Card slots are filled by index, so warriorCards and spellCards must each hold at least
		/// as many entries as the deck's troop and spell arrays. The same boostedCard value and
		/// profile display level go to every card.
		/// </summary>
		public void Initialize(PlayerModelCoordinator coordinator, PlayerProfile p, int boostedCard)
		{
			this.pmc = coordinator;

			nameText.text = p.GetDisplayName();
			// "N0" formats with group separators and no decimals in the current culture, e.g.
			// 12345 becomes "12,345" under English.
			vpText.text = p.VictoryPoints.ToString("N0");

			for (int i = 0; i < p.ActiveDeck.TroopCards.Length; i++)
			{
				var card = p.ActiveDeck.TroopCards[i];
				warriorCards[i].Initialize(this.pmc, card.CardId, card.Level, p.DisplayLevel(), boostedCard);
			}
			for (int i = 0; i < p.ActiveDeck.SpellCards.Length; i++)
			{
				var card = p.ActiveDeck.SpellCards[i];
				spellCards[i].Initialize(this.pmc, card.CardId, card.Level, p.DisplayLevel(), boostedCard);
			}

			SpriteManager.instance.SetClanArt(p.ClanBorder, p.ClanBackground, p.ClanIcon,
				clanBorder, clanBackground, clanIcon);
			// The localized "No Clan" label is set first and replaced by the profile's clan name
			// only when ClanID is non-null.
			clanName.text = I2.Loc.ScriptLocalization.Get("No Clan");
			if (p.ClanID != null)
				clanName.text = p.ClanName;

			if (countryFlag != null)
			{
				Sprite flag = SpriteManager.instance.GetFlag(p.CountryCode);
				if (flag != null)
				{
					countryFlag.sprite = flag;
				}
				// When no flag sprite is found, the flag object is hidden rather than keeping its
				// previous sprite on show.
				countryFlag.gameObject.SetActive(flag != null);
			}
		}
	}
}
