/*
 * Lays out the player's current special offers, one offer view per track key. It also keeps flags
 * that the shop reads to decide when the carousel opens and closes. UpdateSpecialOffers rebuilds
 * the track list and marks a show as pending when any track is missing from the static
 * shownOnceIds. ShowSpecialOffer opens the container and records every listed track there, so a
 * track sets the pending flag only while the list lacks it. UIUpdate closes the carousel once the
 * list is empty and no purchase or reward animation is running.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Shows the player's current special offers, one SpecialOfferUI per offer track. An offer the
    /// player has not seen this session is shown once by itself.
    /// </summary>
    public class SpecialOfferCarouselUI : MonoBehaviour
    {
        /// <summary>
        /// Tracks already shown this session; cleared on restart.
        /// </summary>
        public static List<string> shownOnceIds = new List<string>();

        public GameObject specialOfferContainer;
        public SpecialOfferUI[] offerUIs;

        public bool showSpecialOfferPending { get; set; }
        public bool shownOnce { get; set; }
        public bool specialOfferShowing { get; private set; }
        public bool specialOfferPurchasePending { get; set; }
        public bool specialOfferRewardAnimating { get; set; }

        private readonly List<string> tracks = new List<string>();

        public void OnShopRefresh()
        {
            UpdateSpecialOffers();
        }

        public void UpdateSpecialOffers()
        {
            // Without an offer state the list stays empty, so every view below is hidden and
            // nothing is pending.
            tracks.Clear();
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            if (pmc != null && pmc.player != null && pmc.player.OfferState != null)
            {
                tracks.AddRange(pmc.player.OfferState.CurrentOffers.Keys);
            }

            for (int i = 0; i < offerUIs.Length; i++)
            {
                // Views beyond the number of tracks are hidden. Tracks beyond the number of views
                // get no view, but they still count toward showSpecialOfferPending.
                if (i < tracks.Count)
                {
                    offerUIs[i].Show(this, tracks[i], pmc.player.OfferState.GetCurrentOffer(tracks[i]));
                }
                else
                {
                    offerUIs[i].gameObject.SetActive(false);
                }
            }

            showSpecialOfferPending = tracks.Exists(track => !shownOnceIds.Contains(track));
        }

        public void ShowSpecialOffer()
        {
            // With no offers the request is dropped instead of opening an empty container.
            if (tracks.Count == 0)
            {
                showSpecialOfferPending = false;
                return;
            }
            specialOfferContainer.SetActive(true);
            specialOfferShowing = true;
            shownOnce = true;
            showSpecialOfferPending = false;
            foreach (string track in tracks)
            {
                if (!shownOnceIds.Contains(track))
                {
                    shownOnceIds.Add(track);
                }
            }
        }

        public void HideSpecialOffer()
        {
            specialOfferContainer.SetActive(false);
            specialOfferShowing = false;
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            // Only the launch carousel hands over to the card-of-the-day view when it closes.
            if (this == pmc.mainMenu.launchCarousel && pmc.cardOfTheDayInfo != null)
            {
                pmc.mainMenu.cardOfTheDayUI.ShowIfNotChangingSoon(pmc.cardOfTheDayInfo);
            }
        }

        /// <summary>
        /// Called every frame by the shop: the carousel closes once its offers are gone and no
        /// purchase or reward is still running.
        /// </summary>
        public void UIUpdate()
        {
            if (specialOfferRewardAnimating && !GameMaster.instance.pmc.mainMenu.IsScrollLocked)
            {
                specialOfferRewardAnimating = false;
            }
            if (specialOfferShowing && tracks.Count == 0 && !specialOfferPurchasePending && !specialOfferRewardAnimating)
            {
                HideSpecialOffer();
            }
        }
    }
}
