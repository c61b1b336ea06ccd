/*
 * Send builds a POST to login with the game version, platform and passcode in the path and device
 * details as form data. onRequestFinished passes the parsed LoginPayload, or null when the
 * response is not a success, to the coordinator's LoggedIn.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Logs this device in with the passcode from the server status; the reply carries the session
    /// token that every later request uses.
    /// </summary>
    public class LoginWebRequest : QueuedWebAPIRequest
    {
        public LoginWebRequest()
        {
        }

        public void Send(string passcode)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(
                    string.Format(
                        serverPaths.APIUrl + "login/{0}/{1}/{2}",
                        GameMaster.instance.GameVersion, GameMaster.GetPlatform(), string.IsNullOrEmpty(passcode) ? "fail" : passcode),
                    HTTPMethods.Post, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);

            AddPostData(request, "deviceID", GameMaster.DeviceIdentifier());
            // The platform goes both in the path and in the form data.
            AddPostData(request, "platform", GameMaster.GetPlatform());
            AddPostData(request, "osVersion", SystemInfo.operatingSystem);
            AddPostData(request, "deviceModel", SystemInfo.deviceModel);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // LoggedIn receives null on any unsuccessful response, so it must handle a null
            // payload.
            LoginPayload payload = resp.IsSuccess ? JsonConvert.DeserializeObject<LoginPayload>(resp.DataAsText) : null;
            GameMaster.instance.pmc.LoggedIn(payload);
        }
    }
}
