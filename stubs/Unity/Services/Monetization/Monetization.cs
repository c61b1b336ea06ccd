// Stand-in for Unity Ads (UnityEngine.Monetization): every placement is ready once initialized, shows nothing and ends finished.
namespace UnityEngine.Monetization
{
    public static class Monetization
    {
        public static bool isSupported
        {
            get { return true; }
        }

        static bool isInitialized;

        public static void Initialize(string gameId, bool testMode)
        {
            isInitialized = true;
        }

        public static bool IsReady(string placementId)
        {
            return isInitialized;
        }

        public static PlacementContent GetPlacementContent(string placementId)
        {
            if (!isInitialized)
                return null;
            return new ShowAdPlacementContent(placementId);
        }
    }
}
