/*
 * Adds a required per-level line length and width to the four DamageStat values read by the base
 * constructor.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class LineDamageStat : DamageStat
    {
        public readonly long lineLength;
        public readonly long lineWidth;

        public LineDamageStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            lineLength = rule.Stats["lineLength"][stats.level];
            lineWidth = rule.Stats["lineWidth"][stats.level];
        }
    }
}
