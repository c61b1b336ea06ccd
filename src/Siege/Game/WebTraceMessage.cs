/*
 * Sends a diagnostic message to the server's trace endpoint. The header goes in the path and the
 * text in a form field, and no reply is handled. MatchRewardWebRequest uses it to flag a won
 * battle that earned 0 victory points.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class WebTraceMessage : WebAPIRequest
    { 
        public WebTraceMessage() : base()
        {

        }

        public void Send(string header, string message)
        {
            // The header becomes a path segment, so it is part of the URL, while the longer text
            // goes in the "message" form field below.
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "maintenance/trace/{0}/{1}",
                GameMaster.instance.pmc.sessionToken, header), BestHTTP.HTTPMethods.Get, null,
                REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            AddPostData(request, "message", message);

            SendRequest();
        }        
    }

} 
