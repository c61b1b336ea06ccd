/*
 * Reports to the server that the player has rated the game. It sends the session token and a fixed
 * path segment, and the reply is ignored.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class RatedGameWebRequest : WebAPIRequest
    { 
        public RatedGameWebRequest() : base()
        {

        }

        public void Send()
        {
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/hasratedgame/{1}",
                GameMaster.instance.pmc.sessionToken, "1.10.30"), BestHTTP.HTTPMethods.Get, onRequestFinished,
                REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);
            SendRequest();
        }

        /// <summary>
        /// Left empty, so nothing changes locally when the server replies.
        /// </summary>
        void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp)
        {

        }
    }

} 
