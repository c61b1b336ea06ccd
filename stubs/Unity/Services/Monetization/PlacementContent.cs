// Stand-in for Unity Ads (UnityEngine.Monetization): every placement is ready once initialized, shows nothing and ends finished.
namespace UnityEngine.Monetization
{
    public class PlacementContent
    {
        internal PlacementContent(string placementId)
        {
            this.placementId = placementId;
        }

        public string placementId { get; private set; }
    }
}
