/*
 * Sends the player's tutorial and step to the server as a GET request and, when the reply parses,
 * refreshes the local player from it. The tutorial enum goes into the path as its int value, next
 * to the session token of the current coordinator.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Records the player's tutorial and step on the server; the server checks the step with
    /// B17TutorialProvider before it keeps it.
    /// </summary>
    public class UpdateTutorialWebRequest : QueuedWebAPIRequest
    {
        public UpdateTutorialWebRequest()
        {
        }

        public void Send(Tutorial tutorial, int step)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/updatetutorial/{1}/{2}",
                        GameMaster.instance.pmc.sessionToken, (int)tutorial, step),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // If the reply deserializes to null, the local player is left as it was. Only the
            // Player in the payload is read.
            TutorialUpdatePayload payload = JsonConvert.DeserializeObject<TutorialUpdatePayload>(resp.DataAsText);
            if (payload != null)
            {
                GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);
            }
        }
    }
}
