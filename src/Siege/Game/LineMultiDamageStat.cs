/*
 * Uses the same line length and width keys as LineDamageStat but builds on MultiDamageStat, so the
 * rule must also supply the four secondary damage keys.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class LineMultiDamageStat : MultiDamageStat
    {
        public readonly long lineLength;
        public readonly long lineWidth;

        public LineMultiDamageStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            lineLength = rule.Stats["lineLength"][stats.level];
            lineWidth = rule.Stats["lineWidth"][stats.level];
        }
    }
}
