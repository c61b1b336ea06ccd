/*
 * Shows one clan-chat card request and lets other members donate to it. SetupItemData reads the
 * ClanMessage, shows the donated count (animated up from the previous count when asked) and then
 * works out whether to show the donate button. DonatePress sends a one-card donation, then raises
 * the local count and checks the button again. The static flag is shared by every entry.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A member's card request in the clan chat: the card, how many came in of how many asked,
    /// and the donate button for the other members.
    /// </summary>
    public class DonationRequestMessageUI : VirtualListEntry
    {
        /// <summary>
        /// Cleared while donating is not possible, so a held donate button stops repeating.
        /// </summary>
        public static bool DonationButtonsActive = true;

        public TextMeshProUGUI nameLabel;
        public TextMeshProUGUI countLabel;
        public Slider countBar;
        public Image cardArt;
        public GameObject donateButton;

        public string id { get; private set; }

        private ClanMessage message;
        private int donated;

        /// <summary>
        /// Expects a DonationRequestEntryData; it supplies the message, the previous count and
        /// whether to animate.
        /// </summary>
        public override void SetupItemData(VirtualEntryData data)
        {
            base.SetupItemData(data);
            DonationRequestEntryData entry = data as DonationRequestEntryData;
            message = entry.Message;
            id = message.id;
            nameLabel.text = message.PlayerName;
            SpriteManager.instance.SetCardArt(message.CardRequest, cardArt);

            donated = message.TotalDonated;
            // Animates only a rise: with a previous count of 2 and 5 donated now, it shows 2/total
            // and then tweens up to 5 over half a second, redrawing the count on each update. An
            // equal or lower count is shown at once.
            if (entry.AnimateIncrease && entry.previousDonationCount < donated)
            {
                int shown = entry.previousDonationCount;
                ShowCount(shown);
                DOTween.To(() => shown, x => shown = x, donated, 0.5f).OnUpdate(() => ShowCount(shown));
            }
            else
            {
                ShowCount(donated);
            }
            RefreshDonateButton();
        }

        void ShowCount(int count)
        {
            countLabel.text = count + "/" + message.TotalAllowed;
            // A TotalAllowed of zero leaves the bar empty and avoids dividing by zero. The clamp
            // keeps an overfilled request, such as 12 of 10, at full.
            countBar.value = message.TotalAllowed > 0 ? Mathf.Clamp01((float)count / message.TotalAllowed) : 0;
        }

        void RefreshDonateButton()
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            MetaCardRule rule = GameMaster.instance.MetaRuleset.GetCardRule(message.CardRequest);
            Card card = pmc.player.GetCardById(message.CardRequest, false);
            // Shown only for another player's request that is not yet filled, when the viewer
            // holds at least one of the card and its rarity passes CanDonateCard.
            bool canDonate = message.InitiatingPlayer != pmc.player.PublicProfileID
                && donated < message.TotalAllowed
                && card != null && card.Quantity > 0
                && rule != null && pmc.player.CanDonateCard(GameMaster.instance.MetaRuleset, rule.Rarity);
            donateButton.SetActive(canDonate);
        }

        /// <summary>
        /// Gives one card to the request, answered in the clan chat against the request's id.
        /// </summary>
        public void DonatePress()
        {
            // Checking activeSelf means a press after the button has hidden sends nothing.
            if (!DonationButtonsActive || !donateButton.activeSelf)
            {
                return;
            }
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            pmc.SendClanMessage(new ClanMessage
            {
                messageType = ClanMessageType.DonationRequest,
                targetClanMessageId = id,
                CardRequest = message.CardRequest,
                TotalDonated = 1
            });
            // The count rises locally without waiting for the server, so a request going from 9/10
            // to 10/10 hides the button straight away.
            donated++;
            ShowCount(donated);
            RefreshDonateButton();
        }
    }
}
