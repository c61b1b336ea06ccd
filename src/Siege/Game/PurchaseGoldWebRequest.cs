/*
 * Buys a gold store item and, if the shop is open, animates the gold into the header from that
 * item's icon. The item is stored by Send so the handler can find its shop entry.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class PurchaseGoldWebRequest : QueuedWebAPIRequest
    {
        private GoldStoreItemId item;

        public PurchaseGoldWebRequest()
        {
        }

        public void Send(GoldStoreItemId theitem)
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            item = theitem;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "purchasegold/{0}/{1}",
						GameMaster.instance.pmc.sessionToken, (int)item),
					HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);
            
			SendRequest();
        }
        
        private void onRequestFinished(HTTPRequest req, HTTPResponse resp) 
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            PurchaseGoldPayload payload = JsonConvert.DeserializeObject<PurchaseGoldPayload>(resp.DataAsText);
            
            if (payload.Succeeded && ShopUI.instance != null)
            {
                // The shop list is zero-based, while item values are used from one up, so an item
                // with value 3 animates from goldUIItems[2].
                pmc.mainMenu.AddHeaderStats(payload.GoldAmount, 0, 0, 0, 0, ShopUI.instance.goldUIItems[(int) item-1].goldImage.rectTransform.position);
            }
                
            // The refresh runs even when the purchase failed or the shop is closed.
            pmc.RefreshRemotePlayer(payload.Player);
        }
    }
}
