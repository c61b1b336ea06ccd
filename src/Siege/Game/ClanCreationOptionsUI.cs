/*
 * Drives the clan form in two modes, chosen by whether the player already has a loaded clan and a
 * clan id. Show fills the fields from the current clan when editing, or shows the creation gold
 * cost when creating. The tier and location buttons change private fields and redraw their labels.
 * OnConfirmPress sends the full option set as a clan update message when editing. When creating,
 * it sends a create request, first offering gems if the player is short of gold.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The clan form: creates a clan for a player without one, and edits the clan's options for
    /// its members.
    /// </summary>
    public class ClanCreationOptionsUI : MonoBehaviour
    {
        public InputField nameInput;
        public InputField descriptionInput;
        public TextMeshProUGUI minimumTierLabel;
        public TextMeshProUGUI locationLabel;
        public TextMeshProUGUI costLabel;
        public Button confirmButton;

        private PlayerModelCoordinator pmc;
        private int minimumTier;
        private int icon;
        private int background;
        private int border;
        /// <summary>
        /// This location key is passed to the localization lookup for the label, and it is sent as
        /// the clan's location unless the player picks another.
        /// </summary>
        private string location = "_International";
        private ClanLocationType locationType;
        private ClanRecruitmentType recruitment;

        public void Show(PlayerModelCoordinator pmc)
        {
            this.pmc = pmc;
            Clan clan = pmc.playerClan;
            // Editing needs both the loaded clan and a clan id on the player. In creation mode,
            // the private fields keep the values they already hold, because nothing here resets
            // them.
            bool editing = clan != null && !string.IsNullOrEmpty(pmc.player.ClanID);
            if (editing)
            {
                nameInput.text = clan.Name;
                descriptionInput.text = clan.Description;
                minimumTier = clan.MinimumTier;
                icon = clan.Icon;
                background = clan.Background;
                border = clan.Border;
                location = clan.Location;
                locationType = clan.LocationType;
                recruitment = clan.Recruitment;
            }
            ClanRuleset rules = GameMaster.instance.MetaRuleset.clanRuleset;
            // The cost is visible only in creation mode; with no clan ruleset, its text is empty.
            costLabel.gameObject.SetActive(!editing);
            costLabel.text = rules != null ? rules.creationGoldCost.ToString("N0") : string.Empty;
            RefreshLabels();
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        void RefreshLabels()
        {
            // Tiers are stored zero-based and shown one-based, so a stored 0 reads as 1.
            minimumTierLabel.text = (minimumTier + 1).ToString();
            locationLabel.text = I2.Loc.ScriptLocalization.Get(location);
        }

        public void OnMinimumTierIncrementPress()
        {
            // Capped at the last tier index. For example, with 10 tier rules the highest stored
            // value is 9, shown as 10.
            minimumTier = Mathf.Min(minimumTier + 1, GameMaster.instance.MetaRuleset.TierRules.Count - 1);
            RefreshLabels();
        }

        public void OnMinimumTierDecrementPress()
        {
            // Floored at 0, the lowest tier.
            minimumTier = Mathf.Max(minimumTier - 1, 0);
            RefreshLabels();
        }

        public void OnLocationPress()
        {
            // The location codes are copied into an object-keyed dictionary, the shape the
            // selection list takes. The chosen key comes back as an object and is cast to string
            // in the callback.
            var locations = new System.Collections.Generic.Dictionary<object, string>();
            foreach (var pair in GameMaster.GetLocationCodeStrings())
            {
                locations.Add(pair.Key, pair.Value);
            }
            pmc.mainMenu.clanScreen.selectionUI.Show(locations, I2.Loc.ScriptLocalization.Get("Location"), selected =>
            {
                location = (string)selected;
                RefreshLabels();
            });
        }

        public void OnConfirmPress()
        {
            string clanName = nameInput.text.Trim();
            // The name is measured after trimming, so "  ab " is rejected; the form stays open
            // with a floating message.
            if (clanName.Length < 3)
            {
                pmc.mainMenu.ShowFloatingText(I2.Loc.ScriptLocalization.Get("ClanNameTooShort"), Color.white);
                return;
            }
            if (pmc.playerClan != null && !string.IsNullOrEmpty(pmc.player.ClanID))
            {
                // Editing goes out as a clan message rather than a web request. It carries every
                // option, including the icon, border, background and recruitment values that this
                // form never changes.
                ClanMessage update = Clan.GenerateClanUpdateMessage();
                update.newClanOptions = new ClanOptions
                {
                    Name = clanName,
                    Description = descriptionInput.text,
                    Icon = icon,
                    Background = background,
                    Border = border,
                    MinimumTier = minimumTier,
                    LocationType = locationType,
                    Location = location,
                    Recruitment = recruitment
                };
                pmc.SendClanMessage(update);
            }
            else
            {
                // Short of the gold, the player is offered to make it up with gems; the form stays
                // open until the player takes the offer.
                ClanRuleset rules = GameMaster.instance.MetaRuleset.clanRuleset;
                PlayerProgress progress = pmc.player.PlayerProgress;
                // With no clan ruleset, the gold check is skipped and the request is sent without
                // gems.
                if (rules != null && progress.Gold < rules.creationGoldCost)
                {
                    // The popup is given the gem count that covers the missing gold. Its callback
                    // sends the create request with useGems set and then closes the form.
                    PurchaseCoinsForGemsPopup.instance.ShowPopup(GameMaster.instance.MetaRuleset.StoreRules.GemsRequiredForGoldBalance(rules.creationGoldCost, progress), () =>
                    {
                        SendCreateClan(clanName, true);
                        Hide();
                    }, pmc);
                    return;
                }
                SendCreateClan(clanName, false);
            }
            // Reached after an update or a plain create request; the gem path returns early and
            // closes the form in its own callback.
            Hide();
        }

        void SendCreateClan(string clanName, bool useGems)
        {
            // A new request object is made for each call. The description is read from the input
            // at send time and is not trimmed, while the name arrives trimmed.
            new CreateClanWebRequest().Send(clanName, locationType, location, descriptionInput.text, icon, background, border, minimumTier, recruitment, useGems);
        }
    }
}
