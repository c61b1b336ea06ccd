/*
 * Posts a requested name and applies the outcome. On success it refreshes the player from the
 * payload, reports the name change and notifies LoginUI if one exists. Any other result passes an
 * error code to LoginUI, which is "NameLengthIssue" when the server gave none.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class SetNameWebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Kept for the callback, because the response carries the player but not the name that was
        /// asked for.
        /// </summary>
        private string requestedName;

        public SetNameWebRequest()
        {
        }

        public void Send(string newName)
        {
            requestedName = newName;
            // TimeoutRetryErrorRestart is set before the request is created.
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/setname",
                        GameMaster.instance.pmc.sessionToken),
                    HTTPMethods.Post, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            AddPostData(request, "name", newName);

            SendRequest();
        }

        /// <summary>
        /// A refusal leaves the player as it was and hands LoginUI the server's error code, which is
        /// a localisation key.
        /// </summary>
        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            SetNamePayload payload = JsonConvert.DeserializeObject<SetNamePayload>(resp.DataAsText);
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            if (payload != null && payload.Succeeded)
            {
                // Refreshing first means pmc.player is the updated player when PlayerNameUpdated
                // reads it on the next line.
                pmc.RefreshRemotePlayer(payload.Player);
                pmc.PlayerNameUpdated(pmc.player, requestedName);
                if (LoginUI.instance != null)
                {
                    LoginUI.instance.PlayerNameAccepted();
                }
            }
            else if (LoginUI.instance != null)
            {
                // The fallback key is used when there is no payload or its error code is empty.
                LoginUI.instance.PlayerNameRejected(payload != null && !string.IsNullOrEmpty(payload.errorCode) ? payload.errorCode : "NameLengthIssue");
            }
        }
    }
}
