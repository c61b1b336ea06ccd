/*
 * Serialises a ClanMessage to JSON and posts it with timeout retry. Success is silent. A refusal
 * or failure is logged, and only a refusal that carries a payload shows the server's message in a
 * popup.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Posts a message to the player's clan; it comes back to every member, the sender too,
    /// through the clan chat poll.
    /// </summary>
    public class SendClanMessageWebRequest : WebAPIRequest
    {
        public SendClanMessageWebRequest()
        {
        }

        public void Send(ClanMessage message)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetry;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "clans/sendmessage/{0}",
                        GameMaster.instance.pmc.sessionToken),
                    HTTPMethods.Post, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            // The whole message goes as one JSON form field.
            AddPostData(request, "message", JsonConvert.SerializeObject(message));

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            GenericResultPayload payload = resp.IsSuccess ? JsonConvert.DeserializeObject<GenericResultPayload>(resp.DataAsText) : null;
            if (payload == null || !payload.Succeeded)
            {
                Debug.LogWarning("Clan message refused: " + (payload != null ? payload.ErrorMessage : resp.StatusCode.ToString()));
                // A transport failure has no payload, so it is only logged.
                if (payload != null)
                {
                    InfoPopupUI.instance.ShowInfo(payload.ErrorMessage, I2.Loc.ScriptLocalization.Get("GenericProblemHeader"), false);
                }
            }
        }
    }
}
