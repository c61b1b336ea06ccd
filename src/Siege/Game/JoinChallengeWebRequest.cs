using System;
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Enters a run of the challenge, paying its gem entry fee; the answer says the fee or why the
    /// player may not enter.
    /// </summary>
    public class JoinChallengeWebRequest : QueuedWebAPIRequest
    {
        private Action<JoinChallengePayload> answered;

        public JoinChallengeWebRequest()
        {
        }

        public void Send(string challengeId, Action<JoinChallengePayload> answered)
        {
            this.answered = answered;
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/joinchallenge/{1}",
                        GameMaster.instance.pmc.sessionToken, challengeId),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            JoinChallengePayload payload = JsonConvert.DeserializeObject<JoinChallengePayload>(resp.DataAsText);
            GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);
            answered(payload);
        }
    }
}
