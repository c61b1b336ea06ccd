// Stand-in for the Unity social API (UnityEngine.SocialPlatforms, Social): signs in as one local account with no friends; achievements are kept locally.
namespace UnityEngine.SocialPlatforms.Impl
{
    internal class Achievement : IAchievement
    {
        public Achievement(string id, double percentCompleted)
        {
            this.id = id;
            this.percentCompleted = percentCompleted;
        }

        public string id { get; private set; }

        public double percentCompleted { get; set; }

        public bool completed
        {
            get { return percentCompleted >= 100.0; }
        }
    }
}
