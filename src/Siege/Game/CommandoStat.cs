/*
 * Reads a commando's stealth values (move speed, unhide duration, alpha) and its explosive fuse
 * and run durations for the unit's level, storing each as long.
 */
namespace Dalvodor.Siege.Game
{
    public class CommandoStat : TitanStat
    {
        public readonly long stealthMoveSpeed;
        public readonly long stealthUnhideDuration;
        public readonly long stealthAlpha;
        public readonly long explosiveFuseDuration;
        public readonly long explosiveRunDuration;

        public CommandoStat(SharedDataDefinitions.UnitRule rule, UnitStats stats)
        {
            stealthMoveSpeed = rule.Stats["stealthMoveSpeed"][stats.level];
            stealthUnhideDuration = rule.Stats["stealthUnhideDuration"][stats.level];
            stealthAlpha = rule.Stats["stealthAlpha"][stats.level];
            explosiveFuseDuration = rule.Stats["explosiveFuseDuration"][stats.level];
            explosiveRunDuration = rule.Stats["explosiveRunDuration"][stats.level];
        }
    }
}
