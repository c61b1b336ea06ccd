/*
 * Wraps each BestHTTP call to the game server in a per-instance object whose errorBehavior policy
 * decides, inside a shared response handler, whether a timeout or error is retried, turned into a
 * restart alert, or passed on to the caller's callback. Subclasses set errorBehavior, build a
 * request with CreateNewRequest, attach fields through AddPostData so retries can replay them, and
 * call SendRequest. QueuedWebAPIRequest subclasses share one static queue, so only one of them is
 * in flight at a time. Static helpers also keep a downloaded-image cache on disk, with last-access
 * times stored as JSON in PlayerPrefs under "ImageRecord".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using Facebook.Unity;
using System.Diagnostics.CodeAnalysis;
using Dalvodor.Siege.Game;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Holds the three server endpoints; WebAPIRequest fills it in InitializeServerPaths, and only
    /// APIUrl can be changed afterwards through OverrideServerPathAPI.
    /// </summary>
    public class ServerPaths {

        /// <summary>
        /// Base for endpoint paths; callers append the endpoint name directly, so the value is
        /// expected to end with a slash.
        /// </summary>
        public string APIUrl { get; set; }
        public string statusUrl { get; set; }
        public string newsUrl { get; set; }
    }



    public class WebAPIRequest {
        /// <summary>
        /// Shared by every request instance; the serverPaths getter creates it on first read.
        /// </summary>
        protected static ServerPaths _serverPaths;
        /// <summary>
        /// Kept apart from _serverPaths so that InitializeServerPaths, which rebuilds the whole
        /// object, applies it again.
        /// </summary>
        private static string dynamicOverrideServerAPIPath;
        private static FileLog _fileLog;

        /// <summary>
        /// Lazily initialized, so reading it before any explicit setup still yields the default
        /// endpoints plus any stored override.
        /// </summary>
        public static ServerPaths serverPaths {
            get {
                if (_serverPaths == null) {
                    InitializeServerPaths();
                }

                return _serverPaths;
            }
            set => _serverPaths = value;
        }

        /// <summary>
        /// One log file shared by all requests; each send writes a start entry and the response
        /// handler writes the matching end entry.
        /// </summary>
        public static FileLog fileLog {
            get {
                if (_fileLog == null) {
                    _fileLog = new FileLog("webapi.log");
                }
                return _fileLog;
            }
        }

        /// <summary>
        /// Copy of every field added with AddPostData, replayed onto the fresh request object built
        /// for each retry.
        /// </summary>
        protected Dictionary<string, string> postData;

        /// <summary>
        /// Set by each subclass before sending; the ShouldRetry and ShouldRestart helpers read it
        /// to choose the reaction to timeouts and error statuses.
        /// </summary>
        protected WebRequestErrorHandling errorBehavior;

        /// <summary>
        /// Returned by LogStart and passed to LogEnd, so a log's start and end entries match even
        /// when several requests overlap.
        /// </summary>
        protected System.Guid requestLogGuid;
        /// <summary>
        /// Replaced with a new object on every retry, so after a retry it no longer refers to the
        /// request that first failed.
        /// </summary>
        protected BestHTTP.HTTPRequest request;
        /// <summary>
        /// Reset on each send, so the milliseconds logged on success cover only the final attempt.
        /// </summary>
        protected float StartSendTime;
        /// <summary>
        /// One budget shared by timeout retries and error retries of this instance;
        /// ServerStatusWebRequest raises it to 15.
        /// </summary>
        protected int retryLimit = 5;
        const long MAX_CACHE_FOLDER_SIZE = 5242880; // 5 megabytes
        protected const double REQUEST_TIMEOUT_LIMIT = 5.0;  // connect timeout, seconds
        protected const double REQUEST_LIFETIME = 20.0;      // whole request, seconds

        public const string OFFERS_FOLDER = "offers";
        public const string CHEST_OVERRIDES_FOLDER = "chests";

        /// <summary>
        /// Wraps the caller's callback so HandleResponse runs first; returning false there (retry
        /// started, restart alert shown, no GameMaster) suppresses the callback. A null response,
        /// meaning a timeout, also never reaches the callback, even when HandleResponse returns
        /// true.
        /// </summary>
        protected virtual BestHTTP.HTTPRequest CreateNewRequest(string url, BestHTTP.HTTPMethods method, BestHTTP.OnRequestFinishedDelegate callback = null,
                                            double connectTimeout = 5.0, double timeout = 20.0) {
            return new BestHTTP.HTTPRequest(
                new Uri(url),
                method,
                (BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp) => {
                    if (!HandleResponse(req, resp, callback)) {
                        return;
                    }
                    if (callback != null && resp != null) {
                        callback.Invoke(req, resp);
                    }
                }) { ConnectTimeout = TimeSpan.FromSeconds(connectTimeout), Timeout = TimeSpan.FromSeconds(timeout) };
        }

        /// <summary>
        /// The virtual override point that QueuedWebAPIRequest uses to route sends through its
        /// queue; the retry paths in HandleResponse call it too.
        /// </summary>
        protected virtual void SendRequest() {
            requestLogGuid = fileLog.LogStart(request.Uri.ToString());
            StartSendTime = Time.realtimeSinceStartup;
            request.Send();
        }

        /// <summary>
        /// Returns true when the caller's callback should run. Null resp means no response arrived,
        /// and is treated as a timeout. During a battle, failures are never retried or alerted: a
        /// timeout returns true, which the wrapper then ignores because resp is null, and an error
        /// status returns true so the callback gets the failed response.
        /// </summary>
        protected virtual bool HandleResponse(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp,
                                              BestHTTP.OnRequestFinishedDelegate callback) {

            if (GameMaster.instance == null) {
                return false;
            }

            if (resp == null) {
                //timed out!
                if (GameMaster.instance.IsInABattle()) {
                    return true;
                }

                Debug.LogWarning("Request Timed Out!  Web server not responsive: " + req.Uri);
                // Clan chat requests hand recovery to the coordinator's reconnect timer instead of
                // retrying here, so the later timeout branches are skipped for them.
                if (errorBehavior == WebRequestErrorHandling.ClanChatRetry) {
                    GameMaster.instance.pmc.RetryClanConnectInSeconds(10.0f);
                    fileLog.LogEnd(requestLogGuid, "Doing a delayed retry");
                    return false;
                }

                if (ShouldRetryOnTimeout()) {
                    // Hiding and then showing again restarts the network issue display for each
                    // retry attempt.
                    NetworkIssueDisplay.instance.HideIssueDisplay();
                    if (retryLimit > 0) {
                        NetworkIssueDisplay.instance.ShowIssueDisplay();
                        retryLimit--;
                        fileLog.LogEnd(requestLogGuid, "TIME OUT (retry): " + req.Uri);
                        //retry
                        request = CreateNewRequest(req.Uri.ToString(), req.MethodType, callback);
                        if (postData != null) {
                            foreach (var p in postData) {
                                request.AddField(p.Key, p.Value);
                            }
                        }
                        // Virtual call: for queued requests this puts the retry at the back of the
                        // shared queue instead of sending at once.
                        SendRequest();
                        return false;
                    } else if (ShouldRestartOnError() || ShouldRetryOnError()) {
                        fileLog.LogEnd(requestLogGuid, "TIME OUT (out of retries): " + req.Uri);
                        fileLog.Log("App Restart");
                        ShowServerErrorAlert(true);
                        return false;
                    }

                } else if (ShouldRestartOnError()) {
                    fileLog.Log("App Restart");
                    ShowServerErrorAlert(true);
                    return false;
                }

                fileLog.LogEnd(requestLogGuid, "TIME OUT (no retry): " + req.Uri);
            } else {
                float dt = Time.realtimeSinceStartup - StartSendTime;
                float ms = dt * 1000;
                int milliseconds = (int)(ms);

                NetworkIssueDisplay.instance.HideIssueDisplay();
                if (!resp.IsSuccess) {
                    // Because && binds tighter than ||, this reads (status 500 and timeout-retry
                    // policy) or error-retry policy. So with TimeoutRetryErrorRetry a 404 is
                    // retried too, while with TimeoutRetry a 404 is not and only a 500 is.
                    if (resp.StatusCode == 500 && ShouldRetryOnTimeout() || ShouldRetryOnError()) {
                        //retry (for error 500)
                        if (retryLimit > 0) {
                            NetworkIssueDisplay.instance.ShowIssueDisplay();
                            retryLimit--;
                            fileLog.LogEnd(requestLogGuid, "TIME OUT (retry): " + req.Uri);
                            //retry
                            request = CreateNewRequest(req.Uri.ToString(), req.MethodType, callback);
                            if (postData != null) {
                                foreach (var p in postData) {
                                    request.AddField(p.Key, p.Value);
                                }
                            }
                            SendRequest();
                            return false;
                        }
                    }

                    if (resp.Message != null) {
                        string msg = "(" + resp.StatusCode + ") " + resp.Message + " : " + req.Uri;
                        Debug.LogError(msg);
                        fileLog.LogEnd(requestLogGuid, msg);
                    } else {
                        fileLog.LogEnd(requestLogGuid, "ERROR (unspecified) : " + req.Uri);
                    }

                    if (GameMaster.instance.IsInABattle()) {
                        return true;
                    }

                    // Reached only once retries are used up or not allowed. A 503 goes straight to
                    // TryARestart; any other failing status shows the retry alert. Either way the
                    // callback is suppressed.
                    if ((ShouldRestartOnError() || ShouldRetryOnError())) {
                        if (resp.StatusCode == 503) {
                            GameMaster.instance.TryARestart();
                        } else {
                            ShowServerErrorAlert(true);
                        }
                        return false;
                    }
                } else {
                    fileLog.LogEnd(requestLogGuid, "SUCCESS " + req.Uri + "  (" + milliseconds + "ms)");
                }
            }

            // Success, or an error under a policy without restart or error-retry, lets the
            // callback run and inspect resp.IsSuccess itself.
            return true;
        }

        /// <summary>
        /// Policies that retry on a timeout; TimeoutRetry and TimeoutRetryErrorRestart also retry a
        /// status 500.
        /// </summary>
        private bool ShouldRetryOnTimeout() {
            return errorBehavior == WebRequestErrorHandling.TimeoutRetry ||
                errorBehavior == WebRequestErrorHandling.TimeoutRetryErrorRetry ||
                errorBehavior == WebRequestErrorHandling.TimeoutRetryErrorRestart ||
                errorBehavior == WebRequestErrorHandling.ClanChatRetry;
        }

        /// <summary>
        /// Policies that, once retries are used up or not allowed, end in a restart prompt rather
        /// than passing the failure on.
        /// </summary>
        private bool ShouldRestartOnError() {
            return errorBehavior == WebRequestErrorHandling.ErrorRestart ||
                errorBehavior == WebRequestErrorHandling.TimeoutRetryErrorRestart;
        }

        /// <summary>
        /// The single policy that retries any failing status, not only 500.
        /// </summary>
        private bool ShouldRetryOnError() {
            return errorBehavior == WebRequestErrorHandling.TimeoutRetryErrorRetry;
        }

        /// <summary>
        /// Both stores the field for retries and adds it to the given request. Dictionary.Add
        /// throws on a repeated field name, so each name may be added only once per instance.
        /// </summary>
        protected void AddPostData(BestHTTP.HTTPRequest request, string fieldName, string value) {
            if (postData == null) {
                postData = new Dictionary<string, string>();
            }
            postData.Add(fieldName, value);
            request.AddField(fieldName, value);
        }

        /// <summary>
        /// Called lazily by the serverPaths getter and directly by UseChinaRouteWebRequest; it
        /// rebuilds all three URLs and then applies any stored APIUrl override.
        /// </summary>
        public static void InitializeServerPaths() {
            // primary server
            serverPaths = new ServerPaths {
                APIUrl = "https://gameapi.example/api/",
                statusUrl = "https://gamestorage.example/game-chest/production/status.json",
                newsUrl = "https://gamestorage.example/game-chest/production/news.json"
            };

            if (!String.IsNullOrEmpty(dynamicOverrideServerAPIPath)) {
                serverPaths.APIUrl = dynamicOverrideServerAPIPath;
            }
        }

        /// <summary>
        /// Stores the override before applying it, so later calls to InitializeServerPaths keep it;
        /// reading serverPaths here initializes the object first if it has never been read.
        /// </summary>
        public static void OverrideServerPathAPI(string serverAPIPath) {
            WebAPIRequest.dynamicOverrideServerAPIPath = serverAPIPath;
            WebAPIRequest.serverPaths.APIUrl = WebAPIRequest.dynamicOverrideServerAPIPath;
        }

        /// <summary>
        /// With shouldRetry the alert's button calls TryARestart; without it, the button only
        /// closes the chest popup if that is showing. Each localized string falls back to English
        /// text when its lookup comes back empty.
        /// </summary>
        public static void ShowServerErrorAlert(bool shouldRetry) {
            string title = I2.Loc.ScriptLocalization.Get("ServerStatus");
            string msg = I2.Loc.ScriptLocalization.Get("DefaultServerUnavailable");
            string btnText = I2.Loc.ScriptLocalization.Get("OK");
            string retryBtnText = I2.Loc.ScriptLocalization.Get("ServerStatusButton");
            
            if (title == string.Empty) {
                title = "Server Status";
            }
            if (msg == string.Empty) {
                msg = "Cannot reach server.  Please try again later.";
            }
            if (btnText == string.Empty) {
                btnText = "OK";
            }
            if (retryBtnText == string.Empty) {
                retryBtnText = "Try Again";
            }
            
            if (shouldRetry) {
                if (GameMaster.instance != null) {
                    GameMaster.instance.ShowNativeAlert(title, msg, retryBtnText, GameMaster.instance.TryARestart);
                }
            } else {
                GameMaster.instance.ShowNativeAlert(title, msg, btnText, () => {
                    PlayerModelCoordinator pmc = GameMaster.instance.pmc;
                    if (pmc != null && pmc.mainMenu != null && pmc.mainMenu.chestPopupUI != null) {
                        if (GameMaster.instance.pmc.mainMenu.chestPopupUI.disabler.IsDisplayed) {
                            GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
                        }
                        Debug.Log("Dismissed");
                    }
                });
            }
        }



        /// <summary>
        /// The cache file name is everything after the last '/', and at least two characters must
        /// follow it. For "img/cat.png", index 3 and length 11 give "cat.png"; for "x/a", index 1
        /// is not below 3 - 2 = 1, so nothing is saved. Empty URLs or empty byte arrays are
        /// ignored.
        /// </summary>
        public static void SaveImageToCache(string imageUrl, byte[] bytes, string folder) {
            if (String.IsNullOrEmpty(imageUrl) || bytes == null || bytes.Length == 0) {
                return;
            }

            int filenameIndex = imageUrl.LastIndexOf('/');

            if (filenameIndex >= 0 && filenameIndex < imageUrl.Length - 2) {
                string persistentPath = Application.persistentDataPath + "/" + folder + "/";
                if (!System.IO.Directory.Exists(persistentPath)) {
                    System.IO.Directory.CreateDirectory(persistentPath);
                }

                string filename = imageUrl.Substring(filenameIndex + 1);

                // WriteAllBytes overwrites any earlier file with the same name in this folder.
                System.IO.File.WriteAllBytes(persistentPath + filename, bytes);

                // Record last URL access date
                string jsonRecord = PlayerPrefs.GetString("ImageRecord", JsonConvert.SerializeObject(new Dictionary<string, DateTime>()));

                Dictionary<string, DateTime> imageRecord = string.IsNullOrEmpty(jsonRecord) ?
                    new Dictionary<string, DateTime>() : JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(jsonRecord);

                // Client UTC time is stored; the cleanup methods compare entries against the same
                // clock to find ones older than seven days.
                DateTime now = GameMaster.instance.ClientTimeUTC();
                if (imageRecord != null && imageRecord.ContainsKey(filename)) {
                    imageRecord[filename] = now;
                } else if (imageRecord != null){
                    imageRecord.Add(filename, now);
                }

                PlayerPrefs.SetString("ImageRecord", JsonConvert.SerializeObject(imageRecord));

            }
        }

        /// <summary>
        /// Uses the same file name rule as SaveImageToCache. A texture is returned only when the
        /// name has a record entry and the file exists; a file on disk without an entry is treated
        /// as a miss and null is returned.
        /// </summary>
        public static Texture2D LoadImageFromCache(string imageUrl, string folder) {
            int filenameIndex = imageUrl.LastIndexOf('/');

            if (filenameIndex >= 0 && filenameIndex < imageUrl.Length - 2) {
                string filename = imageUrl.Substring(filenameIndex + 1);

                string persistentPath = Application.persistentDataPath + "/" + folder + "/";
                if (!System.IO.Directory.Exists(persistentPath)) {
                    System.IO.Directory.CreateDirectory(persistentPath);
                }

                // Record last URL access date
                string jsonRecord = PlayerPrefs.GetString("ImageRecord", JsonConvert.SerializeObject(new Dictionary<string, DateTime>()));

                Dictionary<string, DateTime> imageRecord = jsonRecord == null ?
                    new Dictionary<string, DateTime>() : JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(jsonRecord);

                DateTime now = GameMaster.instance.ClientTimeUTC();

                if (imageRecord.ContainsKey(filename) && System.IO.File.Exists(persistentPath + filename)) {
                    imageRecord[filename] = now;
                    // A hit refreshes the access time, so images that are used keep escaping the
                    // seven-day cleanup.
                    PlayerPrefs.SetString("ImageRecord", JsonConvert.SerializeObject(imageRecord));

                    // Valid image record. Load image into texture
                    Texture2D texture = new Texture2D(2, 2, TextureFormat.BGRA32, false);
                    texture.filterMode = FilterMode.Bilinear;
                    texture.LoadImage(System.IO.File.ReadAllBytes(persistentPath + filename));
                    return texture;
                }
                return null;
            }

            return null;
        }

        /// <summary>
        /// Deletes files in the folder whose record is at least seven days old, and also every file
        /// with no record entry at all. Example: an entry stamped on day 1 expires on day 8,
        /// because 1 + 7 &lt;= 8. A missing folder is created, and the method returns without
        /// pruning the record.
        /// </summary>
        public static void ClearOldImageRecords(string folder) {

            // Clear List
            string jsonRecord = PlayerPrefs.GetString("ImageRecord", JsonConvert.SerializeObject(new Dictionary<string, DateTime>()));

            Dictionary<string, DateTime> imageRecord = jsonRecord == null ?
                new Dictionary<string, DateTime>() : JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(jsonRecord);

            DateTime now = GameMaster.instance.ClientTimeUTC();

            string persistentPath = Application.persistentDataPath + "/" + folder + "/";
            if (!System.IO.Directory.Exists(persistentPath)) {
                System.IO.Directory.CreateDirectory(persistentPath);
                return;
            }

            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(persistentPath);
            System.IO.FileInfo[] files = dirInfo.GetFiles();

            foreach (System.IO.FileInfo file in files) {
                string filename = file.Name;
                string path = persistentPath + filename;
                if (imageRecord.ContainsKey(filename) && System.IO.File.Exists(path) && imageRecord[filename] + TimeSpan.FromDays(7) <= now) {
                    System.IO.File.Delete(path);
                    imageRecord.Remove(filename);
                } else if (!imageRecord.ContainsKey(filename)) {
                    // Untracked files are removed, so anything written to this folder outside
                    // SaveImageToCache is cleared on the next run.
                    System.IO.File.Delete(path);
                }
            }

            // Expired entries are collected first and removed afterwards, because removing keys
            // while enumerating the dictionary throws. This pass also drops expired entries whose
            // files are in other folders.
            List<string> toRemove = new List<string>();
            foreach (string key in imageRecord.Keys) {
                if (imageRecord[key] + TimeSpan.FromDays(7) <= now) {
                    toRemove.Add(key);                    
                }
            }
            
            foreach (string key in toRemove) {
                imageRecord.Remove(key);
            }

            PlayerPrefs.SetString("ImageRecord", JsonConvert.SerializeObject(imageRecord));
        }
        
        /// <summary>
        /// Keeps the newest files, by last write time, until the running total would reach
        /// MAX_CACHE_FOLDER_SIZE, deleting any file that would push it there. Example: newest-first
        /// sizes of 3 MB, 1.5 MB and 1 MB keep the first two (4.5 MB) and delete the third, since
        /// 5.5 MB &gt;= 5 MB. Deleted files do not add to the total, so a smaller, older file after
        /// them can still be kept.
        /// </summary>
        public static void ClearOversizedImageRecords(string folder) {
            
            // Clear List
            string jsonRecord = PlayerPrefs.GetString("ImageRecord", JsonConvert.SerializeObject(new Dictionary<string, DateTime>()));

            Dictionary<string, DateTime> imageRecord = jsonRecord == null ?
                new Dictionary<string, DateTime>() : JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(jsonRecord);

            DateTime now = GameMaster.instance.ClientTimeUTC();

            string persistentPath = Application.persistentDataPath + "/" + folder + "/";
            if (!System.IO.Directory.Exists(persistentPath)) {
                System.IO.Directory.CreateDirectory(persistentPath);
                return;
            }

            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(persistentPath);
            System.IO.FileInfo[] files = dirInfo.GetFiles();
            
            var filesOrdered = files.OrderByDescending(f => f.LastWriteTime);

            long size = 0;
            foreach (System.IO.FileInfo file in filesOrdered) {
                string filename = file.Name;
                string path = persistentPath + filename;
                if (System.IO.File.Exists(path) && size + file.Length >= MAX_CACHE_FOLDER_SIZE) {
                    System.IO.File.Delete(path);
                    if (imageRecord.ContainsKey(filename)) {
                        imageRecord.Remove(filename);
                    }
                } else {
                    size += file.Length;
                }
            }

            // Same seven-day pruning of record entries as ClearOldImageRecords, whether or not the
            // file was deleted above.
            List<string> toRemove = new List<string>();
            foreach (string key in imageRecord.Keys) {
                if (imageRecord[key] + TimeSpan.FromDays(7) <= now) {
                    toRemove.Add(key);                    
                }
            }
            
            foreach (string key in toRemove) {
                imageRecord.Remove(key);
            }

            PlayerPrefs.SetString("ImageRecord", JsonConvert.SerializeObject(imageRecord));
        }

    }



    public class QueuedWebAPIRequest : WebAPIRequest {


        /// <summary>
        /// Builds the same wrapper as the base; the wrapper's virtual HandleResponse call resolves
        /// to the queue-aware override below.
        /// </summary>
        protected override BestHTTP.HTTPRequest CreateNewRequest(string url, BestHTTP.HTTPMethods method, BestHTTP.OnRequestFinishedDelegate callback = null,
                                            double connectTimeout = 5.0, double timeout = 20.0) {
            return new BestHTTP.HTTPRequest(
                new Uri(url),
                method,
                (BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp) => {
                    if (!HandleResponse(req, resp, callback)) {
                        return;
                    }
                    if (callback != null && resp != null) {
                        callback.Invoke(req, resp);
                    }
                }) { ConnectTimeout = TimeSpan.FromSeconds(connectTimeout), Timeout = TimeSpan.FromSeconds(timeout) };
        }

        /// <summary>
        /// Every send, including retries started from HandleResponse, joins the back of the shared
        /// queue; ProcessQueue sends it at once only if nothing else is in flight.
        /// </summary>
        protected override void SendRequest() {
            QueuedWebAPIRequest.queuedRequests.Enqueue(this);
            ProcessQueue();
        }

        /// <summary>
        /// Static, so all queued request types together allow only one request in flight at a time.
        /// </summary>
        protected static bool requestEnroute = false;
        protected static Queue<QueuedWebAPIRequest> queuedRequests = new Queue<QueuedWebAPIRequest>();

        /// <summary>
        /// Sends the request at the head of the queue and disables server buttons while it is
        /// pending. If a request is already in flight, it returns and leaves the queue untouched.
        /// </summary>
        static void ProcessQueue() {
            if (requestEnroute) {
                return;
            }

            if (QueuedWebAPIRequest.queuedRequests.Count > 0) {
                QueuedWebAPIRequest req = QueuedWebAPIRequest.queuedRequests.Dequeue();
                requestEnroute = true;
                req.SendQueueRequest();
                ButtonLimiter.DisableServerButtons(req.request.Uri.ToString()); 
            }
        }

        /// <summary>
        /// Lets GameMaster know a queued request has started, then runs the base logging and send,
        /// bypassing the enqueue override.
        /// </summary>
        private void SendQueueRequest() {
            GameMaster.instance.StartQueuedRequest();
            base.SendRequest();
        }

        /// <summary>
        /// Releases the slot and re-enables buttons before the base handling, so a retry started
        /// there can go out at once. Example: with B waiting, A times out; its retry is queued
        /// behind B, ProcessQueue sends B, and A goes out after B's response.
        /// </summary>
        protected override bool HandleResponse(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp,
                                              BestHTTP.OnRequestFinishedDelegate callback) {
            GameMaster.instance.EndQueuedRequest();
            ButtonLimiter.EnableServerButtons();
            QueuedWebAPIRequest.requestEnroute = false;
            bool retVal = base.HandleResponse(req, resp, callback);
            // If the base handling already sent a request, requestEnroute is true again and this
            // call returns without sending anything.
            if (QueuedWebAPIRequest.queuedRequests.Count > 0) {
                ProcessQueue();
            }
            return retVal;
        }
    }

    



    /// <summary>
    /// Not queued: device events go out directly, in parallel with queued traffic, and are retried
    /// on timeouts and on status 500.
    /// </summary>
    public class SendDeviceEvent : WebAPIRequest {
        private bool sentDeviceDetail;

        /// <summary>
        /// The whole event is serialized into the single form field "deviceEvent". Seconds is
        /// cleared when GameMaster marks session timing invalid, so the server receives null rather
        /// than an unreliable elapsed time.
        /// </summary>
        public void Send(string eventName, UserData userData) {
          errorBehavior = WebRequestErrorHandling.TimeoutRetry;
          request = CreateNewRequest(string.Format(serverPaths.APIUrl + "recorddeviceevent"),
                                        BestHTTP.HTTPMethods.Post, onRequestFinished);
          DeviceEvent deviceEvent = new DeviceEvent {
            DeviceIDHash = GameMaster.DeviceIdentifier(),
            EventName = eventName,
            RunNumber = GameMaster.GetAppRunNumber(),
            Seconds = Time.realtimeSinceStartup,
            Build = "1.10.30",
            UserData = userData
          };
          if (GameMaster.sessionTimingInvalid) {
            deviceEvent.Seconds = null;
          }

          // Remembers that device detail was included, so that only a successful send of it sets
          // the PlayerPrefs flag.
          if (userData != null && userData.Device != null) {
            sentDeviceDetail = true;
          }

          AddPostData(request, "deviceEvent", JsonConvert.SerializeObject(deviceEvent));
          SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp) {
            if (sentDeviceDetail && resp != null && resp.IsSuccess) {
                PlayerPrefs.SetInt("SentDeviceDetailMetric", 1);
            }
        }
    }



    /// <summary>
    /// Version, platform and passcode become path segments of the versioncheck3 URL; timeouts and
    /// 500s are retried, and other failures end in a restart prompt.
    /// </summary>
    public class VersionCheckWebRequest : QueuedWebAPIRequest {
        public void Send(string passcode, string platform) {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "versioncheck3/{0}/{1}/{2}", GameMaster.instance.GameVersion, platform, passcode),
                                    BestHTTP.HTTPMethods.Post, onRequestFinished);
            AddPostData(request, "buildRegion", "global");

            SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp) {
            // Only reached with a non-null response; under this policy that means a success or a
            // battle-time failure, whose body is parsed the same way.
            VersionCheckPayload payload = JsonConvert.DeserializeObject<VersionCheckPayload>(resp.DataAsText);

	        GameMaster.instance.HandleVersionResponse(payload);
        }
    }

    /// <summary>
    /// Queued GET whose completion rebuilds the server paths, keeping any API override, and marks
    /// the check as done in GameMaster.
    /// </summary>
    public class UseChinaRouteWebRequest : QueuedWebAPIRequest {
        public void Send() {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "usechinaroute"),
                                    BestHTTP.HTTPMethods.Get, onRequestFinished);
            SendRequest();
        }

        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp) {
            UseChinaRoutePayload payload = JsonConvert.DeserializeObject<UseChinaRoutePayload>(resp.DataAsText);

            InitializeServerPaths();
            GameMaster.chinaChecked = true;
        }
    }


    /// <summary>
    /// Fetches the status JSON with the error-retry policy, so timeouts and any failing status are
    /// retried against the raised limit of 15 set below.
    /// </summary>
    public class ServerStatusWebRequest : QueuedWebAPIRequest {
        public void Send() {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRetry;
            request = CreateNewRequest(WebAPIRequest.serverPaths.statusUrl, BestHTTP.HTTPMethods.Get, onRequestFinished);
            // Set after the request is built and before sending; both transport retries and
            // body-parse retries draw on this budget.
            retryLimit = 15;
            SendRequest();
        }

        /// <summary>
        /// Reports up only when "status" is "up" and a key is present. Otherwise it picks a
        /// message: an exact match for the current language code wins, and English is used only
        /// while no text has been chosen yet. Example: with language fr, [en, fr] gives the French
        /// text; [fr, en] also gives French.
        /// </summary>
        private void onRequestFinished(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp) {
            bool isUp = false;
            string key = string.Empty;
            string msg = string.Empty;
            try {
                string data = resp.DataAsText;
                JObject jo = JObject.Parse(data);

                JToken statusToken = jo["status"];
                string status = statusToken.Value<string>();
                if (status == "up") {
                    JToken keyToken = jo["key"];
                    if (keyToken != null) {
                        key = keyToken.Value<string>();
                        isUp = true;
                    }
                } else {
                    var messages = jo["message"].Children().ToList();

                    string lang = I2.Loc.LocalizationManager.CurrentLanguageCode.ToLower();

                    foreach (var message in messages) {
                        string mlang = message["language"].Value<string>();
                        string mtext = message["text"].Value<string>();
                        // look for a message in the users language, otherwise default, EN.

                        if (mlang == lang) {
                            msg = mtext;
                        } else if (mlang == "en" && string.IsNullOrEmpty(msg)) {
                            msg = mtext;
                        }
                    }
                }
            } catch (Exception) {
                if (retryLimit <= 0) {
                    msg = I2.Loc.ScriptLocalization.Get("DefaultServerUnavailable");
                } else {
                    retryLimit--;
                    SendRequest();
                }
            }

            GameMaster.instance.HandleServerStatus(isUp, key, msg);
        }
    }

}
