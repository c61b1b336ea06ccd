using System;
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ClanInfoWebRequest : QueuedWebAPIRequest
    {
        private Action<ClanInfoPayload> finishAction;

        public ClanInfoWebRequest()
        {
        }

        /// <summary>
        /// retries is how many times a timed-out request is sent again; 0 sends it once.
        /// </summary>
        public void Send(string clanID, Action<ClanInfoPayload> finish, int retries)
        {
            finishAction = finish;
            errorBehavior = retries > 0 ? WebRequestErrorHandling.TimeoutRetry : WebRequestErrorHandling.None;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "clans/claninfo/{0}/{1}",
                        clanID, GameMaster.instance.pmc.sessionToken),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);
            retryLimit = retries;

            SendRequest();
        }

        /// <summary>
        /// A failed reply hands the callback null, so a caller waiting on the reply can stop
        /// waiting.
        /// </summary>
        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            ClanInfoPayload payload = resp.IsSuccess ? JsonConvert.DeserializeObject<ClanInfoPayload>(resp.DataAsText) : null;
            finishAction(payload != null && payload.clan != null ? payload : null);
        }
    }
}
