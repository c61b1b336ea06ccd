// Stand-in for the Unity social API (UnityEngine.SocialPlatforms, Social): signs in as one local account with no friends; achievements are kept locally.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// The platform on the device itself: achievement progress is kept in memory and answered on
    /// a later frame. Reports fail while the local user is signed out. The device has one local
    /// account, the same for every platform built on it.
    /// </summary>
    public class Local : ISocialPlatform
    {
        static readonly LocalUser m_LocalUser = new LocalUser();
        static readonly List<Achievement> m_Achievements = new List<Achievement>();

        public ILocalUser localUser
        {
            get { return m_LocalUser; }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool ok = m_LocalUser.authenticated && !string.IsNullOrEmpty(achievementID);
            if (ok)
            {
                Achievement achievement = m_Achievements.Find(a => a.id == achievementID);
                if (achievement == null)
                    m_Achievements.Add(new Achievement(achievementID, progress));
                else if (progress > achievement.percentCompleted)
                    achievement.percentCompleted = progress;
            }
            if (callback != null)
                EngineLoop.Post(() => callback(ok));
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            IAchievement[] loaded = m_LocalUser.authenticated ? m_Achievements.ToArray() : new IAchievement[0];
            if (callback != null)
                EngineLoop.Post(() => callback(loaded));
        }
    }
}
