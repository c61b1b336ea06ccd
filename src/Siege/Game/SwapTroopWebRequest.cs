/*
 * Sends a troop swap for one deck slot to the server and refreshes the local player from the
 * Player object the reply carries.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Puts a troop card into a slot of the current deck (Deck.SwapTroop on the server).
    /// </summary>
    public class SwapTroopWebRequest : QueuedWebAPIRequest
    {
        public SwapTroopWebRequest()
        {
        }

        public void Send(int troopCardId, int troopIndex)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            // The path has the same layout as the card swap but under swaptroop: session token,
            // troop card id, then slot index.
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/swaptroop/{1}/{2}",
                        GameMaster.instance.pmc.sessionToken, troopCardId, troopIndex),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // Unlike the card swap, no tutorial event follows.
            Player player = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
            GameMaster.instance.pmc.RefreshRemotePlayer(player);
        }
    }
}
