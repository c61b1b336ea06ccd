/*
 * Asks the server to clear a session token, using the last token saved in PlayerPrefs under
 * "lastKnownSessionToken". No response handler is passed, so the reply is ignored.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class ClearSessionTokenWebRequest : WebAPIRequest
    { 
        public ClearSessionTokenWebRequest() : base()
        {

        }

        public void Send()
        {
            // If the PlayerPrefs key is absent the token segment is empty, so the path ends right
            // after "clearsessiontoken/".
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "clearsessiontoken/{0}",
                PlayerPrefs.GetString("lastKnownSessionToken", string.Empty)), BestHTTP.HTTPMethods.Get, null,
                REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }
    }
}
