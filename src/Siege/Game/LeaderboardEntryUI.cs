/*
 * SetupItemData fills a row from a LeaderboardEntryData and keeps it. OnEntryPress later uses its
 * Id and view type to fetch either clan info or a public profile from the server and show it in
 * the main menu.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One reused row of the leaderboard: rank, name, victory points and picture. A press opens
    /// the player's profile, or in the Clans view the clan's info on the clan page.
    /// </summary>
    public class LeaderboardEntryUI : MonoBehaviour
    {
        public TextMeshProUGUI rankLabel;
        public TextMeshProUGUI nameLabel;
        public TextMeshProUGUI victoryPointsLabel;
        public Image picture;
        public GameObject ownEntryHighlight;

        public BattleScreenUI BattleScreenUi { get; set; }

        private LeaderboardEntryData entryData;

        public void SetupItemData(LeaderboardEntryData data, int index)
        {
            entryData = data;
            // A rank of zero or less falls back to the row position: index 4 shows 5. N0 adds
            // group separators, for example 12,345.
            rankLabel.text = (data.rank > 0 ? data.rank : index + 1).ToString("N0");
            nameLabel.text = data.name;
            victoryPointsLabel.text = data.victoryPoints.ToString("N0");
            picture.gameObject.SetActive(data.image != null);
            picture.sprite = data.image;
            PlayerModelCoordinator pmc = GameMaster.instance != null ? GameMaster.instance.pmc : null;
            // The highlight stays off unless the game master, coordinator and player all exist and
            // the entry Id matches the player's public profile id.
            ownEntryHighlight.SetActive(pmc != null && pmc.player != null && data.Id == pmc.player.PublicProfileID);
        }

        public void OnEntryPress()
        {
            // Rows without an Id do nothing when pressed.
            if (entryData == null || string.IsNullOrEmpty(entryData.Id))
            {
                return;
            }
            if (entryData.lbViewType == LeaderboardView.Clans)
            {
                // The request is sent before the popup is hidden and the page scroll starts. The
                // clan screen is only filled when the reply arrives, which may be after the scroll
                // has begun.
                new ClanInfoWebRequest().Send(entryData.Id, clanInfoPayload =>
                {
                    GameMaster.instance.pmc.mainMenu.clanScreen.ShowClanInfo(clanInfoPayload);
                }, 0);
                BattleScreenUi.leaderboardUI.Hide();
                GameMaster.instance.pmc.mainMenu.ScrollToClanPage();
                return;
            }
            new PublicProfileWebRequest().Send(entryData.Id, profile =>
            {
                if (profile != null && GameMaster.instance.pmc.mainMenu != null)
                {
                    GameMaster.instance.pmc.mainMenu.playerProfileUI.Show(profile);
                }
            });
        }
    }
}
