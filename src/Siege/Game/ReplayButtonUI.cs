/*
 * Builds one replay list button for a battle involving the local player, labels it with the
 * opponent and match time, and colors it by the result from that player's side. OnPress starts the
 * replay from the side Initialize worked out.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class ReplayButtonUI : MonoBehaviour
	{
		public TextMeshProUGUI opponentNameLabel;
		public TextMeshProUGUI matchTimeLabel;

		public Image background;
		public Image border;

		public Color victoryColor;
		public Color lossColor;
		public Color drawColor;

		public float backgroundAlpha;

		private BattleHeader header;
		private int playerHeaderIndex = -1;

		public void Initialize(BattleHeader header, PlayerModelCoordinator pmc)
		{
			this.header = header;

			// The local player is taken as index 0 only when matching players[0]; every other
			// case, including neither matching, falls to 1.
			playerHeaderIndex = header.players[0].PlayerProfileID == pmc.player.PublicProfileID ? 0 : 1;

			opponentNameLabel.text = string.Format("vs {0}", header.players[1 - playerHeaderIndex].GetDisplayName());
			matchTimeLabel.text = header.matchTime.ToString("g");
			// Background and border share the result color, with the background using
			// backgroundAlpha. A winningPlayer value other than these three leaves both colors
			// unchanged.
			switch (header.winningPlayer)
			{
				case WinningPlayer.Draw:
					background.color = new Color(drawColor.r, drawColor.g, drawColor.b, backgroundAlpha);
					border.color = drawColor;
					break;
				case WinningPlayer.Player0:
					if (playerHeaderIndex == 0)
					{
						background.color = new Color(victoryColor.r, victoryColor.g, victoryColor.b, backgroundAlpha);
						border.color = victoryColor;
					}
					else
					{
						background.color = new Color(lossColor.r, lossColor.g, lossColor.b, backgroundAlpha);
						border.color = lossColor;
					}
					break;
				case WinningPlayer.Player1:
					if (playerHeaderIndex == 1)
					{
						background.color = new Color(victoryColor.r, victoryColor.g, victoryColor.b, backgroundAlpha);
						border.color = victoryColor;
					}
					else
					{
						background.color = new Color(lossColor.r, lossColor.g, lossColor.b, backgroundAlpha);
						border.color = lossColor;
					}
					break;
			}
		}

		public void OnPress()
		{
			GameMaster.instance.PlayReplay(header.matchGUID, playerHeaderIndex);
		}
	}
}
