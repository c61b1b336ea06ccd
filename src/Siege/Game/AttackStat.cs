/*
 * Reads the attack range and the optional attack-without-stopping flag for the unit's level; the
 * flag stays false when the rule has no such key.
 */
namespace Dalvodor.Siege.Game
{
    public class AttackStat
    {
        public readonly int attackRange;
        public readonly bool attackWithoutStopping;
        public AttackStat(SharedDataDefinitions.UnitRule rule, UnitStats stats)
        {
            attackRange = rule.Stats["attackRange"][stats.level];
            if (rule.Stats.ContainsKey("attackWithoutStopping"))
            {
                attackWithoutStopping = rule.Stats["attackWithoutStopping"][stats.level] != 0;
            }
        }
    }
}
