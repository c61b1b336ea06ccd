/*
 * Downloads the battle ruleset for a given version string and passes it to the caller's completion
 * action.
 */
using System;
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class LoadBattleRulesetWebRequest : WebAPIRequest
    {
        private Action<BattleRuleset> completedAction;

        public LoadBattleRulesetWebRequest()
        {
        }

        public void Send(string rulesetVersion, Action<BattleRuleset> loadCompleted)
        {
            // The action is kept until the response arrives, and it gets whatever was deserialized
            // from the body.
            completedAction = loadCompleted;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;

            // The version string is the last path segment, for example
            // ".../battlerules/{version}".
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "battlerules/{0}", rulesetVersion),
                HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            BattleRuleset ruleset = JsonConvert.DeserializeObject<BattleRuleset>(resp.DataAsText);

            completedAction(ruleset);
        }
    }
}
