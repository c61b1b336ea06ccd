/*
 * Extends the damage stat with an arc splash angle, read for the unit's level from the rule's stat
 * table.
 */
namespace Dalvodor.Siege.Game
{
    public class ArcSplashDamageStat : DamageStat
    {
        public readonly int arcSplashMillidegrees;
        public ArcSplashDamageStat(SharedDataDefinitions.UnitRule rule, UnitStats stats)
            : base(rule, stats)
        {
            arcSplashMillidegrees = rule.Stats["arcSplashMillidegrees"][stats.level];
        }
    }
}
