/*
 * Fetches the meta ruleset with a GET to the API's metarules path and hands the result to the
 * caller's callback. The response comes as JSON whose metaRulesJSON field is itself a JSON string,
 * so it is decoded twice. Send stores the callback before the request goes out.
 */
using System;
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class MetaRulesWebRequest : QueuedWebAPIRequest
    {
        private Action<MetaRuleset> completedAction;

        public MetaRulesWebRequest()
        {
        }

        public void Send(Action<MetaRuleset> loadCompleted)
        {
            completedAction = loadCompleted;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(serverPaths.APIUrl + "metarules",
                HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            MetaRulesPayload payload = JsonConvert.DeserializeObject<MetaRulesPayload>(resp.DataAsText);
            // The second decode turns the inner metaRulesJSON string into the MetaRuleset.
            completedAction(JsonConvert.DeserializeObject<MetaRuleset>(payload.metaRulesJSON));
        }
    }
}
