/*
 * Asks the web API to award the tutorial gems to the session's player. On a reply that parses and
 * reports success, it shows the gem change in the header, refreshes the local player model from
 * the returned player and advances the second metagame tutorial step.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class AwardTutorialGemsWebRequest : QueuedWebAPIRequest
    {
        public AwardTutorialGemsWebRequest()
        {
        }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            // The session token is the player segment of the path, e.g. APIUrl +
            // "player/<token>/awardtutorialgems", sent as a GET.
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/awardtutorialgems",
                        GameMaster.instance.pmc.sessionToken),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            TutorialGemsPayload payload = JsonConvert.DeserializeObject<TutorialGemsPayload>(resp.DataAsText);
            // A reply whose text parses to null, as empty text does, or one with Succeeded false
            // ends here with no gem, player or tutorial change.
            if (payload == null || !payload.Succeeded)
            {
                return;
            }
            if (HeaderStatAnimationUI.instance != null)
            {
                HeaderStatAnimationUI.instance.AddGemDiff(payload.GemsAmount);
            }
            GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);

            if (TutorialUI.instance != null)
            {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ReceivedTutorialGems);
            }
        }
    }
}
