/*
 * Asks the server to widen matchmaking for a pending battle and reports the result back to the
 * battle coordinator. Send stores the coordinator, then builds a path from the session token,
 * battle token and increase count. The handler forwards the result only while that coordinator
 * still exists.
 */
using System;
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class IncreaseMatchmakingWebRequest : WebAPIRequest
    {
        /// <summary>
        /// Held only between Send and the response so the handler can reach the coordinator that
        /// asked.
        /// </summary>
        private BattleRelayGameCoordinator coordinator;

        public IncreaseMatchmakingWebRequest()
        {
        }

        public void Send(BattleRelayGameCoordinator c, String battleToken, int increaseCount)
        {
            coordinator = c;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(
                string.Format(
                    serverPaths.APIUrl + "player/{0}/increasematchmaking/{1}/{2}",
                    GameMaster.instance.pmc.sessionToken, battleToken, increaseCount),
                HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            //This may be null if the shop gets left early. 
            if (coordinator)
            {
                // On failure no body is parsed and the payload stays null, so the coordinator gets
                // (false, null). On success it gets (true, parsed payload).
                BattleTokenPayload payload = resp.IsSuccess? JsonConvert.DeserializeObject<BattleTokenPayload>(resp.DataAsText) : null;
                coordinator.HandleIncreaseMatchMakingResponse(resp.IsSuccess, payload);    
            }
        }
    }
}
