/*
 * Wraps the attack range from an AttackStat in an IntModifier so it can be scaled.
 */
namespace Dalvodor.Siege.Game
{
    public class AttackStatModifier
    {
        public IntModifier attackRange;

        public AttackStatModifier(AttackStat stat)
        {
            attackRange = new IntModifier(stat.attackRange);
        }
    }
}
