/*
 * Ids of achievements, each matched to an AchievementRule by PlayerProgress.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum AchievementId
    {
        LevelA,
        LevelB,
        LevelC,
        UpgradeA,
        UpgradeB,
        UpgradeC
    }
}
