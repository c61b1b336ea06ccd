using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Stores the push notification token on the player; the returned player carries it in
    /// iOSPushToken or GcmRegistrationID, so the same token is not sent twice.
    /// </summary>
    public class PushTokenUpdateWebRequest : WebAPIRequest
    {
        public PushTokenUpdateWebRequest()
        {
        }

        public void Send(string platform, string pushToken)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetry;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/updatepushtoken/{1}",
                        GameMaster.instance.pmc.sessionToken, platform),
                    HTTPMethods.Post, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            AddPostData(request, "pushToken", pushToken);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            if (!resp.IsSuccess)
            {
                return;
            }
            Player player = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
            GameMaster.instance.pmc.RefreshRemotePlayer(player);
        }
    }
}
