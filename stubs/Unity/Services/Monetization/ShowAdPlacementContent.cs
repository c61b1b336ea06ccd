// Stand-in for Unity Ads (UnityEngine.Monetization): every placement is ready once initialized, shows nothing and ends finished.
namespace UnityEngine.Monetization
{
    public class ShowAdPlacementContent : PlacementContent
    {
        internal ShowAdPlacementContent(string placementId) : base(placementId)
        {
        }

        /// <summary>
        /// Writes the ad to the log and reports it finished on the next frame.
        /// </summary>
        public void Show(ShowAdFinishCallback finishCallback)
        {
            Debug.Log("Ad shown: " + placementId);
            if (finishCallback != null)
                EngineLoop.Post(() => finishCallback(ShowResult.Finished));
        }
    }
}
