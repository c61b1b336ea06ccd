/*
 * Reads seven required per-level grenade values from the rule. The offset radius, fear chance and
 * duration, and the travel and fuse durations are stored as longs, and a minimum and maximum
 * rifle-shot count are stored as ints.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class GrenadierStat : TitanStat
    {
        public readonly long grenadeOffsetRadius;
        public readonly long grenadeChanceToFear;
        public readonly long grenadeFearDuration;
        public readonly long grenadeTravelDuration;
        public readonly long grenadeFuseDuration;
        public readonly int grenadeMinRifleShots;
        public readonly int grenadeMaxRifleShots;

        public GrenadierStat(UnitRule rule, UnitStats stats)
        {
            grenadeOffsetRadius = rule.Stats["grenadeOffsetRadius"][stats.level];
            grenadeChanceToFear = rule.Stats["grenadeChanceToFear"][stats.level];
            grenadeFearDuration = rule.Stats["grenadeFearDuration"][stats.level];
            grenadeTravelDuration = rule.Stats["grenadeTravelDuration"][stats.level];
			grenadeFuseDuration = rule.Stats["grenadeFuseDuration"][stats.level];
			// The two rifle-shot counts are read as ints, unlike the long grenade values above,
			// and each is stored exactly as the table gives it.
			grenadeMinRifleShots = rule.Stats["grenadeMinRifleShots"][stats.level];
			grenadeMaxRifleShots = rule.Stats["grenadeMaxRifleShots"][stats.level];
        }
    }
}
