/*
 * Starts unlocking the chest in a given slot and applies the returned player. When a tutorial UI
 * exists, it also advances the first and second metagame tutorials.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class StartUnlockChestWebRequest : QueuedWebAPIRequest
    {
        public StartUnlockChestWebRequest()
        {
        }

        public void Send(int chestSlotIndex)
        {
			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
			request = CreateNewRequest(
				string.Format(
					serverPaths.APIUrl + "player/{0}/startunlockchest/{1}",
                    GameMaster.instance.pmc.sessionToken, chestSlotIndex),
				HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            Player player = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
            GameMaster.instance.pmc.RefreshRemotePlayer(player);

			// The tutorial events fire after the refresh, so any tutorial reacting to them sees
			// the updated player.
			if (TutorialUI.instance != null)
            {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.ChestUnlocking);
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ChestUnlocking);
            }
        }
    }
}
