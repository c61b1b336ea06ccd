/*
 * Sends a GET to the player's processactionqueue endpoint, with the session token in the path. On
 * success it hands the returned processed actions to the coordinator and then installs the
 * returned player.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Has the server apply what other players did for this one since the last check (clan
    /// donations); the rewards come back as processed actions.
    /// </summary>
    public class ProcessActionQueueWebRequest : QueuedWebAPIRequest
    {
        public ProcessActionQueueWebRequest()
        {
        }

        public void Send()
        {
            // Sets the error handling before the request is built and sent.
            errorBehavior = WebRequestErrorHandling.TimeoutRetry;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/processactionqueue",
                        GameMaster.instance.pmc.sessionToken),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // A failed response is ignored, and the current player stays as it is.
            if (!resp.IsSuccess)
            {
                return;
            }
            ProcessActionQueuePayload payload = JsonConvert.DeserializeObject<ProcessActionQueuePayload>(resp.DataAsText);
            if (payload == null || payload.Player == null)
            {
                return;
            }
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            // Runs before RefreshRemotePlayer, because the header counts rewards from the totals
            // it currently shows, before the player that already includes them is installed.
            pmc.ShowProcessedActions(payload.ProcessedActions);
            pmc.RefreshRemotePlayer(payload.Player);
        }
    }
}
