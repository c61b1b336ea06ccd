/*
 * Keeps one persistent game-wide controller that boots the client, gates entry into battles and
 * swaps scenes. At start it asks for server status and a version check, whose handlers set flags
 * that the Start coroutine polls frame by frame. It then logs in or, in offline mode, loads
 * bundled rules. Battle, trainer, tutorial and replay entry points share the loadInProgress and
 * okToLoadBattle flags so scene loads do not overlap: each loads a coordinator scene additively
 * over the kept menu scene, and GoBackToMenuScene later unloads it. Each frame it pings the server
 * for a clock base, shows a waiting display for slow queued requests and sends attribution
 * changes, while a long loss of focus or a failed server status destroys the object and reloads
 * scene 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using I2.Loc;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Prime31;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// Stupid manager game object that does stupid things for stupid reasons
    /// </summary>
    public class GameMaster : MonoBehaviour {

        /// <summary>
        /// Set in Awake by the first GameMaster to wake, since later copies destroy themselves.
        /// OnDestroy clears it so the GameMaster created after a restart can take over.
        /// </summary>
        public static GameMaster instance;
        /// <summary>
        /// Shared guard set while a coordinator scene loads or the gameplay scene unloads. Every
        /// battle entry point returns early while it is true, and GoBackToMenuScene ignores repeat
        /// calls until UnloadScene clears it.
        /// </summary>
        public static bool loadInProgress;
        /// <summary>
        /// Set true when a trainer fight starts; nothing in this class resets it.
        /// </summary>
        public static bool playingTrainer;
        /// <summary>
        /// Set true when a replay starts; nothing in this class resets it.
        /// </summary>
        public static bool playingReplay;
        /// <summary>
        /// Set at the end of Start only when every boot check passed; static, so it stays true
        /// across a restart within the same process.
        /// </summary>
        public static bool hasAlreadyStartedUp;
        public static bool isMainlandChina;
        public static bool chinaChecked;
        public static bool shouldIgnoreInAppProducts;
        public string GameVersion { get; set; }
        /// <summary>
        /// When true, Start skips the server status check, version check and login. It keeps the
        /// current scene as the menu scene and loads rules from LocalRulesLoader. Pings, queued
        /// request timing and quit-time token clearing are also skipped.
        /// </summary>
        public bool offlineMode;
        public bool useLocalWebServer;
        public MetaRuleset MetaRuleset { get; set; }
        public BattleRuleset BattleRuleset { get; set; }
        public CurrentChallengesPayload CurrentChallenges { get; set; }
        /// <summary>
        /// Server timestamp from the last ping reply, seeded with the device UTC time in Awake;
        /// ClientTimeUTC adds elapsed realtime to it.
        /// </summary>
        public DateTime lastServerTime { get; set; }
        public bool DebugGemPurchase { get; set; }
        /// <summary>
        /// Store prices keyed as delivered to IAPsInitialized; null until that call.
        /// </summary>
        public Dictionary<string, string> gemStorePrices { get; private set; }
        public bool hideGameUI { get; set; }
        public bool hideHealthBars { get; set; }
        public bool freeCameraControls { get; set; }
        public static string CurrentEmoteSet;
        /// <summary>
        /// Realtime since startup when the last ping reply arrived. Zero means no reply yet, which
        /// both ClientTimeUTC and DoServerPing treat as a special case.
        /// </summary>
        private float lastServerPing;
        public bool outstandingPingRequest { get; set; }
        /// <summary>
        /// Set by FinishLoadingMenuScene; until then StartLoadingMenuScene keeps the loaded menu
        /// scene from activating.
        /// </summary>
        private bool allowMenuLoadToFinish;
        public bool inFriendlyBattle { get; set; }
        public bool latestBattleRequestIsChallenge { get; set; }
        /// <summary>
        /// Menu scene that stays loaded under battle scenes, so GoBackToMenuScene can make it
        /// active again without reloading it.
        /// </summary>
        private Scene menuScene;
        /// <summary>
        /// Zero until GetAppRunNumber first runs in this process, then caches the count it stored.
        /// </summary>
        private static int appRunNumber;
        /// <summary>
        /// Written by HandleServerStatus and polled by Start, which waits until it is true.
        /// </summary>
        private bool serverStatusChecked;
        /// <summary>
        /// Written by HandleVersionResponse and DeclineGameUpdate; DoVersionCheck waits until it is
        /// true.
        /// </summary>
        private bool versionChecked;
        /// <summary>
        /// Decides whether boot continues after the version check; reset to false by Start before
        /// each check.
        /// </summary>
        private bool versionOkay;
        private bool serverIsUp;
        private string latestGameVersion { get; set; }
        private string versionLink;
        private string loginKey;        // login key is really just a passcode. Once a user is logged in, we use the session token for web requests
        public string LoginKey { get { return loginKey; } }
        private bool isInBattle;
        /// <summary>
        /// Maps each alert button label to its action. Every ShowNativeAlert call rebuilds it, and
        /// it is read when the native alert reports which label was pressed.
        /// </summary>
        private Dictionary<string, Action> alertButtonActions;
        private DateTime lostFocusTimestamp;
        private bool lostFocus;
        /// <summary>
        /// Set by TryARestart. It stops pings, queued request timing and focus handling during
        /// teardown, and tells OnDestroy to reload scene 0.
        /// </summary>
        private bool isRestarting;
        public PlayerModelCoordinator pmc;
        public IAPManager iapManager { get; private set; }
        /// <summary>
        /// Starts as an empty lambda, so invoking it with no subscribers does nothing.
        /// </summary>
        public System.Action<Dictionary<string, string>> iapInitializedCallbacks = (a) => { };
        public System.Action<Scene, Scene> sceneWasLoaded= (a,b) => { };
        /// <summary>
        /// Count of queued requests in flight, raised by StartQueuedRequest and lowered by
        /// EndQueuedRequest.
        /// </summary>
        public int OutstandingQueuedRequests { get; set; }
        /// <summary>
        /// Unscaled time at which the count last rose from zero; DoQueuedRequestTiming measures the
        /// wait from here.
        /// </summary>
        private float startedQueuedRequests;
        private const float QueuedRequestWaitTime = 1f;
        public ChinaCensor chinaCensor;
        public System.Action menuSceneActivated = () => { };
        public System.Action menuSceneDeactivated = () => { };
        public bool ReadyToJoinBattle { get { return okToLoadBattle; } }
        /// <summary>
        /// True once the menu scene is ready, or at once in offline mode. Each battle entry point
        /// clears it, and it is set again only after the gameplay scene has unloaded, so a second
        /// battle cannot start while one is loading or unloading.
        /// </summary>
        private bool okToLoadBattle = false;
        /// <summary>
        /// Once-per-process flags for the three device events. Being static, they survive a
        /// restart, so a restarted client does not resend them.
        /// </summary>
        private static bool sentStartDeviceEvent;
        private static bool sentGotPlayerDeviceEvent;
        private static bool sentInteractibleDeviceEvent;
        /// <summary>
        /// Set by CloseApp as soon as the delayed quit is scheduled.
        /// </summary>
        public bool appIsClosing;
        /// <summary>
        /// Set just before Application.Quit by the two delayed quit routines, so OnApplicationQuit
        /// does not send the token clear a second time.
        /// </summary>
        private bool cleanQuitApp;
        /// <summary>
        /// Set on pause, focus loss and restart; never cleared in this class.
        /// </summary>
        public static bool sessionTimingInvalid;

        public static AttributionData AttributionData;

        /// <summary>
        /// Polled every frame by DoAttributionChangedCheck together with
        /// AttributionDataUpdateInProgress.
        /// </summary>
        public static bool AttributionDataChanged;
        public static bool AttributionDataUpdateInProgress;

        /// <summary>
        /// Time scale, clock, input, sleep and HTTP setup run before the duplicate check, so they
        /// also run on a copy that is about to be destroyed.
        /// </summary>
        void Awake() {
            Time.timeScale = 1;
            lastServerTime = DateTime.UtcNow;
            Input.multiTouchEnabled = false;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            GameVersion = "1.10.30";
            BestHTTP.HTTPManager.Setup();
            // A copy arriving with a reloaded scene hands its own UI factory to the surviving
            // instance's coordinator, then removes itself before any registration or event
            // subscription.
            if (instance != null) {
                instance.pmc.uiFactory = pmc.uiFactory;
                Destroy(this.gameObject);
                return;
            }
            RecordStartDeviceEvent();
            Debug.Log("********* Client Version: " + GameVersion + " *********");
            instance = this;
            DontDestroyOnLoad(this);
            // Subscribed once by the surviving instance. TryARestart unsubscribes before
            // destroying, so the next instance does not forward scene changes twice.
            SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
            isRestarting = false;
            // QUALITY
            int qualityPref = PlayerPrefs.GetInt("QualityLevel", 1);
            QualitySettings.SetQualityLevel(qualityPref, true);
            Application.targetFrameRate = (qualityPref == 1) ? 60 : 30;

            AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
            AppsFlyer.setGCMProjectNumber("YOUR_GCM_PROJECT_NUMBER");

        }

        /// <summary>
        /// Sends CLIENT_START at most once per process. Device details (type, model, OS and memory
        /// sizes) are attached only when the SentDeviceDetailMetric pref reads zero; otherwise the
        /// event carries no user data.
        /// </summary>
        public static void RecordStartDeviceEvent() {
            if (sentStartDeviceEvent) {
                return;
            }
            bool sentDeviceDetailOnLastRun = PlayerPrefs.GetInt("SentDeviceDetailMetric", 0) != 0;
            new SendDeviceEvent().Send("CLIENT_START", sentDeviceDetailOnLastRun ? null :
                new UserData() {
                    Device = new DeviceDetails() {
                        Type = SystemInfo.deviceType.ToString(),
                        Model = SystemInfo.deviceModel,
                        OS = SystemInfo.operatingSystem,
                        SystemMem = SystemInfo.systemMemorySize,
                        GraphicsMem = SystemInfo.graphicsMemorySize
                    }
                });
            sentStartDeviceEvent = true;
        }

        /// <summary>
        /// Uses the same once-per-process pattern, carrying the player's public profile ID;
        /// PlayerLoggedIn calls it on each login, but only the first one sends.
        /// </summary>
        public static void RecordGotPlayerDeviceEvent(Player player) {
            if (sentGotPlayerDeviceEvent) {
                return;
            }
            new SendDeviceEvent().Send("CLIENT_GOT_PLAYER",
                new UserData() {
                    Player = new PlayerDetails() {
                        PublicProfileID = player.PublicProfileID
                    }
                });
            sentGotPlayerDeviceEvent = true;
        }

        /// <summary>
        /// Sends CLIENT_INTERACTIBLE once per process with no user data.
        /// </summary>
        public static void RecordInteractibleDeviceEvent() {
            if (sentInteractibleDeviceEvent) {
                return;
            }
            new SendDeviceEvent().Send("CLIENT_INTERACTIBLE", null);
            sentInteractibleDeviceEvent = true;
        }

        /// <summary>
        /// Records the device event first, then registers the profile ID with the attribution SDK
        /// before initializing it.
        /// </summary>
        public void PlayerLoggedIn(Player player) {
            RecordGotPlayerDeviceEvent(player);

            AppsFlyer.setCustomerUserID(player.PublicProfileID);
            AppsFlyer.setAppID("YOUR_APP_ID");
            AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY", "AppsFlyerTrackerCallbacks");
        }

        /// <summary>
        /// Only a "NAV" key acts, passing its value to DoAppNavigation; other keys are skipped.
        /// </summary>
        public void InAppMessageAction(Dictionary<string, string> actions, string actionString)
        {
            foreach(KeyValuePair<string, string> data in actions)
            {
                string key = data.Key;
                switch (key)
                {
                    case "NAV":
                        DoAppNavigation(data.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Unknown location strings match no case and do nothing. Each SHOP sub-location scrolls to
        /// the shop page and then sets one scroll flag on the main menu. The deck, leaderboard and
        /// replay cases open a page and then a view inside it, which needs pmc.mainMenu and those
        /// child objects to exist already.
        /// </summary>
        public void DoAppNavigation(string location)
        {
            switch(location)
            {
                case "SHOP":
                    pmc.mainMenu.ScrollToShopPage(false);
                    break;
                case "SHOP:CARDS":
                    pmc.mainMenu.ScrollToShopPage(false);
                    pmc.mainMenu.scrollToDeals = true;
                    break;
                case "SHOP:GEMS":
                    pmc.mainMenu.ScrollToShopPage(false);
                    pmc.mainMenu.scrollToGems = true;
                    break;
                case "SHOP:CHESTS":
                    pmc.mainMenu.ScrollToShopPage(false);
                    pmc.mainMenu.scrollToChests = true;
                    break;
                case "SHOP:GOLD":
                    pmc.mainMenu.ScrollToShopPage(false);
                    pmc.mainMenu.scrollToGold = true;
                    break;
                case "DECK":
                    pmc.mainMenu.ScrollToDeckBuildingPage();
                    break;
                case "DECK:SPELLS:COMINGSOON":
                    pmc.mainMenu.ScrollToDeckBuildingPage();
                    pmc.mainMenu.deckBuilder.spellTabUI.AdjustScrollToComingSoon();
                    break;
                case "DECK:WARRIORS:COMINGSOON":
                    pmc.mainMenu.ScrollToDeckBuildingPage();
                    pmc.mainMenu.deckBuilder.ShowUnitScreen(false);
                    pmc.mainMenu.deckBuilder.warriorTabUI.AdjustScrollToComingSoon();
                    break;
                case "LEADERBOARDS":
                    pmc.mainMenu.ScrollToBattlePage();
                    pmc.mainMenu.battleScreen.OpenLeaderboard();
                    break;
                case "CLANS":
                    pmc.mainMenu.ScrollToClanPage();
                    break;
                case "REPLAYS:FEATURED":
                    pmc.mainMenu.ScrollToBattlePage();
                    pmc.mainMenu.battleScreen.replayPopup.Show();
                    pmc.mainMenu.battleScreen.replayPopup.SelectFeatured(false);
                    break;
                case "REPLAYS:PLAYER":
                    pmc.mainMenu.ScrollToBattlePage();
                    pmc.mainMenu.battleScreen.replayPopup.Show();
                    pmc.mainMenu.battleScreen.replayPopup.SelectReplays(false);
                    break;
                case "CHALLENGES":
                    pmc.mainMenu.ScrollToChallengesPage();
                    break;
            }
        }

        /// <summary>
        /// Boot sequence. The progress values passed to ShowInitialLoad rise from 0.01 to 0.21
        /// here, and StartLoadingMenuScene continues at 0.4 and 0.45. The menu scene load is
        /// started first so it overlaps the web checks.
        /// </summary>
        IEnumerator Start() {
            SplashLoadingUI.instance.ShowInitialLoad(0.01f, "GameMaster Start()");
            if (!offlineMode) {
                StartCoroutine(StartLoadingMenuScene());
                SplashLoadingUI.instance.ShowInitialLoad(0.05f, "Started loading menu scene coroutine");
            } else {
                // Offline, the scene already showing serves as the menu scene and battles are
                // allowed at once.
                menuScene = SceneManager.GetActiveScene();
                okToLoadBattle = true;
            }
            if (BootErrorCanvas.instance != null) {
                BootErrorCanvas.instance.versionErrorDisplay.SetActive(false);
                BootErrorCanvas.instance.serverStatusDisplay.SetActive(false);
            }

            if (!offlineMode) {
                SplashLoadingUI.instance.ShowInitialLoad(0.1f, "Sending server status web request");
                new ServerStatusWebRequest().Send();
                // Waits one frame at a time until HandleServerStatus sets serverStatusChecked; if
                // no status ever arrives, boot stays here.
                while (!serverStatusChecked) {
                    yield return null;
                }
                SplashLoadingUI.instance.ShowInitialLoad(0.11f, "Got server status");
                if (!serverIsUp) {
                    yield break; // boot up screen handles server status messaging (LoadMainMenu just won't get fired!)
                }
            }

            if (!offlineMode) {
                // Both flags are reset before the check, so DoVersionCheck waits for a fresh
                // answer from HandleVersionResponse.
                versionChecked = false;
                versionOkay = false;
                SplashLoadingUI.instance.ShowInitialLoad(0.12f, "Sending do version check");
                yield return StartCoroutine(DoVersionCheck(loginKey));
                // versionOkay becomes true only for OKAY, a previously declined optional update,
                // or DeclineGameUpdate. A forced update or config error leaves it false, and boot
                // stops here.
                if (!versionOkay) {
                    yield break; // boot up screen handles version messaging
                }

            }
            SplashLoadingUI.instance.ShowInitialLoad(0.21f, "VersionCheck complete");
            // Offline, the bundled JSON texts go through GotMetaRules and GotBattleRules, so chest
            // image caching and rule stat fill-out still run.
            if (!offlineMode) {
                pmc.Login();
            } else {
                GotMetaRules(JsonConvert.DeserializeObject<MetaRuleset>(LocalRulesLoader.instance.localMetaRulesJson.text));
                GotBattleRules(JsonConvert.DeserializeObject<BattleRuleset>(LocalRulesLoader.instance.localBattleRulesJson.text));
                GotCurrentChallengeRules(LocalRulesLoader.instance.LocalChallengesPayload());
            }
            hasAlreadyStartedUp = true;
        }

        /// <summary>
        /// An empty passcode is sent as the literal "fail". The loop ends when
        /// HandleVersionResponse sets versionChecked; VERSION_AHEAD resends without setting it, so
        /// the wait spans the resend.
        /// </summary>
        private IEnumerator DoVersionCheck(string passcode) {
            new VersionCheckWebRequest().Send(passcode == string.Empty ? "fail" : passcode, GetPlatform());
            while (!versionChecked) {
                yield return null;
            }
            SplashLoadingUI.instance.ShowInitialLoad(0.19f, "VersionCheck complete in DoVersionCheck");
        }

        public void HandleVersionResponse(VersionCheckPayload payload) {
            switch (payload.status) {
                // Points the web API at the URL from the payload and repeats the check against it
                // without marking the check done.
                case VersionCeckStatus.VERSION_AHEAD:
                    // if self hosting; this is how to override the server paths so that you can switch back to local web server
                    WebAPIRequest.OverrideServerPathAPI(payload.updateURL);
                    new VersionCheckWebRequest().Send(loginKey == string.Empty ? "fail" : loginKey, GetPlatform());
                    break;
                // Config string errors end the check with versionOkay still false, so Start stops
                // after the server error alert.
                case VersionCeckStatus.ERROR_CONFIG_STRINGS:
                case VersionCeckStatus.ERROR_CLIENT_STRING:
                    versionChecked = true;
                    WebAPIRequest.ShowServerErrorAlert(true);
                    break;
                // Both statuses show a one-button alert whose button opens versionLink and quits,
                // and versionOkay stays false.
                case VersionCeckStatus.MUST_UPDATE:
                case VersionCeckStatus.PASSCODE_FAIL:
                    versionChecked = true;
                    versionLink = payload.updateURL;
                    // Each localized string falls back to built-in English text when the lookup
                    // returns an empty string.
                    string oldUpdateTitle = ScriptLocalization.Get("UpdateRequiredTitle");
                    if (oldUpdateTitle == string.Empty) {
                        oldUpdateTitle = "Update Required!";
                    }
                    string oldUpdateText = ScriptLocalization.Get("UpdateRequiredText");
                    if (oldUpdateText == string.Empty) {
                        oldUpdateText = "A newer version of Siege: Titan Wars is available." +
                                         "\n\nYou must download the new version to continue playing!";
                    }
                    string oldUpdateButton = ScriptLocalization.Get("UpdateRequiredButton");
                    if (oldUpdateButton == string.Empty) {
                        oldUpdateButton = "Get New Version";
                    }
                    ShowNativeAlert(oldUpdateTitle, oldUpdateText, oldUpdateButton, CloseForUpdate);
                    break;
                case VersionCeckStatus.CAN_UPDATE:
                    // If the player already declined exactly this version, boot continues with no
                    // prompt. Example: declining stores payload.versionCanUpdateTo, so the next
                    // launch offering that same value skips the prompt, while a different version
                    // prompts again.
                    if (payload.versionCanUpdateTo == PlayerPrefs.GetString("DeclinedUpdateToVersion", string.Empty)) {
                        versionChecked = true;
                        versionOkay = true;
                        break;
                    }
                    versionLink = payload.updateURL;
                    string newUpdateTitle = ScriptLocalization.Get("UpdateOptionalTitle");
                    if (newUpdateTitle == string.Empty) {
                        newUpdateTitle = "Update Available!";
                    }
                    string newUpdateText = ScriptLocalization.Get("UpdateOptionalText");
                    if (newUpdateText == string.Empty) {
                        newUpdateText = "A newer version of Siege: Titan Wars is available." +
                                        "\n\nWould you like to download it now?";
                    }
                    // The accept button reuses the UpdateRequiredButton key.
                    string newUpdateButton = ScriptLocalization.Get("UpdateRequiredButton");
                    if (newUpdateButton == string.Empty) {
                        newUpdateButton = "Get New Version";
                    }
                    string newUpdateButton2 = ScriptLocalization.Get("NoThanks");
                    if (newUpdateButton2 == string.Empty) {
                        newUpdateButton2 = "No Thanks";
                    }
                    // Stored so DeclineGameUpdate can save which version was declined. Neither
                    // flag is set in this branch, so boot waits until a button is pressed.
                    latestGameVersion = payload.versionCanUpdateTo;
                    ShowNativeAlert(newUpdateTitle, newUpdateText, newUpdateButton, CloseForUpdate, newUpdateButton2, DeclineGameUpdate);
                    break;
                case VersionCeckStatus.OKAY:
                    versionChecked = true;
                    versionOkay = true;
                    break;
            }
        }

        /// <summary>
        /// One-button overload; the empty second label makes the full overload build a single-entry
        /// button list and action map.
        /// </summary>
        public void ShowNativeAlert(string title, string text, string buttonText, Action buttonAction) {
            ShowNativeAlert(title, text, buttonText, buttonAction, string.Empty, null);
        }

        /// <summary>
        /// Button labels double as keys in alertButtonActions, so two equal labels make
        /// Dictionary.Add throw. The click handler is added to the alert event on each call and
        /// removes itself on the first click.
        /// </summary>
        public void ShowNativeAlert(string title, string text, string buttonText, Action buttonAction, string button2Text = null, Action button2Action = null) {
            int totalButtons = string.IsNullOrEmpty(button2Text) ? 1 : 2;
            string[] buttons = new string[totalButtons];
            buttons[0] = buttonText;
            this.alertButtonActions = new Dictionary<string, Action> {{buttonText, buttonAction},};
            if (!string.IsNullOrEmpty(button2Text)) {
                buttons[1] = button2Text;
                alertButtonActions.Add(button2Text, button2Action);
            }
            EtceteraAndroidManager.alertButtonClickedEvent += alertViewClickedButton;
            EtceteraAndroid.showAlert(title, text, buttonText, button2Text);
        }

        /// <summary>
        /// Looks up the pressed label; a label with no entry or with a null action is only logged.
        /// </summary>
        public void alertViewClickedButton(string buttonTitle) {
            EtceteraAndroidManager.alertButtonClickedEvent -= alertViewClickedButton;
            if (alertButtonActions.ContainsKey(buttonTitle) && alertButtonActions[buttonTitle] != null) {
                alertButtonActions[buttonTitle]();
            } else {
                Debug.Log("alertButtonActions didn't contain an action for this prompt button: " + buttonTitle);
            }
        }

        /// <summary>
        /// Saves the declined version so this optional update is not offered again. It sets both
        /// flags so DoVersionCheck and Start continue, and clears the splash UI's tempHide flag.
        /// </summary>
        private void DeclineGameUpdate() {
            PlayerPrefs.SetString("DeclinedUpdateToVersion", latestGameVersion);
            versionChecked = true;
            versionOkay = true;
            SplashLoadingUI.instance.tempHide = false;
        }

        public void DisableMainMenu() {
            pmc.mainMenu.gameObject.SetActive(false);
        }

        /// <summary>
        /// Loads build index 1 as a single scene, which replaces the boot scene while objects kept
        /// with DontDestroyOnLoad survive.
        /// </summary>
        public IEnumerator StartLoadingMenuScene() {
            AsyncOperation menuLoadingOperation = SceneManager.LoadSceneAsync(1);
            SplashLoadingUI.instance.asyncLoads.Add(menuLoadingOperation);
            // If FinishLoadingMenuScene has not been called, activation is held off, so the scene
            // loads but does not appear until allowed. If it was already called, the scene
            // activates as soon as it is ready.
            if (!allowMenuLoadToFinish) {
                menuLoadingOperation.allowSceneActivation = false;
                while (!allowMenuLoadToFinish) {
                    yield return null;
                }
                menuLoadingOperation.allowSceneActivation = true;

            }
            yield return menuLoadingOperation;
            SplashLoadingUI.instance.ShowInitialLoad(0.4f, "Menu scene activated");
            // Waits one extra frame after activation before looking the scene up by index. It then
            // allows battles and has the coordinator build its UI.
            yield return null;
            SplashLoadingUI.instance.ShowInitialLoad(0.45f, "Menu scene after one frame");
            menuScene = SceneManager.GetSceneByBuildIndex(1);
            okToLoadBattle = true;
            pmc.BuildUI();
        }

        public void FinishLoadingMenuScene() {
            allowMenuLoadToFinish = true;
        }

        /// <summary>
        /// Returns from a battle. The menu scene, loaded the whole time underneath, is made active
        /// again and reinitialized before the gameplay scene is unloaded, and loadInProgress stays
        /// true until UnloadScene finishes.
        /// </summary>
        public void GoBackToMenuScene() {
            if (!loadInProgress) {
                isInBattle = false;
                loadInProgress = true;
                // Captured before switching, so the scene unloaded later is the battle scene and
                // not the menu.
                Scene gameplayScene = SceneManager.GetActiveScene();
                SceneManager.SetActiveScene(menuScene);

                // Restores normal time and unpauses audio, since a battle may have left either
                // changed.
                Time.timeScale = 1;
                AudioManager.instance.PauseAudio(false);
                if (pmc.gameplayUI != null) {
                    pmc.gameplayUI.ResetUI();
                }
                LoadingUI.instance.CloseUI();
                pmc.mainMenu.gameObject.SetActive(true);
                // Forces canvas layout to update after the main menu is reactivated, so the battle
                // screen initializes against the current layout.
                Canvas.ForceUpdateCanvases();
                pmc.mainMenu.battleScreen.Initialize(pmc);
                pmc.mainMenu.OnMenuSceneActivated(false);
                menuSceneActivated();

                if (null != pmc.tutorialUI) {
                    pmc.tutorialUI.Initialize();
                }
                StartCoroutine(UnloadScene(gameplayScene));
            }
        }

        /// <summary>
        /// After the unload completes it clears loadInProgress, rebuilds the audio dictionary and
        /// frees unused assets. Only then does it allow battles again and let the tutorial check
        /// for a pending fight.
        /// </summary>
        IEnumerator UnloadScene(Scene scene) {
            AsyncOperation operation = SceneManager.UnloadSceneAsync(scene);
            yield return operation;
            loadInProgress = false;
            if (null != AudioManager.instance) {
                AudioManager.instance.RebuildAudioDictionary();
            }
            Resources.UnloadUnusedAssets();
            okToLoadBattle = true;
            if (null != pmc.tutorialUI) {
                pmc.tutorialUI.CheckForTutorialFight();
            }
        }

        public static string DeviceIdentifier() {
            string result = string.Empty;
            result = SystemInfo.deviceUniqueIdentifier;
            return result;
        }

        /// <summary>
        /// Counts launches across sessions. The first call in a process reads the stored count,
        /// adds one and saves it; later calls return the cached value. Example: stored 4, so the
        /// first call saves and returns 5 and the second returns 5 again.
        /// </summary>
        public static int GetAppRunNumber() {
            if (appRunNumber == 0) {
                appRunNumber = PlayerPrefs.GetInt("AppRunNumber", 0);
                appRunNumber++;
                PlayerPrefs.SetInt("AppRunNumber", appRunNumber);
                PlayerPrefs.Save();
            }
            return appRunNumber;
        }

        /// <summary>
        /// A call during a load clears inFriendlyBattle and is dropped. Online, the call is also
        /// dropped unless okToLoadBattle is set; otherwise it is cleared before anything is sent.
        /// Offline, no scene is loaded and the current GameCoordinator starts the battle.
        /// </summary>
        public void LoadBattleRelayScene(bool joinChallengeBattle, BattleTokenPayload tokenPayload) {
            if (loadInProgress) {
                inFriendlyBattle = false;
                return;
            }
            latestBattleRequestIsChallenge = joinChallengeBattle;
            if (!offlineMode) {
                if (!okToLoadBattle) {
                    return;
                }
                okToLoadBattle = false;
                // A given token is handed straight to the relay coordinator. Otherwise a challenge
                // or normal join request goes out with the selected rune, and its token arrives at
                // the same callback.
                if (tokenPayload == null) {
                    if (joinChallengeBattle) {
                        new JoinChallengeBattleWebRequest().Send(BattleRelayGameCoordinator.RelayTokenReceived, instance.pmc.selectedRuneId);
                    } else {
                        new JoinBattleWebRequest().Send(BattleRelayGameCoordinator.RelayTokenReceived, instance.pmc.selectedRuneId);
                    }
                } else {
                    BattleRelayGameCoordinator.RelayTokenReceived(tokenPayload);
                }
                LoadingUI.instance.DisplayMyLoadingScreen();
                // Relay battles load scene 2 behind the loading screen.
                StartCoroutine(LoadGameCoordinatorScene(2));
            } else {
                GameCoordinator.instance.StartBattle();
            }
        }

        /// <summary>
        /// Disables the main menu and raises menuSceneDeactivated first. The coordinator scene is
        /// loaded additively so the menu scene stays loaded, and it is made active by build index
        /// once loading completes.
        /// </summary>
        public IEnumerator LoadGameCoordinatorScene(int sceneIndex) {
            DisableMainMenu();
            menuSceneDeactivated();
            // Set here so IsInABattle, the attribution check and the push token check treat the
            // player as in battle from the start of the load.
            isInBattle = true;
            loadInProgress = true;
            LoadingUI.instance.ShowLoadPercent(0);
            AsyncOperation loadOperation = SceneManager.LoadSceneAsync(sceneIndex, LoadSceneMode.Additive); // multi load - just the UI part
            LoadingUI.instance.asyncLoads.Add(loadOperation);
            Debug.Log("Waiting for scene load operation to complete for scene " + sceneIndex);
            yield return loadOperation;
            Debug.Log("Scene load completed for scene " + sceneIndex);
            SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(sceneIndex));
            loadInProgress = false;
        }

        /// <summary>
        /// Guard order: a load in progress, no rules or no trainers, then okToLoadBattle.
        /// </summary>
        public void PlayTrainer(int trainerIndex) {
            if (loadInProgress) {
                return;
            }
            if (MetaRuleset == null || MetaRuleset.TrainerProfiles.Count == 0) {
                return;
            }
            // Indices past the end are clamped to the last trainer. Example: with 5 trainers,
            // index 9 gives 4, while an in-range index is unchanged.
            int safeTrainerIndex = Mathf.Min(trainerIndex, MetaRuleset.TrainerProfiles.Count - 1);

            if (!okToLoadBattle) {
                return;
            }
            okToLoadBattle = false;
            playingTrainer = true;
            // The active deck's rune is overridden only when the selected rune is unlocked;
            // otherwise the profile keeps the deck's own rune.
            PlayerProfile localProfile = pmc.player.GetPlayerProfile(MetaRuleset);
            if (pmc.player.IsRuneUnlocked(pmc.selectedRuneId)) {
                localProfile.ActiveDeck.RuneId = pmc.selectedRuneId;
                localProfile.ActiveDeck.RuneLevel = pmc.player.GetRuneLevel(pmc.selectedRuneId);
            }
            TrainerGameCoordinator.SetupTrainerFight(localProfile, safeTrainerIndex);
            LoadingUI.instance.DisplayOpponent(TrainerGameCoordinator.playerProfiles, 0);
            // Trainer and tutorial fights both use scene 3, and the loading screen shows the
            // trainer profiles from index 0.
            StartCoroutine(LoadGameCoordinatorScene(3));
        }

        /// <summary>
        /// Unlike PlayTrainer, an out-of-range index is rejected rather than clamped, and
        /// playingTrainer is not set. Example: with 3 trainer profiles, indices 0 to 2 pass and
        /// index 3 returns.
        /// </summary>
        public void PlayTutorial(int tutorialIndex) {
            if (loadInProgress) {
                return;
            }
            if (MetaRuleset == null || MetaRuleset.TrainerProfiles.Count <= tutorialIndex) {
                return;
            }
            if (!okToLoadBattle) {
                return;
            }
            okToLoadBattle = false;
            TrainerGameCoordinator.SetupTutorialFight(pmc.player.GetPlayerProfile(MetaRuleset), tutorialIndex);
            LoadingUI.instance.DisplayOpponent(TrainerGameCoordinator.playerProfiles, 0);
            StartCoroutine(LoadGameCoordinatorScene(3));
        }

        /// <summary>
        /// The log download is requested without checking load state. The guards apply only when
        /// the log arrives in OnReplayLogDownloaded, which drops it if a load is under way or
        /// battles are not allowed.
        /// </summary>
        public void PlayReplay(string matchGUID, int viewpointPlayerIndex) {
            new FetchBattleLog().Send(matchGUID, (battleLog) => {
                OnReplayLogDownloaded(battleLog, viewpointPlayerIndex);
            });
        }

        private void OnReplayLogDownloaded(BattleLog battleLog, int viewpointPlayerIndex) {
            if (loadInProgress) {
                return;
            }
            if (!okToLoadBattle) {
                return;
            }
            okToLoadBattle = false;
            playingReplay = true;
            ReplayGameCoordinator.SetupReplay(battleLog, viewpointPlayerIndex);
            LoadingUI.instance.DisplayOpponent(ReplayGameCoordinator.playerProfiles, viewpointPlayerIndex);
            // Replays load scene 4, and the viewpoint index is passed to the loading screen along
            // with the replay's profiles.
            StartCoroutine(LoadGameCoordinatorScene(4));
        }

        /// <summary>
        /// Re-raises the active scene change through sceneWasLoaded, so listeners can subscribe on
        /// this object.
        /// </summary>
        private void SceneManager_activeSceneChanged(Scene arg0, Scene arg1) {
            sceneWasLoaded(arg0, arg1);
        }

        /// <summary>
        /// Stores the login passcode used by the version check. When the server is down it shows
        /// the server text in an alert whose button calls TryARestart. serverStatusChecked is set
        /// last, so Start resumes only after both values are stored.
        /// </summary>
        public void HandleServerStatus(bool isServerUp, string login, string txt) {
            loginKey = login;
            serverIsUp = isServerUp;
            if (!serverIsUp) {
                string statusTitle = ScriptLocalization.Get("ServerStatus");
                string statusButton = ScriptLocalization.Get("ServerStatusButton");
                if (statusTitle == string.Empty) {
                    statusTitle = "Server Status";
                }
                if (statusButton == string.Empty) {
                    statusButton = "Try Again";
                }
                ShowNativeAlert(statusTitle, txt, statusButton, TryARestart);
            }
            serverStatusChecked = true;

        }

        public void GetNewVersionClick() {
            CloseApp();
        }

        public void CloseForUpdate() {
            StartCoroutine(UpdateAfterDelay());
        }

        /// <summary>
        /// Clears the session token, waits one second, opens the update URL and quits.
        /// </summary>
        private IEnumerator UpdateAfterDelay() {
            new ClearSessionTokenWebRequest().Send();
            yield return new WaitForSeconds(1);   // length arbitrary, does it need to be at least a frame?
            Application.OpenURL(versionLink);
            Debug.Log("Closing App");
            cleanQuitApp = true;
            Application.Quit();
        }

        public void CloseApp() {
            StartCoroutine(CloseAfterDelay());
            appIsClosing = true;
        }

        /// <summary>
        /// Clears the session token, waits one second and quits; cleanQuitApp stops
        /// OnApplicationQuit from sending the clear again.
        /// </summary>
        private IEnumerator CloseAfterDelay() {
            new ClearSessionTokenWebRequest().Send();
            yield return new WaitForSeconds(1);   // length arbitrary, does it need to be at least a frame?
            Debug.Log("Closing App");
            cleanQuitApp = true;
            Application.Quit();
        }

        /// <summary>
        /// Meta rules are stored before chest caching, since CacheChestOverrides reads MetaRuleset.
        /// </summary>
        public void GotMetaRules(MetaRuleset rules) {
            MetaRuleset = rules;
            CacheChestOverrides();
        }

        /// <summary>
        /// Prunes old and oversized chest image records, then starts one download for each open or
        /// close override URL that is not already cached. The downloads run in parallel and are not
        /// awaited.
        /// </summary>
        private void CacheChestOverrides() {
            MetaRuleset thisRuleSet = MetaRuleset;
            WebAPIRequest.ClearOldImageRecords("chests");
            WebAPIRequest.ClearOversizedImageRecords("chests");
            foreach(ChestContentsRarityRule rule in thisRuleSet.ChestRewardRuleset.ChestRewardsV2) {
                if (!string.IsNullOrEmpty(rule.OpenImageOverrideUrl)) {
                    Texture2D checkOpenTex = WebAPIRequest.LoadImageFromCache(rule.OpenImageOverrideUrl, "chests");
                    if (checkOpenTex == null) {
                        StartCoroutine(GetChestImage(rule.OpenImageOverrideUrl));
                    }
                }
                if (!string.IsNullOrEmpty(rule.CloseImageOverrideUrl)) {
                    Texture2D checkCloseTex = WebAPIRequest.LoadImageFromCache(rule.CloseImageOverrideUrl, "chests");
                    if (checkCloseTex == null) {
                        StartCoroutine(GetChestImage(rule.CloseImageOverrideUrl));
                    }
                }
            }
        }

        private IEnumerator GetChestImage(string url) {
            WWW www = new WWW(url);
            yield return www;
            // Caches the raw bytes only when there is no error and the response decoded into a
            // texture.
            if (string.IsNullOrEmpty(www.error) && www.texture != null) {
                WebAPIRequest.SaveImageToCache(url, www.bytes, "chests");
            }
        }

        /// <summary>
        /// FillOutRuleStats runs on the new ruleset straight after assignment, so readers of
        /// BattleRuleset see filled-out stats.
        /// </summary>
        public void GotBattleRules(BattleRuleset rules) {
            BattleRuleset = rules;
            BattleRuleset.FillOutRuleStats();
        }

        /// <summary>
        /// The main menu callout and challenge UI are refreshed only if the menu exists; otherwise
        /// the payload is just stored.
        /// </summary>
        public void GotCurrentChallengeRules(CurrentChallengesPayload challenges) {
            CurrentChallenges = challenges;
            if (pmc != null && pmc.mainMenu != null) {
                pmc.mainMenu.RefreshSpecialChallengeCallout(challenges.Challenges);
                pmc.mainMenu.challengeUI.RefreshUI(challenges.Challenges);
            }
        }

        /// <summary>
        /// Needs MetaRuleset already set, because it is passed to Initialize.
        /// </summary>
        public void SetupIAPManager() {
            iapManager = new IAPManager();
            iapManager.Initialize(MetaRuleset);
        }

        /// <summary>
        /// Stores the prices before notifying listeners, so a listener reading gemStorePrices sees
        /// the new values.
        /// </summary>
        public void IAPsInitialized(Dictionary<string, string> prices) {
            gemStorePrices = prices;
            iapInitializedCallbacks(prices);
        }

        /// <summary>
        /// Estimates server time as the last server timestamp plus the realtime elapsed since that
        /// reply. Example: a reply received at 100 s realtime said 12:00:00, so at 145 s this
        /// returns 12:00:45. Before any reply, and always offline, it returns the device UTC clock.
        /// </summary>
        public DateTime ClientTimeUTC() {
            if (!offlineMode) {
                return lastServerPing == 0 ? DateTime.UtcNow : lastServerTime + TimeSpan.FromSeconds(Time.realtimeSinceStartup - lastServerPing);
            }
            return DateTime.UtcNow;
        }

        void Update() {
            // While focus is lost and the on-screen keyboard shows, the loss timestamp keeps
            // moving forward. Time with the keyboard open therefore does not count toward the
            // five-minute restart in FocusChange.
            if (lostFocus && TouchScreenKeyboard.visible) {
                lostFocusTimestamp = DateTime.Now;
            }
            DoServerPing();
            DoQueuedRequestTiming();
            DoAttributionChangedCheck();
        }

        /// <summary>
        /// Skipped until a player is loaded and while in or rejoining a battle.
        /// AttributionDataUpdateInProgress is set before sending, so later frames do not resend
        /// while AttributionDataChanged is still true.
        /// </summary>
        private void DoAttributionChangedCheck() {
            if (pmc.player == null || isInBattle || pmc.isReJoiningBattle) {
                return;
            }
            if (AttributionDataChanged && !AttributionDataUpdateInProgress) {
                AttributionDataUpdateInProgress = true;
                new AttributionDataUpdateWebRequest().Send(AttributionData);
            }
        }

        /// <summary>
        /// Latest push token from either platform, kept static so it can be sent later once a
        /// player exists and no battle is running.
        /// </summary>
        private static string _pushRegistration;
        public static void OnIosPushTokenRetrieved(byte[] bytes)
        {
            // Bytes become uppercase hex with the dashes removed. Example: bytes 0x0A and 0x1B
            // give "0A-1B" from BitConverter, then "0A1B".
            _pushRegistration = BitConverter.ToString(bytes).Replace("-", string.Empty);
            if (instance != null)
            {
                instance.UpdatePushToken();
            }
        }

        public static void OnGMCRegistration(string gcm)
        {
            _pushRegistration = gcm;
            if (instance != null)
            {
                instance.UpdatePushToken();
            }
        }

        /// <summary>
        /// Sends only when a token is known, a player is loaded, no battle or rejoin is under way,
        /// and the token matches neither stored token, so an unchanged token is not resent.
        /// </summary>
        public void UpdatePushToken()
        {
            if (!string.IsNullOrEmpty(_pushRegistration) && 
                pmc.player != null &&
                !this.isInBattle &&
                !this.pmc.isReJoiningBattle &&
                pmc.player.iOSPushToken != _pushRegistration &&
                pmc.player.GcmRegistrationID != _pushRegistration)
            {
                new PushTokenUpdateWebRequest().Send(GameMaster.GetPlatform(), _pushRegistration);
            }
        }

        /// <summary>
        /// At most one ping is in flight. One goes out on the first eligible frame, then again once
        /// 30 s of realtime have passed since the last reply. GotServerPing clears
        /// outstandingPingRequest, but a null reply returns before clearing it.
        /// </summary>
        private void DoServerPing() {
            if (isRestarting || pmc == null || pmc.loginState != LoginState.LoggedIn || offlineMode) {
                return;
            }

            if (!outstandingPingRequest) {
                if (lastServerPing == 0 || Time.realtimeSinceStartup > lastServerPing + 30f) {
                    new ServerPingWebRequest().Send();
                    outstandingPingRequest = true;
                }
            }
        }

        private void DoQueuedRequestTiming() {
            if (isRestarting || pmc == null || pmc.loginState != LoginState.LoggedIn || offlineMode) {
                return;
            }
            if (IsInABattle()) return; // in a battle this doesn't get shut off
            // Example: the first queued request started at 10.0 s unscaled; at 11.2 s with one
            // still outstanding, the waiting display appears.
            if (OutstandingQueuedRequests > 0 && Time.unscaledTime - startedQueuedRequests > QueuedRequestWaitTime) {
                NetworkIssueDisplay.instance.ShowWaitingDisplay();
            }
        }

        /// <summary>
        /// A relay battle coordinator counts as in battle only outside its listed setup and
        /// transition states, such as connecting, waiting for an opponent or reconnecting. With any
        /// other coordinator, or none, the isInBattle flag decides.
        /// </summary>
        public bool IsInABattle() {
            BattleRelayGameCoordinator brgc = GameCoordinator.instance as BattleRelayGameCoordinator;
            if (brgc != null) {
                switch (brgc.state) {
                    case BattleRelayGameCoordinator.CoordinatorState.StartingUp:
                    case BattleRelayGameCoordinator.CoordinatorState.GettingTokenFromWeb:
                    case BattleRelayGameCoordinator.CoordinatorState.ConnectingToRelay:
                    case BattleRelayGameCoordinator.CoordinatorState.GettingBattleRuleset:
                    case BattleRelayGameCoordinator.CoordinatorState.WaitingForOpponent:
                    case BattleRelayGameCoordinator.CoordinatorState.LeavingBattle:
                    case BattleRelayGameCoordinator.CoordinatorState.DisconnectedDuringPrepare:
                    case BattleRelayGameCoordinator.CoordinatorState.ReconnectingToRelay:
                        return false;
                    default:
                        return true;
                }
            } else if (isInBattle) 
                return true;
            return false;
        }

        /// <summary>
        /// Records the server's time and the realtime of receipt, which ClientTimeUTC uses as its
        /// base and DoServerPing as its 30-second timer.
        /// </summary>
        public void GotServerPing(ServerPingPayload ping) {
            if (ping == null) {
                return;
            }
            outstandingPingRequest = false;
            lastServerTime = ping.ServerDateTime;
            lastServerPing = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Pausing or losing focus marks session timing as invalid; both routes then tell
        /// FocusChange whether the app is now active.
        /// </summary>
        public void OnApplicationPause(bool isPaused) {
            if (isPaused) {
                sessionTimingInvalid = true;
            }
            FocusChange(!isPaused);
        }

        public void OnApplicationFocus(bool hasFocus) {
            if (!hasFocus) {
                sessionTimingInvalid = true;
            }            
            FocusChange(hasFocus);
        }

        /// <summary>
        /// Offline it does nothing. Online, a quit not started by CloseApp or CloseForUpdate clears
        /// the session token here.
        /// </summary>
        private void OnApplicationQuit() {
            if (offlineMode) return;
            if (!cleanQuitApp) {
                new ClearSessionTokenWebRequest().Send();
            }
        }

        /// <summary>
        /// A regain with no recorded loss is ignored. After an absence of more than 5 minutes by
        /// DateTime.Now, TryARestart runs. Example: lost at 10:00 and back at 10:06 restarts, while
        /// back at 10:04 only clears lostFocus. During a restart, lostFocus is left set.
        /// </summary>
        private void FocusChange(bool isFocused) {
            if (!isFocused) {
                lostFocusTimestamp = DateTime.Now;
                lostFocus = true;
            } else {
                if (!lostFocus) {
                    return;
                }
                if (!isRestarting) {
                    lostFocus = false;
                    if (DateTime.Now - lostFocusTimestamp > TimeSpan.FromMinutes(5)) {
                        TryARestart();
                    }
                }
            }
        }

        /// <summary>
        /// Runs once. It clears the shown special offer IDs, marks the restart, unsubscribes from
        /// scene changes and destroys this object; OnDestroy then reloads scene 0, where a fresh
        /// GameMaster boots. Static once-per-process flags survive, so start events are not resent.
        /// </summary>
        public void TryARestart() {
            if (!isRestarting) {
                sessionTimingInvalid = true;
                SpecialOfferCarouselUI.shownOnceIds.Clear();
                isRestarting = true;
                SceneManager.activeSceneChanged -= SceneManager_activeSceneChanged;
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Stops every coroutine so pending boot, load or delayed-quit steps end with the object.
        /// Only the registered instance clears instance and can trigger the reload; a destroyed
        /// duplicate does neither.
        /// </summary>
        void OnDestroy() {
            StopAllCoroutines();
            if (instance == this) {
                instance = null;
                if (isRestarting) {
                    SceneManager.LoadScene(0); // restart all
                }
            }
        }

        public void ToggleDebugGemBuying() {
            DebugGemPurchase = false;
            ShopUI.instance.UpdateIAPPrices();
        }

        /// <summary>
        /// Reads Build.VERSION.SDK_INT through JNI, so it only works on Android, where that class
        /// exists.
        /// </summary>
        public static int GetSDKLevel() {
            IntPtr clazz = AndroidJNI.FindClass("android.os.Build$VERSION");
            IntPtr fieldID = AndroidJNI.GetStaticFieldID(clazz, "SDK_INT", "I");
            int sdkLevel = AndroidJNI.GetStaticIntField(clazz, fieldID);
            return sdkLevel;
        }

        /// <summary>
        /// Example: WindowsPlayer and WindowsEditor become "Windows", OSXEditor becomes "Mac",
        /// IPhonePlayer becomes "iOS", and Android stays "Android".
        /// </summary>
        public static string GetPlatform() {
            string plat = Application.platform.ToString();
            if (plat.StartsWith("Windows")) {
                return "Windows";
            }
            if (plat.StartsWith("OSX")) {
                return "Mac";
            }
            if (plat.StartsWith("IPhone")) {
                return "iOS";
            }
            return plat;
        }

        /// <summary>
        /// Keys are localization terms and values are their translations. Each key is added once
        /// here, since Dictionary.Add throws on a repeated key.
        /// </summary>
        public static Dictionary<string, string> GetLocationCodeStrings() {
            Dictionary<string, string> locations = new Dictionary<string, string>();
            locations.Add("_International", ScriptLocalization.Get("_International"));
            locations.Add("Continent_AF", ScriptLocalization.Get("Continent_AF"));
            locations.Add("Continent_AS", ScriptLocalization.Get("Continent_AS"));
            locations.Add("Continent_EU", ScriptLocalization.Get("Continent_EU"));
            locations.Add("Continent_NA", ScriptLocalization.Get("Continent_NA"));
            locations.Add("Continent_OC", ScriptLocalization.Get("Continent_OC"));
            locations.Add("Continent_SA", ScriptLocalization.Get("Continent_SA"));
            locations.Add("Country_AF", ScriptLocalization.Get("Country_AF"));
            locations.Add("Country_AX", ScriptLocalization.Get("Country_AX"));
            locations.Add("Country_AL", ScriptLocalization.Get("Country_AL"));
            locations.Add("Country_DZ", ScriptLocalization.Get("Country_DZ"));
            locations.Add("Country_AS", ScriptLocalization.Get("Country_AS"));
            locations.Add("Country_AD", ScriptLocalization.Get("Country_AD"));
            locations.Add("Country_AO", ScriptLocalization.Get("Country_AO"));
            locations.Add("Country_AI", ScriptLocalization.Get("Country_AI"));
            locations.Add("Country_AQ", ScriptLocalization.Get("Country_AQ"));
            locations.Add("Country_AG", ScriptLocalization.Get("Country_AG"));
            locations.Add("Country_AR", ScriptLocalization.Get("Country_AR"));
            locations.Add("Country_AM", ScriptLocalization.Get("Country_AM"));
            locations.Add("Country_AW", ScriptLocalization.Get("Country_AW"));
            locations.Add("Country_AU", ScriptLocalization.Get("Country_AU"));
            locations.Add("Country_AT", ScriptLocalization.Get("Country_AT"));
            locations.Add("Country_AZ", ScriptLocalization.Get("Country_AZ"));
            locations.Add("Country_BS", ScriptLocalization.Get("Country_BS"));
            locations.Add("Country_BH", ScriptLocalization.Get("Country_BH"));
            locations.Add("Country_BD", ScriptLocalization.Get("Country_BD"));
            locations.Add("Country_BB", ScriptLocalization.Get("Country_BB"));
            locations.Add("Country_BY", ScriptLocalization.Get("Country_BY"));
            locations.Add("Country_BE", ScriptLocalization.Get("Country_BE"));
            locations.Add("Country_BZ", ScriptLocalization.Get("Country_BZ"));
            locations.Add("Country_BJ", ScriptLocalization.Get("Country_BJ"));
            locations.Add("Country_BM", ScriptLocalization.Get("Country_BM"));
            locations.Add("Country_BT", ScriptLocalization.Get("Country_BT"));
            locations.Add("Country_BO", ScriptLocalization.Get("Country_BO"));
            locations.Add("Country_BA", ScriptLocalization.Get("Country_BA"));
            locations.Add("Country_BW", ScriptLocalization.Get("Country_BW"));
            locations.Add("Country_BV", ScriptLocalization.Get("Country_BV"));
            locations.Add("Country_BR", ScriptLocalization.Get("Country_BR"));
            locations.Add("Country_IO", ScriptLocalization.Get("Country_IO"));
            locations.Add("Country_VG", ScriptLocalization.Get("Country_VG"));
            locations.Add("Country_BN", ScriptLocalization.Get("Country_BN"));
            locations.Add("Country_BG", ScriptLocalization.Get("Country_BG"));
            locations.Add("Country_BF", ScriptLocalization.Get("Country_BF"));
            locations.Add("Country_BI", ScriptLocalization.Get("Country_BI"));
            locations.Add("Country_KH", ScriptLocalization.Get("Country_KH"));
            locations.Add("Country_CM", ScriptLocalization.Get("Country_CM"));
            locations.Add("Country_CA", ScriptLocalization.Get("Country_CA"));
            locations.Add("Country_CV", ScriptLocalization.Get("Country_CV"));
            locations.Add("Country_KY", ScriptLocalization.Get("Country_KY"));
            locations.Add("Country_CF", ScriptLocalization.Get("Country_CF"));
            locations.Add("Country_TD", ScriptLocalization.Get("Country_TD"));
            locations.Add("Country_CL", ScriptLocalization.Get("Country_CL"));
            locations.Add("Country_CN", ScriptLocalization.Get("Country_CN"));
            locations.Add("Country_CX", ScriptLocalization.Get("Country_CX"));
            locations.Add("Country_CC", ScriptLocalization.Get("Country_CC"));
            locations.Add("Country_CO", ScriptLocalization.Get("Country_CO"));
            locations.Add("Country_KM", ScriptLocalization.Get("Country_KM"));
            locations.Add("Country_CG", ScriptLocalization.Get("Country_CG"));
            locations.Add("Country_CD", ScriptLocalization.Get("Country_CD"));
            locations.Add("Country_CK", ScriptLocalization.Get("Country_CK"));
            locations.Add("Country_CR", ScriptLocalization.Get("Country_CR"));
            locations.Add("Country_CI", ScriptLocalization.Get("Country_CI"));
            locations.Add("Country_HR", ScriptLocalization.Get("Country_HR"));
            locations.Add("Country_CU", ScriptLocalization.Get("Country_CU"));
            locations.Add("Country_CY", ScriptLocalization.Get("Country_CY"));
            locations.Add("Country_CZ", ScriptLocalization.Get("Country_CZ"));
            locations.Add("Country_DK", ScriptLocalization.Get("Country_DK"));
            locations.Add("Country_DJ", ScriptLocalization.Get("Country_DJ"));
            locations.Add("Country_DM", ScriptLocalization.Get("Country_DM"));
            locations.Add("Country_DO", ScriptLocalization.Get("Country_DO"));
            locations.Add("Country_EC", ScriptLocalization.Get("Country_EC"));
            locations.Add("Country_EG", ScriptLocalization.Get("Country_EG"));
            locations.Add("Country_SV", ScriptLocalization.Get("Country_SV"));
            locations.Add("Country_GQ", ScriptLocalization.Get("Country_GQ"));
            locations.Add("Country_ER", ScriptLocalization.Get("Country_ER"));
            locations.Add("Country_EE", ScriptLocalization.Get("Country_EE"));
            locations.Add("Country_ET", ScriptLocalization.Get("Country_ET"));
            locations.Add("Country_FK", ScriptLocalization.Get("Country_FK"));
            locations.Add("Country_FO", ScriptLocalization.Get("Country_FO"));
            locations.Add("Country_FJ", ScriptLocalization.Get("Country_FJ"));
            locations.Add("Country_FI", ScriptLocalization.Get("Country_FI"));
            locations.Add("Country_FR", ScriptLocalization.Get("Country_FR"));
            locations.Add("Country_GF", ScriptLocalization.Get("Country_GF"));
            locations.Add("Country_PF", ScriptLocalization.Get("Country_PF"));
            locations.Add("Country_TF", ScriptLocalization.Get("Country_TF"));
            locations.Add("Country_GA", ScriptLocalization.Get("Country_GA"));
            locations.Add("Country_GM", ScriptLocalization.Get("Country_GM"));
            locations.Add("Country_GE", ScriptLocalization.Get("Country_GE"));
            locations.Add("Country_DE", ScriptLocalization.Get("Country_DE"));
            locations.Add("Country_GH", ScriptLocalization.Get("Country_GH"));
            locations.Add("Country_GI", ScriptLocalization.Get("Country_GI"));
            locations.Add("Country_GR", ScriptLocalization.Get("Country_GR"));
            locations.Add("Country_GL", ScriptLocalization.Get("Country_GL"));
            locations.Add("Country_GD", ScriptLocalization.Get("Country_GD"));
            locations.Add("Country_GP", ScriptLocalization.Get("Country_GP"));
            locations.Add("Country_GU", ScriptLocalization.Get("Country_GU"));
            locations.Add("Country_GT", ScriptLocalization.Get("Country_GT"));
            locations.Add("Country_GG", ScriptLocalization.Get("Country_GG"));
            locations.Add("Country_GN", ScriptLocalization.Get("Country_GN"));
            locations.Add("Country_GW", ScriptLocalization.Get("Country_GW"));
            locations.Add("Country_GY", ScriptLocalization.Get("Country_GY"));
            locations.Add("Country_HT", ScriptLocalization.Get("Country_HT"));
            locations.Add("Country_HM", ScriptLocalization.Get("Country_HM"));
            locations.Add("Country_HN", ScriptLocalization.Get("Country_HN"));
            locations.Add("Country_HK", ScriptLocalization.Get("Country_HK"));
            locations.Add("Country_HU", ScriptLocalization.Get("Country_HU"));
            locations.Add("Country_IS", ScriptLocalization.Get("Country_IS"));
            locations.Add("Country_IN", ScriptLocalization.Get("Country_IN"));
            locations.Add("Country_ID", ScriptLocalization.Get("Country_ID"));
            locations.Add("Country_IR", ScriptLocalization.Get("Country_IR"));
            locations.Add("Country_IQ", ScriptLocalization.Get("Country_IQ"));
            locations.Add("Country_IE", ScriptLocalization.Get("Country_IE"));
            locations.Add("Country_IM", ScriptLocalization.Get("Country_IM"));
            locations.Add("Country_IL", ScriptLocalization.Get("Country_IL"));
            locations.Add("Country_IT", ScriptLocalization.Get("Country_IT"));
            locations.Add("Country_JM", ScriptLocalization.Get("Country_JM"));
            locations.Add("Country_JP", ScriptLocalization.Get("Country_JP"));
            locations.Add("Country_JE", ScriptLocalization.Get("Country_JE"));
            locations.Add("Country_JO", ScriptLocalization.Get("Country_JO"));
            locations.Add("Country_KZ", ScriptLocalization.Get("Country_KZ"));
            locations.Add("Country_KE", ScriptLocalization.Get("Country_KE"));
            locations.Add("Country_KI", ScriptLocalization.Get("Country_KI"));
            locations.Add("Country_KW", ScriptLocalization.Get("Country_KW"));
            locations.Add("Country_KG", ScriptLocalization.Get("Country_KG"));
            locations.Add("Country_LA", ScriptLocalization.Get("Country_LA"));
            locations.Add("Country_LV", ScriptLocalization.Get("Country_LV"));
            locations.Add("Country_LB", ScriptLocalization.Get("Country_LB"));
            locations.Add("Country_LS", ScriptLocalization.Get("Country_LS"));
            locations.Add("Country_LR", ScriptLocalization.Get("Country_LR"));
            locations.Add("Country_LY", ScriptLocalization.Get("Country_LY"));
            locations.Add("Country_LI", ScriptLocalization.Get("Country_LI"));
            locations.Add("Country_LT", ScriptLocalization.Get("Country_LT"));
            locations.Add("Country_LU", ScriptLocalization.Get("Country_LU"));
            locations.Add("Country_MK", ScriptLocalization.Get("Country_MK"));
            locations.Add("Country_MO", ScriptLocalization.Get("Country_MO"));
            locations.Add("Country_MG", ScriptLocalization.Get("Country_MG"));
            locations.Add("Country_MW", ScriptLocalization.Get("Country_MW"));
            locations.Add("Country_MY", ScriptLocalization.Get("Country_MY"));
            locations.Add("Country_MV", ScriptLocalization.Get("Country_MV"));
            locations.Add("Country_ML", ScriptLocalization.Get("Country_ML"));
            locations.Add("Country_MT", ScriptLocalization.Get("Country_MT"));
            locations.Add("Country_MH", ScriptLocalization.Get("Country_MH"));
            locations.Add("Country_MQ", ScriptLocalization.Get("Country_MQ"));
            locations.Add("Country_MR", ScriptLocalization.Get("Country_MR"));
            locations.Add("Country_MU", ScriptLocalization.Get("Country_MU"));
            locations.Add("Country_YT", ScriptLocalization.Get("Country_YT"));
            locations.Add("Country_MX", ScriptLocalization.Get("Country_MX"));
            locations.Add("Country_FM", ScriptLocalization.Get("Country_FM"));
            locations.Add("Country_MD", ScriptLocalization.Get("Country_MD"));
            locations.Add("Country_MC", ScriptLocalization.Get("Country_MC"));
            locations.Add("Country_MN", ScriptLocalization.Get("Country_MN"));
            locations.Add("Country_ME", ScriptLocalization.Get("Country_ME"));
            locations.Add("Country_MS", ScriptLocalization.Get("Country_MS"));
            locations.Add("Country_MA", ScriptLocalization.Get("Country_MA"));
            locations.Add("Country_MZ", ScriptLocalization.Get("Country_MZ"));
            locations.Add("Country_MM", ScriptLocalization.Get("Country_MM"));
            locations.Add("Country_NA", ScriptLocalization.Get("Country_NA"));
            locations.Add("Country_NR", ScriptLocalization.Get("Country_NR"));
            locations.Add("Country_NP", ScriptLocalization.Get("Country_NP"));
            locations.Add("Country_NL", ScriptLocalization.Get("Country_NL"));
            locations.Add("Country_AN", ScriptLocalization.Get("Country_AN"));
            locations.Add("Country_NC", ScriptLocalization.Get("Country_NC"));
            locations.Add("Country_NZ", ScriptLocalization.Get("Country_NZ"));
            locations.Add("Country_NI", ScriptLocalization.Get("Country_NI"));
            locations.Add("Country_NE", ScriptLocalization.Get("Country_NE"));
            locations.Add("Country_NG", ScriptLocalization.Get("Country_NG"));
            locations.Add("Country_NU", ScriptLocalization.Get("Country_NU"));
            locations.Add("Country_NF", ScriptLocalization.Get("Country_NF"));
            locations.Add("Country_KP", ScriptLocalization.Get("Country_KP"));
            locations.Add("Country_MP", ScriptLocalization.Get("Country_MP"));
            locations.Add("Country_NO", ScriptLocalization.Get("Country_NO"));
            locations.Add("Country_OM", ScriptLocalization.Get("Country_OM"));
            locations.Add("Country_PK", ScriptLocalization.Get("Country_PK"));
            locations.Add("Country_PW", ScriptLocalization.Get("Country_PW"));
            locations.Add("Country_PS", ScriptLocalization.Get("Country_PS"));
            locations.Add("Country_PA", ScriptLocalization.Get("Country_PA"));
            locations.Add("Country_PG", ScriptLocalization.Get("Country_PG"));
            locations.Add("Country_PY", ScriptLocalization.Get("Country_PY"));
            locations.Add("Country_PE", ScriptLocalization.Get("Country_PE"));
            locations.Add("Country_PH", ScriptLocalization.Get("Country_PH"));
            locations.Add("Country_PN", ScriptLocalization.Get("Country_PN"));
            locations.Add("Country_PL", ScriptLocalization.Get("Country_PL"));
            locations.Add("Country_PT", ScriptLocalization.Get("Country_PT"));
            locations.Add("Country_PR", ScriptLocalization.Get("Country_PR"));
            locations.Add("Country_QA", ScriptLocalization.Get("Country_QA"));
            locations.Add("Country_RE", ScriptLocalization.Get("Country_RE"));
            locations.Add("Country_RO", ScriptLocalization.Get("Country_RO"));
            locations.Add("Country_RU", ScriptLocalization.Get("Country_RU"));
            locations.Add("Country_RW", ScriptLocalization.Get("Country_RW"));
            locations.Add("Country_BL", ScriptLocalization.Get("Country_BL"));
            locations.Add("Country_SH", ScriptLocalization.Get("Country_SH"));
            locations.Add("Country_KN", ScriptLocalization.Get("Country_KN"));
            locations.Add("Country_LC", ScriptLocalization.Get("Country_LC"));
            locations.Add("Country_MF", ScriptLocalization.Get("Country_MF"));
            locations.Add("Country_PM", ScriptLocalization.Get("Country_PM"));
            locations.Add("Country_VC", ScriptLocalization.Get("Country_VC"));
            locations.Add("Country_WS", ScriptLocalization.Get("Country_WS"));
            locations.Add("Country_SM", ScriptLocalization.Get("Country_SM"));
            locations.Add("Country_ST", ScriptLocalization.Get("Country_ST"));
            locations.Add("Country_SA", ScriptLocalization.Get("Country_SA"));
            locations.Add("Country_SN", ScriptLocalization.Get("Country_SN"));
            locations.Add("Country_RS", ScriptLocalization.Get("Country_RS"));
            locations.Add("Country_SC", ScriptLocalization.Get("Country_SC"));
            locations.Add("Country_SL", ScriptLocalization.Get("Country_SL"));
            locations.Add("Country_SG", ScriptLocalization.Get("Country_SG"));
            locations.Add("Country_SK", ScriptLocalization.Get("Country_SK"));
            locations.Add("Country_SI", ScriptLocalization.Get("Country_SI"));
            locations.Add("Country_SB", ScriptLocalization.Get("Country_SB"));
            locations.Add("Country_SO", ScriptLocalization.Get("Country_SO"));
            locations.Add("Country_ZA", ScriptLocalization.Get("Country_ZA"));
            locations.Add("Country_KR", ScriptLocalization.Get("Country_KR"));
            locations.Add("Country_SS", ScriptLocalization.Get("Country_SS"));
            locations.Add("Country_ES", ScriptLocalization.Get("Country_ES"));
            locations.Add("Country_LK", ScriptLocalization.Get("Country_LK"));
            locations.Add("Country_SD", ScriptLocalization.Get("Country_SD"));
            locations.Add("Country_SR", ScriptLocalization.Get("Country_SR"));
            locations.Add("Country_SJ", ScriptLocalization.Get("Country_SJ"));
            locations.Add("Country_SZ", ScriptLocalization.Get("Country_SZ"));
            locations.Add("Country_SE", ScriptLocalization.Get("Country_SE"));
            locations.Add("Country_CH", ScriptLocalization.Get("Country_CH"));
            locations.Add("Country_SY", ScriptLocalization.Get("Country_SY"));
            locations.Add("Country_TW", ScriptLocalization.Get("Country_TW"));
            locations.Add("Country_TJ", ScriptLocalization.Get("Country_TJ"));
            locations.Add("Country_TZ", ScriptLocalization.Get("Country_TZ"));
            locations.Add("Country_TH", ScriptLocalization.Get("Country_TH"));
            locations.Add("Country_TL", ScriptLocalization.Get("Country_TL"));
            locations.Add("Country_TG", ScriptLocalization.Get("Country_TG"));
            locations.Add("Country_TK", ScriptLocalization.Get("Country_TK"));
            locations.Add("Country_TO", ScriptLocalization.Get("Country_TO"));
            locations.Add("Country_TT", ScriptLocalization.Get("Country_TT"));
            locations.Add("Country_TN", ScriptLocalization.Get("Country_TN"));
            locations.Add("Country_TR", ScriptLocalization.Get("Country_TR"));
            locations.Add("Country_TM", ScriptLocalization.Get("Country_TM"));
            locations.Add("Country_TC", ScriptLocalization.Get("Country_TC"));
            locations.Add("Country_TV", ScriptLocalization.Get("Country_TV"));
            locations.Add("Country_UG", ScriptLocalization.Get("Country_UG"));
            locations.Add("Country_UA", ScriptLocalization.Get("Country_UA"));
            locations.Add("Country_AE", ScriptLocalization.Get("Country_AE"));
            locations.Add("Country_GB", ScriptLocalization.Get("Country_GB"));
            locations.Add("Country_US", ScriptLocalization.Get("Country_US"));
            locations.Add("Country_UM", ScriptLocalization.Get("Country_UM"));
            locations.Add("Country_VI", ScriptLocalization.Get("Country_VI"));
            locations.Add("Country_UY", ScriptLocalization.Get("Country_UY"));
            locations.Add("Country_UZ", ScriptLocalization.Get("Country_UZ"));
            locations.Add("Country_VU", ScriptLocalization.Get("Country_VU"));
            locations.Add("Country_VA", ScriptLocalization.Get("Country_VA"));
            locations.Add("Country_VE", ScriptLocalization.Get("Country_VE"));
            locations.Add("Country_VN", ScriptLocalization.Get("Country_VN"));
            locations.Add("Country_WF", ScriptLocalization.Get("Country_WF"));
            locations.Add("Country_EH", ScriptLocalization.Get("Country_EH"));
            locations.Add("Country_YE", ScriptLocalization.Get("Country_YE"));
            locations.Add("Country_ZM", ScriptLocalization.Get("Country_ZM"));
            locations.Add("Country_ZW", ScriptLocalization.Get("Country_ZW"));

            // Orders the entries by translated name, breaking ties by the text before the first
            // underscore in that name, and rebuilds a dictionary from the ordered pairs.
            Dictionary<string, string> l = locations.OrderBy(location => location.Value)
                .ThenBy(location => location.Value.Split(new char[] { '_' })[0])
                .ToDictionary(x => x.Key, x => x.Value);

            return l;
        }

        /// <summary>
        /// The timer starts only when the count rises from zero, so the waiting delay is measured
        /// from the first request of a batch.
        /// </summary>
        public void StartQueuedRequest() {
            if (OutstandingQueuedRequests == 0) {
                startedQueuedRequests = Time.unscaledTime;
            }
            OutstandingQueuedRequests++;
        }

        /// <summary>
        /// Hides the waiting display when the count returns to zero; the count is not clamped
        /// there.
        /// </summary>
        public void EndQueuedRequest() {
            OutstandingQueuedRequests--;
            if (OutstandingQueuedRequests == 0 && NetworkIssueDisplay.instance != null) {
                NetworkIssueDisplay.instance.HideWaitingDisplay();
            }
        }

        /// <summary>
        /// Number of sequential requests in one connectivity test; testTimes counts down from it.
        /// </summary>
        private static int totalTestTimes = 20;
        private static int testTimes;

        /// <summary>
        /// Resets the countdown to 20 and starts the chain of timed requests, each appending one
        /// line to the shared StringBuilder.
        /// </summary>
        public void InternetSpeedTestUnitUnity(StringBuilder sb) {
            testTimes = totalTestTimes;
            StartCoroutine(InternetSpeedTestUnitUnityCoRoutine(sb));
            Debug.Log(sb.ToString());
            new WebTraceMessage().Send("Connectivity Test (Unity)", sb.ToString());
        }

        /// <summary>
        /// Times one GET to the API's values path with a Stopwatch. Example: with testTimes at 20
        /// the log reads "Internet Test 1 of 20", and at 1 it reads "20 of 20".
        /// </summary>
        IEnumerator InternetSpeedTestUnitUnityCoRoutine(StringBuilder sb) {
            string testURL = WebAPIRequest.serverPaths.APIUrl + "values";
            Debug.Log("Internet Test " + (totalTestTimes - testTimes + 1) + " of " + totalTestTimes);
            UnityWebRequest myWr = UnityWebRequest.Get(testURL);
            Stopwatch sw = new Stopwatch();

            sw.Start();
            yield return myWr.SendWebRequest();
            sw.Stop();

            // Only network errors are written as errors; any response that arrives, whatever its
            // HTTP status, is written as a success with its time.
            if (myWr.isNetworkError) {
                Debug.Log("Error: " + myWr.error + "  " + sw.ElapsedMilliseconds + "ms");
                sb.AppendLine("Error: " + myWr.error + "  " + sw.ElapsedMilliseconds + "ms");
            } else {
                Debug.Log("Succcess: " + sw.ElapsedMilliseconds + "ms");
                sb.AppendLine("Succcess: " + sw.ElapsedMilliseconds + "ms");
            }
            // Each run starts the next only after decrementing, so the requests go one after
            // another and the chain stops after the twentieth.
            testTimes--;
            if (testTimes > 0) {
                StartCoroutine(InternetSpeedTestUnitUnityCoRoutine(sb));
            }
        }
    }
}
