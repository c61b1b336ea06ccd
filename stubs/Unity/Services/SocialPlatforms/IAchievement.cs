// Stand-in for the Unity social API (UnityEngine.SocialPlatforms, Social): signs in as one local account with no friends; achievements are kept locally.
namespace UnityEngine.SocialPlatforms
{
    public interface IAchievement
    {
        string id { get; }

        bool completed { get; }
    }
}
