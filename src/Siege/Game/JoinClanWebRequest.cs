/*
 * Sends a request to join a clan, optionally removes the inbox message that invited the player,
 * and updates the UI from the server's result. The handler first decides whether the message is
 * consumed, then shows a popup for known refusals. Only on Okay does it store the clan, refresh
 * the player and rebuild the clan screen.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class JoinClanWebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Inbox message id passed to Send. It is null when the join did not come from a message,
        /// and then no message is removed.
        /// </summary>
        private string mID;

        public JoinClanWebRequest()
        {
        }

        public void Send(string clanID, string messageID)
        {
            mID = messageID;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            // In this path the clan id comes before the session token, unlike the player requests,
            // which lead with the token.
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "clans/joinclan/{0}/{1}",
                        clanID, GameMaster.instance.pmc.sessionToken),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }
        
        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            JoinClanPayload payload = JsonConvert.DeserializeObject<JoinClanPayload>(resp.DataAsText);


            // The message is removed for Okay or ClanFull, since either ends the invitation. It is
            // kept for any other result. The removal runs as its own request, and its callback
            // redraws the news panel.
            if (mID != null)
            {
                if (payload.result == JoinClanRequestResult.ClanFull || payload.result == JoinClanRequestResult.Okay)
                {
                    new RemoveInboxMessageRequest().Send(mID, () =>
                    {
                        GameMaster.instance.pmc.mainMenu.battleScreen.newsUI.Show(GameMaster.instance.pmc, true);

                        });
                }
            }

            // Only ClanFull and NotMinimumTier get a popup. Any other non-Okay result just returns
            // below without showing anything.
            switch (payload.result)
            {
                case JoinClanRequestResult.ClanFull:
                    InfoPopupUI.instance.ShowInfo(I2.Loc.ScriptLocalization.Get("ClanFullDesc"), I2.Loc.ScriptLocalization.Get("ClanFullTitle"), false);
                    break;
                case JoinClanRequestResult.NotMinimumTier:
                    InfoPopupUI.instance.ShowInfo(I2.Loc.ScriptLocalization.Get("ClanTierReqDesc"), I2.Loc.ScriptLocalization.Get("ClanTierReqTitle"), false);
                    break;
            }

            if (payload.result != JoinClanRequestResult.Okay)
                return;


            // The clan is set before the refresh and before the clan screen is rebuilt, so
            // Initialize sees the new clan.
            GameMaster.instance.pmc.playerClan = payload.Clan;
            
            GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);
            GameMaster.instance.pmc.mainMenu.clanScreen.Initialize(GameMaster.instance.pmc);
        }
    }
}
