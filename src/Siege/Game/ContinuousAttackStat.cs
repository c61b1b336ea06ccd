/*
 * Adds to the single-attack stats the range at which a continuous attack breaks off, read per
 * level.
 */
namespace Dalvodor.Siege.Game
{
    public class ContinuousAttackStat : SingleAttackStat
    {
        public readonly long attackBreakRange;

        public ContinuousAttackStat(SharedDataDefinitions.UnitRule rule, UnitStats stats)
            : base(rule, stats)
        {
            attackBreakRange = rule.Stats["attackBreakRange"][stats.level];
        }
    }
}
