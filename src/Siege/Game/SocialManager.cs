using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Facebook.Unity;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Dalvodor.Siege.SharedDataDefinitions;
using System;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
    public class SocialManager : MonoBehaviour
    {
        public static SocialManager instance;
        public Dictionary<string, SocialUserProfile> myFriends;
        public SocialUserProfile myFBProfile { get; set; }
        public bool sociallyAuthenticated { get; set; }
        public bool isSociallyActive { get { return sociallyAuthenticated || FB.IsLoggedIn; } }
        public System.Action<bool> connectivityCallbacks = delegate(bool obj) {};

        private bool socialActivated;
        private int activateCount;
        private int fbFriendImageRequests;

        public int GamesWonThisSession { get; set; }

        bool hasRatedApp { get; set; }
        public bool isReadyForRatingPrompt { get; set; }

        public bool isReadyForPushnotifications { get; set; }

        private void Start()
        {
            if (instance == this)
            {
                GameMaster.instance.menuSceneActivated += OnMainMenuLoaded;
            }
        }

        private void Awake()
        {			
            myFriends = new Dictionary<string, SocialUserProfile>();

            if (instance != null)
            {
                Destroy(this.gameObject);
                return;
            }
            else
            { 
                instance = this;
                DontDestroyOnLoad(this.gameObject);

                if (!FB.IsInitialized)
                {
                    if (shouldDisplayFacebook)
                    {
                        try
                        {
                            FB.Init(OnInitComplete, OnHideUnity, null);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Facebook SDK failed to initialize.");
                        }
                    }
                }
                else
                {
                    FB.ActivateApp();
                }
            }
        }

        void OnApplicationPause(bool pauseStatus)
        {
            if (!shouldDisplayFacebook)
                return;
            
            if (pauseStatus == false)
            {
                // App resume
                if (FB.IsInitialized)
                {
                    FB.ActivateApp();
                }
                else
                {
                    if (shouldDisplayFacebook)
                    {
                        try
                        {
                            FB.Init(OnInitComplete, OnHideUnity, null);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Facebook SDK failed to initialize.");
                        }
                    }
                }
            }
        }

        public bool shouldReportAchievements
        {
            get
                {
                #if UNITY_EDITOR_OSX || (UNITY_IOS && !UNITY_EDITOR)
                    return GameMaster.shouldIgnoreInAppProducts == false;
                #elif _WINDOWS
                	return false;
                #elif UNITY_ANDROID
                    return GameMaster.shouldIgnoreInAppProducts == false;
                #else
                    return true;
                #endif
            }
        }

        public bool shouldDisplayFacebook
		{
			get
			{
                #if CHINA
                    return false;
                #elif UNITY_EDITOR_OSX || (UNITY_IOS && !UNITY_EDITOR) || (UNITY_ANDROID && !UNITY_EDITOR) || UNITY_WEBGL
                    return true;
                #else
                    return true;
                #endif
            }
        }


        public bool hasSocialPlatform
        {
            get
                {
                #if UNITY_EDITOR_OSX || (UNITY_IOS && !UNITY_EDITOR)
                    return true;
                #elif _WINDOWS
                    return false;
                #elif UNITY_WEBGL
                    return false;
                #elif UNITY_ANDROID
                    return true;
                #else
                    return false;
                #endif
                }
        }

        public bool shouldDisplayGooglePlay
        {
            get
                {
                #if UNITY_EDITOR_OSX || (UNITY_IOS && !UNITY_EDITOR)
                    return true;
                #elif _WINDOWS
                    return false;
                #elif UNITY_WEBGL
                    return false;
                #elif UNITY_ANDROID
                    return true;
                #else
                    return false;
                #endif
                }
        }

        //perform social authentication
        public void Initialize()
        {
            if (!hasSocialPlatform)
                return;

            GameMaster.instance.pmc.mainMenu.socialAuthDone = false;
            if (GameMaster.instance.pmc.player.currentActiveTutorial != Tutorial.None)
                return;
            if (socialActivated == false)
            {
                socialActivated = true;
                PlayGamesPlatform.Activate();
                if (PlayerPrefs.GetString("AUTO_SOCIAL_AUTH", "YES") == "YES")
                    DoSocialAuthentication();
                else {
                    GameMaster.instance.pmc.mainMenu.socialAuthDone = true;
                    Debug.Log("Skipping social auth because player prefs: " + PlayerPrefs.GetString("AUTO_SOCIAL_AUTH"));
                }
            }
        }

        public void DoSocialAuthentication()
        {
            Social.Active.localUser.Authenticate(SocialAuthenticate);
        }

        public void LogOutSocial()
        {
            if (Social.Active.localUser.authenticated)
                PlayGamesPlatform.Instance.SignOut();

            sociallyAuthenticated = false;
            GPGSUI.instance.SetGPGConnectionState(false);

            PlayerPrefs.SetString("AUTO_SOCIAL_AUTH", "NO");
        }

        public void OnMainMenuLoaded()
        {
            var player = GameMaster.instance.pmc.player;

            if (player.Stats.Wins == 1)
            {
                isReadyForPushnotifications = true;
                return;
            }

            if (hasRatedApp)
                return;
            
            this.activateCount++;
            if (this.activateCount < 2)
                return;

            {
                
                Debug.Log("**MainMenuScene Loaded: " + UnityEngine.Time.time);
                Debug.Log("APPRATING: Checking lastratedversion");
                if (player.Stats.LastRatedVersion == "1.10.30")
                    return;

                var rules = GameMaster.instance.MetaRuleset.askReviewRuleset;

                Debug.Log("APPRATING: Checking firstlogin");
                if ((GameMaster.instance.ClientTimeUTC() - player.Stats.FirstLogin) < TimeSpan.FromDays(rules.DaysSinceFirstLogin))
                    return;

                Debug.Log("APPRATING: Checking lastrateddate");
                if ((GameMaster.instance.ClientTimeUTC() - player.Stats.LastRatedGame) < TimeSpan.FromDays(rules.DaysSinceLastReview))
                    return;

                Debug.Log("APPRATING: Checking tier");
                if (player.DisplayTier() < rules.MinimumDisplayTier)
                    return;

                Debug.Log("APPRATING: Checking level");
                if (player.DisplayLevel() < rules.MinimumDisplayLevel)
                    return;
                
                Debug.Log("APPRATING: Checking wins");
                if (player.Stats.Wins < rules.MinimumWins)
                    return;

                Debug.Log("APPRATING: Checking streak");
                if (player.Stats.CurrentWinStreak < rules.MinimumWinStreak)
                    return;

                Debug.Log("APPRATING: Checking session");
                if (GamesWonThisSession < rules.MinimumWinsSession)
                    return;

                Debug.Log("APPRATING: Checking gamestotal");
                if (player.Stats.TotalGames < rules.MinimumGames)
                    return;

                Debug.Log("APPRATING: Checking winratio");
                if ((1.0f * player.Stats.Wins / (1.0f * player.Stats.TotalGames)) < rules.MinWinRatio)
                    return;
                
                isReadyForRatingPrompt = true;
            }
        }

        public void DoAppRating()
        {
            if (isReadyForRatingPrompt == false)
                return;
            
            isReadyForRatingPrompt = false;

            GameMaster.instance.ShowNativeAlert(
                I2.Loc.ScriptLocalization.Get("RateAppTitle"),
                I2.Loc.ScriptLocalization.Get("RateAppBody"),
                I2.Loc.ScriptLocalization.Get("Yes"),
                AppRateYes,
                I2.Loc.ScriptLocalization.Get("NoThanks"),
                AppRateLater
            );
        }

        public void DoRequestPushNotifications()
        {
        }

        public void AppRateYes()
        {
            string appLinkUrl = string.Empty;
            
            #if UNITY_ANDROID
            appLinkUrl = "market://details?id=" + Application.identifier;
            #else
            appLinkUrl = "itms-apps://itunes.apple.com/app/idAPP_STORE_ID?mt=8&action=write-review";
            #endif

            Debug.Log("App review success");
            this.hasRatedApp = true;
            new RatedGameWebRequest().Send();
            Application.OpenURL(appLinkUrl);
        }

        public void AppRateLater()
        {
            Debug.Log("App review later");
            this.hasRatedApp = true;
            new RatedGameWebRequest().Send();
        }

        public void TutorialFinished()
        {
            Initialize();
        }

        void SocialAuthenticate(bool success, string failure)
        {
            Debug.Log("Socially Authenticated?: " + Social.localUser.authenticated);
            sociallyAuthenticated = Social.localUser.authenticated;

            if (!Social.localUser.authenticated)
            {
                Debug.Log("******SOCIAL AUTHENTICATE FAIL:  " + failure);
                PlayerPrefs.SetString("AUTO_SOCIAL_AUTH", "NO");
                return;
            }
            PlayerPrefs.SetString("AUTO_SOCIAL_AUTH", "YES");
            new AssociateSocialIDWebRequest().Send("GP", Social.localUser.id);

            SyncAchievements();

            Social.localUser.LoadFriends(ok =>
                {
                    Debug.Log("Friends loaded OK: " + ok);

                    foreach (IUserProfile friend in Social.localUser.friends)
                    {
                        var p = new SocialUserProfile { socialName = friend.userName, socialId = friend.id };
                        p.source = SocialSource.GooglePlay;
                        if (!myFriends.ContainsKey(p.socialId))
                        {
                            myFriends.Add(p.socialId, p);
                        }
                    }

                    GameMaster.instance.pmc.mainMenu.socialAuthDone = true;
                });

            GPGSUI.instance.SetGPGConnectionState(true);
        }

        public void SocialAssociationComplete(string platform, string sID, AssociateSocialIDPayload payload)
        {
            if (payload.ReturnCode == "AlreadyAssociated")
            {
                Debug.Log("Prompting to link account");
                var player = GameMaster.instance.pmc.player;

                AssociateDeviceUI.instance.Show(payload, platform);
            }
            else {
                Debug.Log("Not prompting to link, was told not to ask to");
            }
        }

        public void AssociateDeviceUsingSocialID(string platform)
        {
            new LinkDeviceSocialWebRequest().Send(platform, platform == "FB" ? myFBProfile.socialId : Social.localUser.id);

            var brgc = GameCoordinator.instance as BattleRelayGameCoordinator;
            if (brgc != null)
                brgc.CancelMatchmaking();
        }

        public void MoveSocialIDToPlayer(string platform)
        {
            string platformUID = platform == "FB" ? myFBProfile.socialId : Social.localUser.id;
            new MoveSocialIDToPlayerWebRequest().Send(platform, platformUID);
            InfoPopupUI.instance.Close();

            PlayerPrefs.SetString("DontaskToLink:" + GameMaster.DeviceIdentifier(),
                PlayerPrefs.GetString("DontaskToLink:" + GameMaster.DeviceIdentifier(), string.Empty) 
                + "," + platformUID
                );
        }

        public void ShowAchievementsUI()
        {
            if (sociallyAuthenticated)
            {
                PlayGamesPlatform.Instance.ShowAchievementsUI(UIClosedCallback);
            }
            else
            {
                InfoPopupUI.instance.ShowInfo(I2.Loc.ScriptLocalization.Get("SocialAchievementsGPError"), I2.Loc.ScriptLocalization.Get("PleaseLogin"));
            }

        }

        void UIClosedCallback(UIStatus uiStatus)
        {
            if (uiStatus == UIStatus.UserClosedUI)
            {
                if (!Social.Active.localUser.authenticated)
                {
                    LogOutSocial();
                }
            }
        }

        public void ReportAchievmenetProgress(AchievementReportPayload payload)
        {
            if (!shouldReportAchievements)
                return;
            
            if (!sociallyAuthenticated)
            {
                return;
            }
            ReportAcheivementToSocialPlatform(payload.AchievementId, payload.Increment);

        }

        bool AchievementCompleteOnPlatform(string platformID)
        {
            bool completed = false;
            Social.Active.LoadAchievements(achievements =>
                {
                    foreach (IAchievement achievement in achievements)
                    {
                        if (platformID == achievement.id && achievement.completed)
                        {
                            completed = true;
                        }
                    }
                });
            return completed;
        }

        public void SyncAchievements()
        {
            if (!shouldReportAchievements)
                return;
            
            if (!sociallyAuthenticated)
            {
                return;
            }
            Social.Active.LoadAchievements (achievements => 
                {
                    foreach (IAchievement achievement in achievements)
                    {
                        if (achievement.completed)
                            continue;
                        foreach (var aRule in GameMaster.instance.MetaRuleset.AchievementRules)
                        {
                            if (aRule.GooglePlayID != achievement.id)
                                continue;
                            ReportAcheivementToSocialPlatform(aRule.Id, 0);
                        }
                    }
                });
        }

        public void ReportAcheivementToSocialPlatform(AchievementId achievementId, int increment)
        {
            if (!shouldReportAchievements)
                return;

            if (!sociallyAuthenticated)
            {
                
                return;
            }
            var achRules = GameMaster.instance.MetaRuleset.GetAchievementRule(achievementId);
            string platformID = achRules.GooglePlayID;

            if (AchievementCompleteOnPlatform(platformID))
            {
                return;
            }

            if(achRules.NumberToComplete == 1 && increment == 1)
            {
                Social.ReportProgress(platformID, 100.0d, (bool success)=>
                    {
                        Debug.Log(string.Format("Reported achievement {0} complete to GooglePlay: {1}", achievementId, success));
                    });
            }
            else
            {
                PlayGamesPlatform.Instance.IncrementAchievement(
                    platformID, increment, (bool success) => 
                    {
                        Debug.Log(string.Format("Reported achievement {0} increment to GooglePlay: {1}", achievementId, success));
                    });
            }
        }

        public void CallFBLogout()
        {
        	if (!shouldDisplayFacebook)
				return;
            if (FB.IsInitialized && FB.IsLoggedIn)
            {
                FB.LogOut();
                this.connectivityCallbacks.Invoke(false);
            }
        }

        public void CallFBLogin()
        {
        	if (!shouldDisplayFacebook)
				return;
            if (FB.IsInitialized && !FB.IsLoggedIn)
            {
                FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, this.HandleLoginResult);
            }
        }

		void OnInitComplete()
        {
        	if (!shouldDisplayFacebook)
				return;
            if (FB.IsInitialized)
                FB.ActivateApp();
		else
			Debug.Log("Failed to Initialize the Facebook SDK");

            if (FB.IsLoggedIn)
            {  
                this.connectivityCallbacks.Invoke(true);
                this.GetMyFBProfile();
            }
        }

		protected void HandleLoginResult(ILoginResult result)
        {
			if (!shouldDisplayFacebook)
				return;
            if (result == null)
            {
                Debug.LogError("Null Response\n");
                return;
            }
            else if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.LogError("Error Response:\n" + result.Error);
            }
            else if (result.Cancelled)
            {
                Debug.Log("Cancelled Response:\n" + result.RawResult);
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                Debug.Log("Success Response:\n" + result.RawResult);
            }
            else
            {
                Debug.LogError("Empty Response\n");
            }

            if (FB.IsLoggedIn)
            {
                this.connectivityCallbacks.Invoke(true);
                this.GetMyFBProfile();
            }
        }

		private void OnHideUnity(bool isGameShown)
        {

        }

        public void GetMyFBProfile()
        {
			if (!shouldDisplayFacebook)
				return;
            FB.API("/me?fields=id, name", HttpMethod.GET, GotFBProfile, null);
        }

        void GotFBProfile(IGraphResult result)
        {
			if (!shouldDisplayFacebook)
				return;
            var user = JsonConvert.DeserializeObject<FBUser>(result.RawResult);

            if (user == null || user.id == null)
                return;
            this.myFBProfile = new SocialUserProfile { socialName = user.name, socialId = user.id, source = SocialSource.Facebook };


            new AssociateSocialIDWebRequest().Send("FB", this.myFBProfile.socialId);

            if (this.myFriends == null)
            {
                this.myFriends = new Dictionary<string, SocialUserProfile>();
            }
            if (!this.myFriends.ContainsKey(this.myFBProfile.socialId))
            {
                this.myFriends.Add(this.myFBProfile.socialId, this.myFBProfile);
            }

            this.GetFBFriends();
        }

        public void GetFBFriends()
        {
			if (!shouldDisplayFacebook)
				return;
            FB.API("/me/friends?fields=id,name", HttpMethod.GET, GotFBFriendsList, null);
        }

        void GotFBFriendsList(IGraphResult result)
        {
			if (!shouldDisplayFacebook)
				return;
            if (result.Error != null)
            {
                Debug.Log("Problem with getting user data");
                return;
            }

            var myFriendsData = this.parseFBFriends(result.RawResult);

            if (this.myFriends == null)
            {
                this.myFriends = new Dictionary<string, SocialUserProfile>();
            }

            if (myFriendsData != null)
            {
                foreach (var fbFriend in myFriendsData)
                {
                    var p = new SocialUserProfile { socialName = fbFriend.name, socialId = fbFriend.id, source = SocialSource.Facebook };
                    if (!this.myFriends.ContainsKey(p.socialId))
                    {
                        this.myFriends.Add(p.socialId, p);
                    }
                }
            }

            this.fbFriendImageRequests = 0;
            foreach (var fr in this.myFriends)
            {
                var friend = fr.Value;
                if (friend.source != SocialSource.Facebook)
                    continue;
                
                this.fbFriendImageRequests++;
                FB.API("/" + friend.socialId + "/picture?width=128&height=128", HttpMethod.GET, delegate(IGraphResult r)
                    {
                        if (r.Texture != null)
                        {
                            friend.profilePic = Sprite.Create(r.Texture, new Rect(0, 0, r.Texture.width, r.Texture.height), new Vector2(0.5f, 0.5f));
                            if (friend.socialId == this.myFBProfile.socialId)
                            {
                                this.myFBProfile.profilePic = friend.profilePic;
                                if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null
                                    && GameMaster.instance.pmc.mainMenu.battleScreen != null)
                                    GameMaster.instance.pmc.mainMenu.battleScreen.SetPlayerAvatarSprite(this.myFBProfile.profilePic);
                            }
                        }
                        fbFriendImageRequests--;
                    }, null);
            }

            StartCoroutine(WaitForFriendProfiles());

        }

        IEnumerator WaitForFriendProfiles()
        {
            while (this.fbFriendImageRequests > 0)
                yield return null;

            if (LeaderboardUI.instance != null && LeaderboardUI.instance.disabler.IsDisplayed 
                && GameMaster.instance != null
                && GameMaster.instance.pmc != null && GameMaster.instance.pmc.player != null)
            {
                new LeaderboadWebRequest().Send(LeaderboardView.Friends, LeaderboardFilter.Country, GameMaster.instance.pmc.player,
                    LeaderboardUI.instance.GotFriendLeaderboardData);
            }
        }

		List<FBUser> parseFBFriends(string data)
        {
			if (!shouldDisplayFacebook)
				return null;
            FBFriendListResponse scoreResult = null;

            try
            {
                scoreResult = JsonConvert.DeserializeObject<FBFriendListResponse>(data);
            }
            catch
            {
                Debug.LogError("error parse score result");
            }

            if (scoreResult != null)
            {
                return scoreResult.data;
            }
            return null;
        }


        public List<string> GetFriendIDs()
        {
            return new List<string>(this.myFriends.Keys.ToArray());
        }

        public Sprite GetFriendSprite(string socialID)
        {
            if (!this.myFriends.ContainsKey(socialID))
                return null;
            return this.myFriends[socialID].profilePic;
        }

        public void RemovePlatformFriends(SocialSource source)
        {
            var toRemove = this.myFriends.Where(f => f.Value.source == source).ToArray();
            foreach (var r in toRemove)
                this.myFriends.Remove(r.Key);
        }
    }
}
