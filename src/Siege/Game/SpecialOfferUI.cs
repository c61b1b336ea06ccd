/*
 * Binds one view to an offer track and starts its purchase. IAP offers go to the IAP manager with
 * this view recorded as the pending source. Other offers go straight to a server request.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One special offer of a carousel. Buying goes through the store for IAP offers and straight
    /// to the server otherwise.
    /// </summary>
    public class SpecialOfferUI : MonoBehaviour
    {
        public SpecialOfferCarouselUI carousel;
        public string productId;

        private string track;
        private CurrentOffer offer;

        public void Show(SpecialOfferCarouselUI carousel, string track, CurrentOffer offer)
        {
            this.carousel = carousel;
            this.track = track;
            this.offer = offer;
            gameObject.SetActive(true);
        }

        public void OnPurchasePress()
        {
            // If the offer has not been set by Show, or a server purchase is already in flight for
            // the carousel, the press is ignored.
            if (offer == null || carousel.specialOfferPurchasePending)
            {
                return;
            }
            if (offer.Type == CurrentOffer.OfferPurchaseType.IAP)
            {
                GameMaster.instance.iapManager.pendingOfferSource = this;
                GameMaster.instance.iapManager.BeginPurchase(productId, "OFFER", track);
            }
            else
            {
                // The flag is set before sending, so further presses return early while it stays
                // set.
                carousel.specialOfferPurchasePending = true;
                new PurchaseOfferWebRequest().Send(track, productId, string.Empty, this, true);
            }
        }
    }
}
