using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A member on a clan's page: name and rank, and the promote, demote and kick buttons for
    /// what the viewer's rank allows on this member. A Clanmaster or Moderator acts on lower
    /// ranks only, and promotes a member to below its own rank.
    /// </summary>
    public class ClanMemberEntryUI : MonoBehaviour
    {
        public TextMeshProUGUI nameLabel;
        public TextMeshProUGUI rankLabel;
        public Button promoteButton;
        public Button demoteButton;
        public Button kickButton;

        private PlayerModelCoordinator pmc;
        private string memberId;

        public void Initialize(PlayerModelCoordinator pmc, PlayerProfile member, ClanRank rank, ClanRank viewerRank)
        {
            this.pmc = pmc;
            memberId = member.PlayerProfileID;
            nameLabel.text = member.GetDisplayName();
            rankLabel.text = ScriptLocalization.Get(string.Format("ClanRank{0}", (int)rank));
            bool canChange = viewerRank >= ClanRank.Moderator && viewerRank > rank;
            promoteButton.gameObject.SetActive(canChange && rank + 1 < viewerRank);
            demoteButton.gameObject.SetActive(canChange && rank > ClanRank.Member);
            kickButton.gameObject.SetActive(canChange);
        }

        public void OnPromotePress()
        {
            pmc.SendClanMessage(pmc.playerClan.GeneratePromotePlayerMessage(pmc.player, memberId));
        }

        public void OnDemotePress()
        {
            pmc.SendClanMessage(pmc.playerClan.GenerateDemotePlayerMessage(pmc.player, memberId));
        }

        public void OnKickPress()
        {
            pmc.SendClanMessage(pmc.playerClan.GenerateKickPlayerMessage(pmc.player, memberId));
        }
    }
}
