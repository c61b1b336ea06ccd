/*
 * Adds LongModifiers for line length and width on top of the four damage modifiers that the base
 * builds.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class LineDamageStatModifier : DamageStatModifier
    {
        public LongModifier lineLength;
        public LongModifier lineWidth;

        public LineDamageStatModifier(LineDamageStat stat) : base(stat)
        {
            lineLength = new LongModifier(stat.lineLength);
            lineWidth = new LongModifier(stat.lineWidth);
        }
    }
}
