/*
 * Adds line length and width LongModifiers to the primary and secondary damage modifiers built by
 * the MultiDamageStatModifier base.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class LineMultiDamageStatModifier : MultiDamageStatModifier
    {
        public LongModifier lineLength;
        public LongModifier lineWidth;

        public LineMultiDamageStatModifier(LineMultiDamageStat stat) : base(stat)
        {
            lineLength = new LongModifier(stat.lineLength);
            lineWidth = new LongModifier(stat.lineWidth);
        }
    }
}
