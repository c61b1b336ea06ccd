// Stand-in for Unity Ads (UnityEngine.Monetization): every placement is ready once initialized, shows nothing and ends finished.
namespace UnityEngine.Monetization
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }
}
