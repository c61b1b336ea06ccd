using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// The special offer currently shown on each offer track.
    /// </summary>
    public class OfferState
    {
        public OfferState()
        {
            CurrentOffers = new Dictionary<string, CurrentOffer>();
        }

        public Dictionary<string, CurrentOffer> CurrentOffers { get; set; }

        /// <summary>
        /// Null when the track has no offer.
        /// </summary>
        public CurrentOffer GetCurrentOffer(string track)
        {
            CurrentOffer offer;
            if (track != null && CurrentOffers.TryGetValue(track, out offer))
                return offer;

            return null;
        }
    }
}
