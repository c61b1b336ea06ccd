/*
 * Sets the player's kingdom on the server and applies the returned player. The kingdom goes into
 * the path as its integer enum value after the session token.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class SetKingdomWebRequest : QueuedWebAPIRequest
    {

        public SetKingdomWebRequest()
        {
        }

		public void Send(KingdomId kingdomID)
		{
            
			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
			request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/setkingdom/{1}",
						GameMaster.instance.pmc.sessionToken, (int) kingdomID),
					HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

				SendRequest();
		}
        
        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // The body is read as a full Player, and that replaces the local model.
            Player data = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
            GameMaster.instance.pmc.RefreshRemotePlayer(data);
        }
    }
}
