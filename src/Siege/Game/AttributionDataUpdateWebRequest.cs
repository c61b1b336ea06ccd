using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Sends the install attribution to the player's record. GameMaster sends it again while
    /// AttributionDataChanged stays set, so data that changes in flight is not lost.
    /// </summary>
    public class AttributionDataUpdateWebRequest : WebAPIRequest
    {
        private AttributionData sentData;

        public AttributionDataUpdateWebRequest()
        {
        }

        public void Send(AttributionData data)
        {
            sentData = data;
            errorBehavior = WebRequestErrorHandling.TimeoutRetry;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/updateattribution",
                        GameMaster.instance.pmc.sessionToken),
                    HTTPMethods.Post, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            AddPostData(request, "attributionData", JsonConvert.SerializeObject(data));

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            if (resp.IsSuccess && GameMaster.AttributionData == sentData)
            {
                GameMaster.AttributionDataChanged = false;
            }
            GameMaster.AttributionDataUpdateInProgress = false;
        }
    }
}
