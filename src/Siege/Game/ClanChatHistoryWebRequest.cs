/*
 * Fetches the clan's chat history, with the player's session token in the path, and hands the
 * decoded messages to the player model coordinator's GotClanMessages with the flag set to true.
 * Send must set up the request before it is sent, and the answer arrives later in
 * onRequestFinished.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The clan's recent message history, shown when the clan screen opens.
    /// </summary>
    public class ClanChatHistoryWebRequest : WebAPIRequest
    {
        public ClanChatHistoryWebRequest()
        {
        }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetry;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "clans/clanchathistory/{0}",
                        GameMaster.instance.pmc.sessionToken),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // A failed response returns before GotClanMessages is called, so the coordinator
            // receives nothing and no error is shown.
            if (!resp.IsSuccess)
            {
                return;
            }
            GameMaster.instance.pmc.GotClanMessages(JsonConvert.DeserializeObject<ClanChatPayload>(resp.DataAsText), true);
        }
    }
}
