/*
 * Holds a knockback velocity and duration, either passed in directly or read from the rule for the
 * unit's level.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class KnockbackStat
    {
        public readonly long knockbackVelocity;
        public readonly long knockbackDuration;

        public KnockbackStat(long knockbackVelocity, long knockbackDuration)
        {
            this.knockbackVelocity = knockbackVelocity;
            this.knockbackDuration = knockbackDuration;
        }

		/// <summary>
		/// This overload needs both the knockbackVelocity and knockbackDuration keys in the rule.
		/// </summary>
		public KnockbackStat(UnitRule rule, UnitStats stats)
		{
            knockbackVelocity = rule.Stats["knockbackVelocity"][stats.level];
			knockbackDuration = rule.Stats["knockbackDuration"][stats.level];
		}
    }
}
