/*
 * Asks the server to copy the given spell and troop lists into a deck slot and applies the
 * returned player. Send puts the session token and target deck index into the path and attaches
 * both card lists as JSON. The response handler refreshes the local player model from the server's
 * copy.
 */
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class CopyDeckWebRequest : QueuedWebAPIRequest
    {
        public CopyDeckWebRequest()
        {
        }

        public void Send(int newDeckIndex, List<int> spells, List<int> troops)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;

            // The path carries the session token and the deck index, for example
            // ".../player/{token}/copydeck/2" for index 2.
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/copydeck/{1}",
						GameMaster.instance.pmc.sessionToken, newDeckIndex),
					HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            // Each list is sent as a JSON array string in its own form field, for example
            // "[3,7,12]".
            AddPostData(request, "spells", JsonConvert.SerializeObject(spells));
            AddPostData(request, "troops", JsonConvert.SerializeObject(troops));

            SendRequest();
        }
        
        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // The whole response body is read as a Player, and that replaces the client's view of
            // the player.
            Player player = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
            GameMaster.instance.pmc.RefreshRemotePlayer(player);
        }
    }
}
