/*
 * Extends the single-attack modifier with a LongModifier over the attack break range, scaled per
 * mille at runtime.
 */
namespace Dalvodor.Siege.Game
{
    public class ContinuousAttackStatModifier : SingleAttackStatModifier
    {
        public LongModifier attackBreakRange;

        public ContinuousAttackStatModifier(ContinuousAttackStat stat)
            : base(stat)
        {
            attackBreakRange = new LongModifier(stat.attackBreakRange);
        }
    }
}
