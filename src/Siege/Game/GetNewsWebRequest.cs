/*
 * Fetches the news text with a single GET request and passes it to the news screen. A failed
 * response, or one that arrives when no news screen is present, changes nothing here.
 */
using BestHTTP;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Reads the news document from serverPaths.newsUrl and hands NewsUI its text.
    /// </summary>
    public class GetNewsWebRequest : WebAPIRequest
    {
        public GetNewsWebRequest()
        {
        }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetry;
            request = CreateNewRequest(serverPaths.newsUrl,
                HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // The instance check covers there being no news screen by the time the response
            // arrives.
            if (resp.IsSuccess && NewsUI.instance != null)
            {
                NewsUI.instance.GotTheNews(resp.DataAsText);
            }
        }
    }
}
