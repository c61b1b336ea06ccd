/*
 * Switches the player's active deck to a given index and applies the player the server returns.
 * The session token and deck index go in the path, and the response replaces the local player.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class SwitchDeckWebRequest : QueuedWebAPIRequest
    {
        public SwitchDeckWebRequest()
        {
        }

		public void Send(int newDeckIndex)
		{
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
			request = CreateNewRequest(
					string.Format(
                        serverPaths.APIUrl + "player/{0}/switchdeck/{1}",
						GameMaster.instance.pmc.sessionToken, newDeckIndex),
					HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);


            SendRequest();
        }
        
        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // The whole body is read as a Player, and there is no separate success flag.
            Player player = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
            GameMaster.instance.pmc.RefreshRemotePlayer(player);
        }
    }
}
