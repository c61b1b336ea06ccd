/*
 * Asks the server for the card of the day under the session token and passes the parsed answer to
 * the player model coordinator. A failed response reaches the coordinator as null, so
 * GotCardOfTheDay has to accept that. Timeouts are retried, as set in Send.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Today's featured card and the server's time when it answered.
    /// </summary>
    public class CardOfTheDayWebRequest : WebAPIRequest
    {
        public CardOfTheDayWebRequest()
        {
        }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetry;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "player/{0}/cardoftheday",
                        GameMaster.instance.pmc.sessionToken),
                    HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            CardOfTheDayPayload payload = resp.IsSuccess ? JsonConvert.DeserializeObject<CardOfTheDayPayload>(resp.DataAsText) : null;
            GameMaster.instance.pmc.GotCardOfTheDay(payload);
        }
    }
}
