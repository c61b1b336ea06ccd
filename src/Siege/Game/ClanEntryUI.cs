using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One clan in the browser's list. A press asks the server for the clan's details; only one
    /// such request may be out at a time.
    /// </summary>
    public class ClanEntryUI : MonoBehaviour
    {
        /// <summary>
        /// Set while a clan info request is out; the clan screen clears it when the answer shows.
        /// </summary>
        public static bool outstandingClanInfoRequest;

        public TextMeshProUGUI nameLabel;
        public TextMeshProUGUI scoreLabel;
        public TextMeshProUGUI membersLabel;
        public Image border;
        public Image background;
        public Image icon;

        private Clan clan;

        public void Initialize(Clan clan)
        {
            this.clan = clan;
            nameLabel.text = clan.Name;
            scoreLabel.text = clan.Score.ToString("N0");
            int maxMembers = GameMaster.instance.MetaRuleset.clanRuleset != null ? GameMaster.instance.MetaRuleset.clanRuleset.maxMembers : 0;
            membersLabel.text = clan.MemberCount + "/" + maxMembers;
            SpriteManager.instance.SetClanArt(clan, border, background, icon);
        }

        public void OnEntryPress()
        {
            if (clan == null || outstandingClanInfoRequest)
            {
                return;
            }
            outstandingClanInfoRequest = true;
            new ClanInfoWebRequest().Send(clan.id, payload =>
            {
                if (payload == null)
                {
                    outstandingClanInfoRequest = false;
                    return;
                }
                GameMaster.instance.pmc.mainMenu.clanScreen.ShowClanInfo(payload);
            }, 3);
        }
    }
}
