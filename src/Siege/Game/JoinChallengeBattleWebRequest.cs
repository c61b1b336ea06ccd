using System;
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Asks the server for a token for a battle of the challenge the player has joined. A failed reply hands the callback null.
    /// </summary>
    public class JoinChallengeBattleWebRequest : WebAPIRequest
    {
        private Action<BattleTokenPayload> tokenReceived;

        public JoinChallengeBattleWebRequest()
        {
        }

        public void Send(Action<BattleTokenPayload> received, int runeId)
        {
            tokenReceived = received;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/joinchallengebattle/{1}",
                        GameMaster.instance.pmc.sessionToken, runeId),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            BattleTokenPayload payload = resp.IsSuccess ? JsonConvert.DeserializeObject<BattleTokenPayload>(resp.DataAsText) : null;
            tokenReceived(payload);
        }
    }
}
