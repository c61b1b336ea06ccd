/*
 * Adds a LongModifier for the per-second health removal on top of the life modifiers that the base
 * builds from the same stat.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class DecayingLifeStatModifier : LifeStatModifier
    {
        public LongModifier millihealthRemovedPerSecond;

        public DecayingLifeStatModifier(DecayingLifeStat stat) : base(stat)
        {
            millihealthRemovedPerSecond = new LongModifier(stat.millihealthRemovedPerSecond);
        }
    }
}
