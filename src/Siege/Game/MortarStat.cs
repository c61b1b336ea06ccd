/*
 * Reads eight required per-level values: the retreat tick duration, retreat start and stop radii,
 * a maximum Y, takedown and setup buffer durations, an attack range while set up, and an
 * attack-speed offset.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class MortarStat : TitanStat
    {
        public readonly long retreatTickDuration;
        public readonly long retreatStartRadius;
        public readonly long retreatStopRadius;
        public readonly long retreatMaxY;
        public readonly long takedownBufferDuration;
        public readonly long setupBufferDuration;
        public readonly long attackRangeWhileSetup;
        public readonly int attackSpeedOffset;


        public MortarStat(UnitRule rule, UnitStats stats)
        {
            retreatTickDuration = rule.Stats["retreatTickDuration"][stats.level];
            retreatStartRadius = rule.Stats["retreatStartRadius"][stats.level];
            retreatStopRadius = rule.Stats["retreatStopRadius"][stats.level];
            retreatMaxY = rule.Stats["retreatMaxY"][stats.level];
            takedownBufferDuration = rule.Stats["takedownBufferDuration"][stats.level];
            setupBufferDuration = rule.Stats["setupBufferDuration"][stats.level];
            attackRangeWhileSetup = rule.Stats["attackRangeWhileSetup"][stats.level];
            // attackSpeedOffset is the only int here and the other seven are longs. None of the
            // eight keys has a ContainsKey fallback.
            attackSpeedOffset = rule.Stats["attackSpeedOffset"][stats.level];

        }
    }
}
