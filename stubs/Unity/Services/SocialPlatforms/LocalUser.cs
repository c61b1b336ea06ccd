// Stand-in for the Unity social API (UnityEngine.SocialPlatforms, Social): signs in as one local account with no friends; achievements are kept locally.
using System;

namespace UnityEngine.SocialPlatforms.Impl
{
    /// <summary>
    /// The one local account. Signing in always succeeds, on a later frame; it has no friends.
    /// </summary>
    public class LocalUser : UserProfile, ILocalUser
    {
        IUserProfile[] m_Friends = new IUserProfile[0];
        bool m_Authenticated;

        public LocalUser() : base("Local Player", "local-player")
        {
        }

        public IUserProfile[] friends
        {
            get { return m_Friends; }
        }

        public bool authenticated
        {
            get { return m_Authenticated; }
        }

        public void Authenticate(Action<bool, string> callback)
        {
            m_Authenticated = true;
            if (callback != null)
                EngineLoop.Post(() => callback(true, null));
        }

        public void LoadFriends(Action<bool> callback)
        {
            bool ok = m_Authenticated;
            if (callback != null)
                EngineLoop.Post(() => callback(ok));
        }

        public void SetAuthenticated(bool value)
        {
            m_Authenticated = value;
        }
    }
}
