/*
 * Opens a chest in a given slot, paid with gems or not, and shows its contents. Send sets up the
 * chest popup with the slot's rarity before the request goes out. The handler passes the reward to
 * that popup, then reports achievements and refreshes the player. Next it advances both metagame
 * tutorials and last of all reschedules notifications.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class OpenChestWebRequest : QueuedWebAPIRequest
    {
        private bool useGems = false;
        public OpenChestWebRequest()
        {
        }

		public void Send(int chestSlotIndex, bool spendGems)
		{
            useGems = spendGems;
			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            // chestSlotIndex must be a valid index into CurrentChests, and it is read here before
            // the server is called. The second argument to Initialize is 0.
            pmc.mainMenu.chestPopupUI.Initialize(pmc.player.PlayerProgress.CurrentChests[chestSlotIndex].Rarity, 0);
            request = CreateNewRequest(
					string.Format(
						serverPaths.APIUrl + "player/{0}/openchest/{1}/{2}",
						pmc.sessionToken, chestSlotIndex, spendGems),
					HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

				SendRequest();
		}

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            ChestOpenPayload payload = JsonConvert.DeserializeObject<ChestOpenPayload>(resp.DataAsText);

            ChestReward reward = payload.Reward;

            // The popup gets the reward and the returned player before the local model is
            // refreshed.
            pmc.mainMenu.chestPopupUI.ReceiveChestReward(reward, payload.Player);

            pmc.ReportAchievements(payload.achievementPayloads);

            pmc.RefreshRemotePlayer(payload.Player);

            // Tutorial events fire only when a TutorialUI exists, and both metagame tutorials are
            // told about the opened chest.
            if (TutorialUI.instance != null)
            {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.ChestOpened);
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ChestOpened);
            }

            // Scheduling runs after the refresh.
            NotificationManager.instance.SchedulePlayerNotifications(pmc.player);
		}
    }
}
