/*
 * Builds a clan's page from a ClanInfoPayload. The labels and art come from the clan. Each member
 * profile gets one row, with that member's rank and the viewer's rank. The join and leave buttons
 * depend on the viewer's own clan id. Joining goes out as a web request with the shown clan's id,
 * while leaving goes out as a clan message built from the player's loaded clan.
 */
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A clan's page: banner, description, score, members with what the viewer's rank allows on
    /// them, and the join or leave button.
    /// </summary>
    public class ClanInfoUI : MonoBehaviour
    {
        public TextMeshProUGUI nameLabel;
        public TextMeshProUGUI descriptionLabel;
        public TextMeshProUGUI scoreLabel;
        public TextMeshProUGUI membersLabel;
        public TextMeshProUGUI minimumTierLabel;
        public Image border;
        public Image background;
        public Image icon;
        public RectTransform memberContainer;
        public ClanMemberEntryUI memberEntryPrefab;
        public Button joinButton;
        public Button leaveButton;

        private PlayerModelCoordinator pmc;
        /// <summary>
        /// The last payload drawn; OnJoinPress reads the clan id from it.
        /// </summary>
        private ClanInfoPayload payload;
        private readonly List<ClanMemberEntryUI> memberEntries = new List<ClanMemberEntryUI>();

        public void Show(PlayerModelCoordinator pmc, ClanInfoPayload payload)
        {
            this.pmc = pmc;
            gameObject.SetActive(true);
            RefreshUI(payload);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void RefreshUI(ClanInfoPayload payload)
        {
            // A missing payload or clan leaves the page unchanged and keeps the earlier payload.
            if (payload == null || payload.clan == null)
            {
                return;
            }
            this.payload = payload;
            if (pmc == null)
            {
                pmc = GameMaster.instance.pmc;
            }
            Clan clan = payload.clan;
            nameLabel.text = clan.Name;
            descriptionLabel.text = clan.Description;
            scoreLabel.text = clan.Score.ToString("N0");
            // Shows online members over the total, for example 3/25.
            membersLabel.text = payload.onlineCount + "/" + clan.MemberCount;
            minimumTierLabel.text = (clan.MinimumTier + 1).ToString();
            SpriteManager.instance.SetClanArt(clan, border, background, icon);

            bool ownClan = pmc.player.ClanID == clan.id;
            ClanRank viewerRank;
            // Outside their own clan, or when missing from its member map, the viewer counts as a
            // plain Member, and that rank is passed to every row.
            if (!ownClan || !clan.Members.TryGetValue(pmc.player.PublicProfileID, out viewerRank))
            {
                viewerRank = ClanRank.Member;
            }
            // Rows are destroyed and rebuilt on every refresh, so no row from an earlier clan
            // remains.
            foreach (ClanMemberEntryUI entry in memberEntries)
            {
                Destroy(entry.gameObject);
            }
            memberEntries.Clear();
            if (payload.members != null)
            {
                foreach (PlayerProfile member in payload.members)
                {
                    ClanMemberEntryUI entry = Instantiate(memberEntryPrefab, memberContainer);
                    entry.transform.localScale = Vector3.one;
                    ClanRank rank;
                    // A profile missing from the member map gets the enum's default value as its
                    // rank.
                    clan.Members.TryGetValue(member.PlayerProfileID, out rank);
                    entry.Initialize(pmc, member, rank, viewerRank);
                    memberEntries.Add(entry);
                }
            }

            // Join shows only to a player in no clan who is viewing another clan, and it is greyed
            // out when the player's tier is below the clan's minimum. Leave shows only on the
            // player's own clan.
            joinButton.gameObject.SetActive(!ownClan && string.IsNullOrEmpty(pmc.player.ClanID));
            joinButton.interactable = pmc.player.PlayerProgress.Tier >= clan.MinimumTier;
            leaveButton.gameObject.SetActive(ownClan);
        }

        public void OnJoinPress()
        {
            if (payload != null)
            {
                new JoinClanWebRequest().Send(payload.clan.id, null);
            }
        }

        public void OnLeavePress()
        {
            if (pmc.playerClan == null)
            {
                return;
            }
            // Leaving uses the player's loaded clan rather than the shown payload, and the page
            // closes at once.
            pmc.SendClanMessage(pmc.playerClan.GenerateLeaveClanMessage(pmc.player));
            Hide();
        }

        public void OnClosePress()
        {
            Hide();
        }
    }
}
