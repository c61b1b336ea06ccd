/*
 * Asks the server to award a tutorial chest through a queued GET that carries the session token
 * and chest number, then applies the returned player record and moves the tutorial on. Send keeps
 * the chest number so the response handler can pick which tutorial event to fire.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Awards the first (1) or second (2) tutorial chest into a chest slot, then moves the
    /// tutorial on to its next step.
    /// </summary>
    public class AwardTutorialChestWebRequest : QueuedWebAPIRequest
    {
        private int chestNumber;

        public AwardTutorialChestWebRequest()
        {
        }

        public void Send(int tutorialChest)
        {
            // Kept for onRequestFinished, which runs after the reply arrives.
            chestNumber = tutorialChest;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/awardtutorialchest/{1}",
                        GameMaster.instance.pmc.sessionToken, tutorialChest),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            APIPlayerPayload payload = JsonConvert.DeserializeObject<APIPlayerPayload>(resp.DataAsText);
            if (payload == null || payload.Player == null)
            {
                // With no player in the reply, nothing is refreshed and no tutorial event fires.
                return;
            }
            GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);

            if (TutorialUI.instance != null)
            {
                // Any value but 1, not just 2, fires the second-chest event.
                if (chestNumber == 1)
                {
                    TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.ReceiveFirstTutorialChest);
                }
                else
                {
                    TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ReceiveSecondTutorialChest);
                }
            }
        }
    }
}
