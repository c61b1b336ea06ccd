/*
 * Posts the clan browser's filters as form fields and passes the parsed SearchClanPayload to the
 * callback. The callback runs on every response, with null when the request failed, so the caller
 * must handle null.
 */
using System;
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The clans that match the clan browser's search options, sorted as it asks.
    /// </summary>
    public class SearchClanWebRequest : QueuedWebAPIRequest
    {
        private Action<SearchClanPayload> finishAction;

        public SearchClanWebRequest()
        {
        }

        public void Send(BrowseClansUI.SortOrder sortOrder, BrowseClansUI.RecruitmentSearch recruitment, int minMembers, int maxMembers, int minScore, int maxScore, string location, Action<SearchClanPayload> finish)
        {
            finishAction = finish;
            // TimeoutRetry is set before the request is created and sent.
            errorBehavior = WebRequestErrorHandling.TimeoutRetry;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "clans/searchclans/{0}",
                        GameMaster.instance.pmc.sessionToken),
                    HTTPMethods.Post, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            // The enums are sent by their member names through ToString.
            AddPostData(request, "sortOrder", sortOrder.ToString());
            AddPostData(request, "recruitment", recruitment.ToString());
            AddPostData(request, "minMembers", minMembers.ToString());
            AddPostData(request, "maxMembers", maxMembers.ToString());
            AddPostData(request, "minScore", minScore.ToString());
            AddPostData(request, "maxScore", maxScore.ToString());
            AddPostData(request, "location", location);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // A successful response whose body is the JSON literal null also gives null.
            finishAction(resp.IsSuccess ? JsonConvert.DeserializeObject<SearchClanPayload>(resp.DataAsText) : null);
        }
    }
}
