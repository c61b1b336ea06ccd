using System;
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Asks the server for a token for a ranked battle, or for the friendly battle of a clan
    /// challenge; the relay coordinator connects with it. A failed reply hands the callback null.
    /// </summary>
    public class JoinBattleWebRequest : WebAPIRequest
    {
        private Action<BattleTokenPayload> tokenReceived;

        public JoinBattleWebRequest()
        {
        }

        public void Send(Action<BattleTokenPayload> received, int runeId)
        {
            tokenReceived = received;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/joinbattle/{1}",
                        GameMaster.instance.pmc.sessionToken, runeId),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        /// <summary>
        /// The friendly battle of a clan challenge: for the member who takes it, then for its
        /// challenger once it is taken. A refusal reaches the callback too.
        /// </summary>
        public void Send(string challengeId, Action<BattleTokenPayload> received, int runeId)
        {
            tokenReceived = received;
            errorBehavior = WebRequestErrorHandling.TimeoutRetry;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/joinfriendlybattle/{1}/{2}",
                        GameMaster.instance.pmc.sessionToken, challengeId, runeId),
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
