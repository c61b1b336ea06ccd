using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Sent every 30 seconds while logged in: keeps the server clock for ClientTimeUTC and tells
    /// the client what changed on the server since. Not queued, so it never holds up the player's
    /// own requests.
    /// </summary>
    public class ServerPingWebRequest : WebAPIRequest
    {
        public ServerPingWebRequest()
        {
        }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/ping",
                        GameMaster.instance.pmc.sessionToken),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            ServerPingPayload payload = resp.IsSuccess ? JsonConvert.DeserializeObject<ServerPingPayload>(resp.DataAsText) : null;
            GameMaster.instance.GotServerPing(payload);

            // What changed is fetched after the battle: the next ping asks again.
            if (payload == null || GameMaster.instance.IsInABattle())
            {
                return;
            }

            if (payload.CheckStoreContent)
            {
                new FetchStoreContentsWebRequest().Send();
            }
            if (payload.CheckFreeChests)
            {
                GameMaster.instance.pmc.player.ProcessFreeChests(GameMaster.instance.MetaRuleset);
            }
            if (payload.CheckChallengeRules)
            {
                new CurrentChallengesWebRequest().Send(GameMaster.instance.GotCurrentChallengeRules);
            }
            if (payload.CheckActionQueue)
            {
                new ProcessActionQueueWebRequest().Send();
            }
        }
    }
}
