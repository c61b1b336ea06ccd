// Stand-in for the Unity social API (UnityEngine.SocialPlatforms, Social): signs in as one local account with no friends; achievements are kept locally.
namespace UnityEngine.SocialPlatforms.Impl
{
    public class UserProfile : IUserProfile
    {
        protected string m_UserName;
        protected string m_ID;

        public UserProfile(string name, string id)
        {
            m_UserName = name;
            m_ID = id;
        }

        public string userName
        {
            get { return m_UserName; }
        }

        public string id
        {
            get { return m_ID; }
        }
    }
}
