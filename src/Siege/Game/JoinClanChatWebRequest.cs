using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A long poll on the player's clan chat: the server answers as soon as there are messages
    /// newer than lastMessageId, or with an empty list before the request times out. The
    /// coordinator then opens the next poll.
    /// </summary>
    public class JoinClanChatWebRequest : WebAPIRequest
    {
        public JoinClanChatWebRequest()
        {
        }

        public void Send()
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            errorBehavior = WebRequestErrorHandling.ClanChatRetry;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "clans/clanchat/{0}",
                        pmc.sessionToken),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            AddPostData(request, "lastMessageId", pmc.LastClanMessageId());

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            if (!resp.IsSuccess)
            {
                pmc.RetryClanConnectInSeconds(10.0f);
                return;
            }
            pmc.GotClanMessages(JsonConvert.DeserializeObject<ClanChatPayload>(resp.DataAsText), false);
        }
    }
}
