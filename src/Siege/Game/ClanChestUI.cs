/*
 * Draws the clan chest's progress from a clan and the clan ruleset. Show stores the coordinator
 * and the payload's clan, then calls RefreshUI. RefreshUI adds up every member's shield
 * contribution, compares the sum with the ruleset's maximum, and fills the labels, the bar and the
 * ready marker. RefreshUI can also be called on its own; it then falls back to GameMaster's
 * coordinator and to the player's own clan.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The clan chest: shields the members earned towards it, its level and the time left.
    /// </summary>
    public class ClanChestUI : MonoBehaviour
    {
        public TextMeshProUGUI shieldsLabel;
        public TextMeshProUGUI levelLabel;
        public TextMeshProUGUI timeLeftLabel;
        public Slider progressBar;
        public GameObject readyIndicator;

        private PlayerModelCoordinator pmc;
        private Clan clan;

        public void Show(PlayerModelCoordinator pmc, ClanInfoPayload payload)
        {
            this.pmc = pmc;
            if (payload != null)
            {
                clan = payload.clan;
            }
            gameObject.SetActive(true);
            RefreshUI();
        }

        public void RefreshUI()
        {
            if (pmc == null)
            {
                pmc = GameMaster.instance.pmc;
            }
            // A payload clan that is the player's own is swapped for pmc.playerClan, so the
            // player's clan is read from the coordinator; with no clan set, the player's clan is
            // used as well.
            if (clan == null || (pmc.playerClan != null && pmc.playerClan.id == clan.id))
            {
                clan = pmc.playerClan;
            }
            ClanRuleset rules = GameMaster.instance.MetaRuleset.clanRuleset;
            // Without a clan or a clan ruleset, the labels keep whatever they showed before.
            if (clan == null || rules == null)
            {
                return;
            }
            int shields = 0;
            foreach (int earned in clan.ClanChestProgress.Values)
            {
                shields += earned;
            }
            int maxShields = rules.GetMaxShields();
            shieldsLabel.text = shields.ToString("N0") + "/" + maxShields.ToString("N0");
            // A zero maximum would divide by zero, so it shows an empty bar. For example, 1,500 of
            // 2,000 shields gives 0.75, and a total above the maximum clamps to 1.
            progressBar.value = maxShields > 0 ? Mathf.Clamp01((float)shields / maxShields) : 0;
            // The chest level from the ruleset is zero-based, so a level of 0 is shown as 1.
            levelLabel.text = (clan.ClanChestLevel(rules) + 1).ToString();
            timeLeftLabel.text = UIStringUtils.TimeStringForSeconds(clan.ChestEndTime - GameMaster.instance.ClientTimeUTC(), true, true);
            readyIndicator.SetActive(clan.IsClanChestReady(rules, GameMaster.instance.ClientTimeUTC()));
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
