/*
 * Requests the shop for the current session. On reply it refreshes the local player from the
 * payload and, if the shop screen is open, redraws it from that refreshed player.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Fetches the shop after a rotation; the server rotates the deals when their time is up and
    /// says so in NewStoreContent.
    /// </summary>
    public class FetchStoreContentsWebRequest : QueuedWebAPIRequest
    {
        public FetchStoreContentsWebRequest()
        {
        }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/fetchstorecontents",
                        GameMaster.instance.pmc.sessionToken),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // A payload that is null or has no Player leaves the player and the shop unchanged.
            StoreContentsPayload payload = JsonConvert.DeserializeObject<StoreContentsPayload>(resp.DataAsText);
            if (payload == null || payload.Player == null)
            {
                return;
            }
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            pmc.RefreshRemotePlayer(payload.Player);
            if (ShopUI.instance != null)
            {
                // pmc.player is read only after RefreshRemotePlayer, so the shop gets the new
                // contents and deal state.
                ShopUI.instance.RefreshShopContents(pmc.player.StoreContents, pmc.player.StoreDealState, payload.NewStoreContent);
            }
        }
    }
}
