/*
 * Empty base for death-effect modifiers, built from a DeathStat.
 */
namespace Dalvodor.Siege.Game
{
    public class DeathStatModifier
    {
        public DeathStatModifier(DeathStat stat)
        {
        }
    }
}
