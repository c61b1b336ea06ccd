/*
 * Sends a deck card swap to the server. On reply it refreshes the local player from the returned
 * player and raises the swap event for two tutorials.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Puts a spell card into a slot of the current deck (Deck.SwapCardForCard on the server).
    /// </summary>
    public class SwapCardWebRequest : QueuedWebAPIRequest
    {
        public SwapCardWebRequest()
        {
        }

        public void Send(int newCardId, int cardIndex)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            // The GET path carries the session token, the new card id and the deck slot, in that
            // order.
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/swapcard/{1}/{2}",
                        GameMaster.instance.pmc.sessionToken, newCardId, cardIndex),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // The whole response body is read as a Player and passed to RefreshRemotePlayer.
            Player player = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
            GameMaster.instance.pmc.RefreshRemotePlayer(player);
            if (TutorialUI.instance != null)
            {
                // Both tutorials receive the event, one call each, whichever of them is running.
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.CardSwapped);
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.CardSwapped);
            }
        }
    }
}
