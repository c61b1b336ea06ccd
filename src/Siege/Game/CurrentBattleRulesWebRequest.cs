/*
 * Fetches the battle rules now in force from the API and hands them to the callback given to Send.
 * Send stores the callback, sets the retry behaviour and builds the GET request, and only then
 * queues it. The reply comes back later through onRequestFinished, which unpacks it in two steps.
 */
using System;
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The battle rules now in force; LoadBattleRulesetWebRequest fetches an older version by its
    /// id for a replay.
    /// </summary>
    public class CurrentBattleRulesWebRequest : QueuedWebAPIRequest
    {
        private Action<BattleRuleset> completedAction;

        public CurrentBattleRulesWebRequest()
        {
        }

        public void Send(Action<BattleRuleset> loadCompleted)
        {
            completedAction = loadCompleted;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(serverPaths.APIUrl + "currentbattlerules",
                HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // The payload's battleRulesJSON field is itself JSON text, so it is deserialized a
            // second time into the ruleset below.
            BattleRulesPayload payload = JsonConvert.DeserializeObject<BattleRulesPayload>(resp.DataAsText);
            completedAction(JsonConvert.DeserializeObject<BattleRuleset>(payload.battleRulesJSON));
        }
    }
}
