/*
 * Fetches the current challenges with a queued GET and passes the deserialized payload to the
 * callback given to Send. The callback is stored in a field before the request goes out, because
 * the reply arrives later through onRequestFinished.
 */
using System;
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class CurrentChallengesWebRequest : QueuedWebAPIRequest
    {
        private Action<CurrentChallengesPayload> completedAction;

        public CurrentChallengesWebRequest()
        {
        }

        public void Send(Action<CurrentChallengesPayload> loadCompleted)
        {
            completedAction = loadCompleted;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(serverPaths.APIUrl + "currentchallenges",
                HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            completedAction(JsonConvert.DeserializeObject<CurrentChallengesPayload>(resp.DataAsText));
        }
    }
}
