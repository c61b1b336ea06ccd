/*
 * Fills one entry in the replay list with players, result, score, tier, kingdom and time, and
 * handles watch, share and entry animation. Initialize reads the battle header from the local
 * player's side when that player took part, and from player 0's side otherwise.
 * ReplayUI.viewedBattles is shared: watching a battle adds to it, which later reveals that entry's
 * result and share button. The share button state is recalculated on each Initialize and whenever
 * RefreshShareButton is called.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using I2.Loc;

using DG.Tweening;

namespace Dalvodor.Siege.Game
{
	public class ReplayDisplayItem : MonoBehaviour
	{
		public BattleHeader header;
		public ReplayProfileUIItem[] replayProfiles;
		public RectTransform replayItemRect;

		public CanvasGroup replayItemFade;

		public TextMeshProUGUI scoreText;
		public TextMeshProUGUI vpText;
		public GameObject vpArea;
		public GameObject resultArea;
		public GameObject shareButton;

		public TextMeshProUGUI matchTimeText;
		public TextMeshProUGUI resultText;

		public TextMeshProUGUI tierLabel;
		public TextMeshProUGUI kingdomLabel;

		public Image bgImage;
		public Image watchBtnImage;
		public Image kingdomImage;
		public Image kingdomBorder;

		public Color wonColor;
		public Color lostColor;
		public Color drawColor;

		public Color bgColorMine;
		public Color bgColorFeatured;

		public Color kBorderColorMine;
		public Color kBorderColorFeatured;

		/// <summary>
		/// Stays 1 for featured battles the local player was not in, while playerIndex below stays
		/// 0.
		/// </summary>
		private int playerHeaderIndex = -1;
		private bool shareEnabled;

		private Tweener fadeTween;
		private Tweener scaleTween;

		public void Initialize(BattleHeader header, PlayerModelCoordinator coordinator, bool isFeatured)
		{
			PlayerModelCoordinator localPmc = GameMaster.instance.pmc;

			this.header = header;
			playerHeaderIndex = header.players[0].PlayerProfileID == localPmc.player.PublicProfileID ? 0 : 1;

			int playerIndex = 0;

			bool isDraw = header.winningPlayer == WinningPlayer.Draw;
			// Despite the names, these hold the local player's points first and the opponent's
			// second, so the score reads "mine - theirs".
			int winnerScore = header.playerDestructionPoints[0];
			int loserScore = header.playerDestructionPoints[1];
			bool didWin = header.winningPlayer == WinningPlayer.Player0;
			int vpDelta = header.playerVictoryPointDelta[0];

			if (header.players[1].PlayerProfileID == localPmc.player.PublicProfileID)
			{
				playerIndex = 1;
				winnerScore = header.playerDestructionPoints[1];
				loserScore = header.playerDestructionPoints[0];
				vpDelta = header.playerVictoryPointDelta[1];
				didWin = header.winningPlayer == WinningPlayer.Player1;
			}

			// Featured entries show no result text and no VP change; otherwise the text defaults
			// to Draw or Defeat and is then overridden when the local player won.
			if (isFeatured)
			{
				bgImage.color = bgColorFeatured;
				watchBtnImage.color = bgColorFeatured;
				kingdomBorder.color = kBorderColorFeatured;

				resultText.color = wonColor;
				resultText.text = string.Empty;

				vpArea.SetActive(false);
			}
			else
			{
				bgImage.color = bgColorMine;
				watchBtnImage.color = bgColorMine;
				kingdomBorder.color = kBorderColorMine;

				resultText.color = isDraw ? drawColor : lostColor;
				resultText.text = isDraw ? I2.Loc.ScriptLocalization.Get("Draw") : I2.Loc.ScriptLocalization.Get("Defeat");

				if (didWin)
				{
					resultText.color = wonColor;
					resultText.text = I2.Loc.ScriptLocalization.Get("Victory");
				}
			}

			if (ReplayUI.viewedBattles.ContainsKey(header.matchGUID) || header.players[1].PlayerProfileID == localPmc.player.PublicProfileID || header.players[0].PlayerProfileID == localPmc.player.PublicProfileID)
			{
				resultArea.SetActive(true);
			}
			else
			{
				resultArea.SetActive(false);
			}

			int tier = 0;
			int kingdom = KingdomLogic.GetKingdomForProfilePair(header.players[0], header.players[1]);

			// The higher of the two tiers decides between the prestige label and the numbered
			// label. Tier 11 gives key PrestigeTier_2; below 9 the label shows the local player's
			// capped display tier rather than this value.
			if (header.players[0].Tier >= header.players[1].Tier)
			{
				tier = header.players[0].Tier;
			}
			else
			{
				tier = header.players[1].Tier;
			}

			string tierString = string.Format(I2.Loc.ScriptLocalization.Get("TierNumber"), localPmc.player.CappedDisplayTier());
			if (tier >= 9)
			{
				tierString = I2.Loc.ScriptLocalization.Get(string.Format("PrestigeTier_{0}", tier - 9));
			}

			tierLabel.text = tierString;

			kingdomLabel.text = I2.Loc.ScriptLocalization.Get(((KingdomId)kingdom) + "_Name");
			kingdomImage.sprite = SpriteManager.instance.kingdomBanners[kingdom];

			scoreText.text = string.Format("{0} - {1}", winnerScore, loserScore);

			string timeAgo = UIStringUtils.TimeAgo(header.matchTime);
			matchTimeText.text = timeAgo;
			// Example: 25 becomes "+25"; zero and negative values use N0 formatting.
			vpText.text = vpDelta > 0 ? "+" + vpDelta : vpDelta.ToString("N0");

			// Slot 0 always shows the local player, or players[0] when neither side is local.
			replayProfiles[0].Initialize(localPmc, header.players[playerIndex], header.boostedCard);
			replayProfiles[1].Initialize(localPmc, header.players[1 - playerIndex], header.boostedCard);

			RefreshShareButton();
		}

		/// <summary>
		/// The button is visible for the player's own battles or already watched ones. It is drawn
		/// in color only when the player is in a clan and the replay is not yet shared, and in
		/// grayscale otherwise, although it stays clickable.
		/// </summary>
		public void RefreshShareButton()
		{
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;

			if (shareButton != null)
			{
				bool isPersonalBattle = header.players[0].PlayerProfileID == pmc.player.PublicProfileID || header.players[1].PlayerProfileID == pmc.player.PublicProfileID;

				shareButton.SetActive(isPersonalBattle || ReplayUI.viewedBattles.ContainsKey(header.matchGUID));
				shareEnabled = !string.IsNullOrEmpty(pmc.player.ClanID) && !pmc.mainMenu.clanScreen.clanHub.HasSharedReplay(header.matchGUID);

				Image buttonImage = shareButton.GetComponent<Image>();

				buttonImage.material = shareEnabled ? null : SpriteManager.instance.grayscaleMat;
			}
		}

		public void OnPressWatch()
		{
			// The first watch records the client's UTC time and saves the viewed list at once.
			if (!ReplayUI.viewedBattles.ContainsKey(header.matchGUID))
			{
				ReplayUI.viewedBattles.Add(header.matchGUID, GameMaster.instance.ClientTimeUTC());
				ReplayUI.SaveViewedBattles();
			}

			MainMenuUI.startingPage = 4;

			GameMaster.instance.PlayReplay(header.matchGUID, playerHeaderIndex);
		}

		/// <summary>
		/// Repeats the RefreshShareButton checks so a grayscale button explains itself with
		/// floating text instead of opening the share popup.
		/// </summary>
		public void OnSharePress()
		{
			if (GameMaster.instance == null || GameMaster.instance.pmc == null)
			{
				return;
			}

			PlayerModelCoordinator pmc = GameMaster.instance.pmc;

			if (string.IsNullOrEmpty(pmc.player.ClanID))
			{
				pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("ReplayNotInClanError"), Color.white);
				return;
			}

			if (pmc.mainMenu.clanScreen.clanHub.HasSharedReplay(header.matchGUID))
			{
				pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("ReplayAlreadySharedError"), Color.white);
				return;
			}

			int offset = GameMaster.instance.pmc.mainMenu.battleScreen.replayPopup.replayDisplayItems.IndexOf(this);

			GameMaster.instance.pmc.mainMenu.battleScreen.replayPopup.ShowSharePopup(offset);
		}

		/// <summary>
		/// Stops any running tweens first so repeated calls do not compete. The entry starts at 0.8
		/// scale and transparent, then settles at 0.95 scale and full opacity over 0.8 seconds.
		/// </summary>
		public void itemAnimateIn()
		{
			if (fadeTween != null)
			{
				fadeTween.Kill();
			}

			if (scaleTween != null)
			{
				scaleTween.Kill();
			}

			replayItemFade.alpha = 0;
			replayItemRect.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			fadeTween = replayItemFade.DOFade(1f, 0.8f).SetEase(Ease.OutQuad);
			scaleTween = replayItemRect.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.8f).SetEase(Ease.OutQuad);
		}

		void Update()
		{
			// Refreshes the relative time every 300 frames, about every five seconds at 60 fps.
			if (Time.frameCount % 300 == 0)
			{
				string timeAgo = UIStringUtils.TimeAgo(header.matchTime);
				matchTimeText.text = timeAgo;
			}
		}
	}
}
