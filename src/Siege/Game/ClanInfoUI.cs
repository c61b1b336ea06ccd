using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A clan's page: banner, description, score, members, and the join or leave button.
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
        public GameObject memberEntryPrefab;
        public Button joinButton;
        public Button leaveButton;

        private PlayerModelCoordinator pmc;
        private ClanInfoPayload payload;
        private readonly List<GameObject> memberEntries = new List<GameObject>();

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
            membersLabel.text = payload.onlineCount + "/" + clan.MemberCount;
            minimumTierLabel.text = (clan.MinimumTier + 1).ToString();
            SpriteManager.instance.SetClanArt(clan, border, background, icon);

            foreach (GameObject entry in memberEntries)
            {
                Destroy(entry);
            }
            memberEntries.Clear();
            if (payload.members != null)
            {
                foreach (PlayerProfile member in payload.members)
                {
                    GameObject entry = Instantiate(memberEntryPrefab, memberContainer);
                    entry.transform.localScale = Vector3.one;
                    entry.GetComponentInChildren<TextMeshProUGUI>().text = member.GetDisplayName();
                    memberEntries.Add(entry);
                }
            }

            bool ownClan = pmc.player.ClanID == clan.id;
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
            pmc.SendClanMessage(pmc.playerClan.GenerateLeaveClanMessage(pmc.player));
            Hide();
        }

        public void OnClosePress()
        {
            Hide();
        }
    }
}
