/*
 * Send stores the callback and sends a GET to leavechallenge with the session token.
 * onRequestFinished then deserializes the reply, refreshes the player model from the player in it,
 * and calls the callback.
 */
using System;
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Ends the player's challenge run without its chest.
    /// </summary>
    public class LeaveChallengeWebRequest : QueuedWebAPIRequest
    {
        private Action<LeaveChallengePayload> answered;

        public LeaveChallengeWebRequest()
        {
        }

        public void Send(Action<LeaveChallengePayload> answered)
        {
            this.answered = answered;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/leavechallenge",
                        GameMaster.instance.pmc.sessionToken),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            LeaveChallengePayload payload = JsonConvert.DeserializeObject<LeaveChallengePayload>(resp.DataAsText);
            // The refresh runs before the callback, so the callback already sees the updated
            // player.
            GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);
            answered(payload);
        }
    }
}
