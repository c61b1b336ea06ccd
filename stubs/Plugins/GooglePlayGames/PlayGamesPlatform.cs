// Stand-in for Google Play Games (GooglePlayGames): signs in as one local account with no friends; achievements are kept locally and no UI is shown.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace GooglePlayGames
{
    /// <summary>
    /// Works over the device's own social platform: one local account, progress kept in memory,
    /// answers on a later frame.
    /// </summary>
    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform instance;

        readonly Local local = new Local();

        PlayGamesPlatform()
        {
        }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                    instance = new PlayGamesPlatform();
                return instance;
            }
        }

        /// <summary>
        /// Makes this the platform behind UnityEngine.Social.
        /// </summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser
        {
            get { return local.localUser; }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            local.ReportProgress(achievementID, progress, callback);
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            local.LoadAchievements(callback);
        }

        public void SignOut()
        {
            ((LocalUser)local.localUser).SetAuthenticated(false);
        }

        /// <summary>
        /// No UI is shown: it counts as closed by the player at once.
        /// </summary>
        public void ShowAchievementsUI(Action<UIStatus> callback)
        {
            UIStatus status = local.localUser.authenticated ? UIStatus.UserClosedUI : UIStatus.NotAuthorized;
            if (callback != null)
                EngineLoop.Post(() => callback(status));
        }

        /// <summary>
        /// The step count of an incremental achievement isn't known here, so an increment is only
        /// accepted (while signed in), never completing it.
        /// </summary>
        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            bool ok = local.localUser.authenticated && !string.IsNullOrEmpty(achievementID);
            if (callback != null)
                EngineLoop.Post(() => callback(ok));
        }
    }
}
