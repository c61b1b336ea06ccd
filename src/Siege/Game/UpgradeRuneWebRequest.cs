/*
 * Asks the server to upgrade one rune by id. On a successful reply it replaces the local player
 * with the server's copy and redraws the rune selection screen. The request is a GET whose path
 * carries the session token and the rune id.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class UpgradeRuneWebRequest : QueuedWebAPIRequest
    {
        public UpgradeRuneWebRequest()
        {
        }

        /// <summary>
        /// Send builds the request with the TimeoutRetryErrorRestart handling and then sends it.
        /// </summary>
        public void Send(int runeId)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/upgraderune/{1}",
                        GameMaster.instance.pmc.sessionToken, runeId),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        /// <summary>
        /// A refused upgrade leaves the player and the runes as they were.
        /// </summary>
        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            UpgradeRunePayload payload = JsonConvert.DeserializeObject<UpgradeRunePayload>(resp.DataAsText);
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            if (payload != null && payload.Succeeded)
            {
                pmc.RefreshRemotePlayer(payload.Player);
                // The rune screen is redrawn only while a main menu exists; the player is
                // refreshed either way.
                if (pmc.mainMenu != null)
                {
                    pmc.mainMenu.runeSelectionUI.RefreshUI();
                }
            }
        }
    }
}
