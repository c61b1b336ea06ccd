/*
 * Fetches another player's public profile with a GET and passes the parsed PlayerProfile to the
 * caller. The callback runs only when the response succeeded, has a body and parses to a non-null
 * profile. In every other case nothing is called.
 */
using System;
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Another player's public profile, looked up by its public profile id.
    /// </summary>
    public class PublicProfileWebRequest : QueuedWebAPIRequest
    {
        private Action<PlayerProfile> finishAction;

        public PublicProfileWebRequest()
        {
        }

        public void Send(string publicProfileID, Action<PlayerProfile> finish)
        {
            // The callback is kept in a field because the response arrives later, through
            // onRequestFinished.
            finishAction = finish;
            request = CreateNewRequest(
                    string.Format(serverPaths.APIUrl + "publicprofile/{0}", publicProfileID),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            if (!resp.IsSuccess || string.IsNullOrEmpty(resp.DataAsText))
            {
                return;
            }
            PlayerProfile profile = JsonConvert.DeserializeObject<PlayerProfile>(resp.DataAsText);
            if (profile != null)
            {
                finishAction(profile);
            }
        }
    }
}
