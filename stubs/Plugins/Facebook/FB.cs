// Stand-in for the Facebook SDK (Facebook.Unity): signs in as one local account with no friends; app events and purchases are sent nowhere.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>
    /// Answers on a later frame, as the SDK does. The graph knows the local account's profile,
    /// its empty friend list and no pictures.
    /// </summary>
    public static class FB
    {
        const string LocalUserId = "100000000000001";
        const string LocalUserName = "Local Player";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get; private set; }

        /// <summary>
        /// onHideUnity and authResponse are ignored here, and no app id is needed; the SDK calls
        /// onHideUnity when its own dialogs cover the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                EngineLoop.Post(() => onInitComplete());
        }

        /// <summary>
        /// Empty here, unlike the SDK, which reports the app's activation to Facebook.
        /// </summary>
        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (!IsInitialized)
            {
                Answer(callback, new LocalResult(null, "The Facebook SDK is not initialized."));
                return;
            }
            IsLoggedIn = true;
            string granted = permissions == null ? string.Empty : string.Join(",", permissions);
            Answer(callback, new LocalResult("{\"user_id\":\"" + LocalUserId + "\",\"granted_permissions\":\"" + granted + "\",\"declined_permissions\":\"\"}", null));
        }

        public static void LogOut()
        {
            IsLoggedIn = false;
        }

        /// <summary>
        /// formData is ignored, unlike the SDK, which sends it with the request; here only the GET
        /// paths in Graph get an answer.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Answer(callback, Graph(query, method));
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
        }

        static LocalResult Graph(string query, HttpMethod method)
        {
            if (!IsLoggedIn)
                return new LocalResult(null, "No user is logged in.");
            string path = query ?? string.Empty;
            int queryStart = path.IndexOf('?');
            if (queryStart >= 0)
                path = path.Substring(0, queryStart);
            path = path.Trim('/');
            if (method == HttpMethod.GET && (path == "me" || path == LocalUserId))
                return new LocalResult("{\"id\":\"" + LocalUserId + "\",\"name\":\"" + LocalUserName + "\"}", null);
            if (method == HttpMethod.GET && (path == "me/friends" || path == LocalUserId + "/friends"))
                return new LocalResult("{\"data\":[],\"summary\":{\"total_count\":0}}", null);
            if (method == HttpMethod.GET && path.EndsWith("/picture"))
                return new LocalResult(null, "The local account has no picture.");
            return new LocalResult(null, "Unsupported graph request: " + query);
        }

        static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            if (callback != null)
                EngineLoop.Post(() => callback(result));
        }
    }
}
