/*
 * Reads the per-level cap on engineers assigned to one building from the unit rule.
 */
namespace Dalvodor.Siege.Game
{
    public class CombatEngineerStat : TitanStat
    {
        public readonly int maxEngineersPerBuilding;
        public CombatEngineerStat(SharedDataDefinitions.UnitRule rule, UnitStats stats)
        {
            maxEngineersPerBuilding = rule.Stats["maxEngineersPerBuilding"][stats.level];
        }
    }
}
