/*
 * Reads a unit's per-level movement tuning. Avoidance priority, movement speed and stop duration
 * must be in the rule. Each other value uses the rule entry when its key exists and otherwise a
 * fixed default, so a rule can leave out any key whose default suits it.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class MovementStat
    {
        public readonly int avoidancePriority;
        public readonly int movementSpeed;
        public readonly int stopMovementDuration;
        public readonly int accelerationRate;
        public readonly int decelerationRate;
        public readonly int decelerationDistance;
        public readonly int overrideDecelDistance;
        public readonly int minimumMoveSpeed;
        public readonly int repositioningDuration;
        public readonly int stuckCheckInterval;
        public readonly int stuckCheckDistance;

		public MovementStat(UnitRule rule, UnitStats stats)
		{
			avoidancePriority = rule.Stats["avoidancePriority"][stats.level];
			movementSpeed = rule.Stats["movementSpeed"][stats.level];
            stopMovementDuration = rule.Stats["stopMovementDuration"][stats.level];
            // Fallbacks for the next three values: acceleration 1500, deceleration 2000 and
            // deceleration distance 3000.
            if(rule.Stats.ContainsKey("accelerationRate"))
                accelerationRate = rule.Stats["accelerationRate"][stats.level];
            else
                accelerationRate = 1500;
            if (rule.Stats.ContainsKey("decelerationRate"))
                decelerationRate = rule.Stats["decelerationRate"][stats.level];
            else
                decelerationRate = 2000;
            if (rule.Stats.ContainsKey("decelerationDistance"))
                decelerationDistance = rule.Stats["decelerationDistance"][stats.level];
            else
                decelerationDistance = 3000;
            // overrideDecelDistance falls back to 0, unlike the nonzero defaults around it.
            if (rule.Stats.ContainsKey("overrideDecelDistance"))
                overrideDecelDistance = rule.Stats["overrideDecelDistance"][stats.level];
            else
                overrideDecelDistance = 0;
            // This is a three-way choice. An explicit minimumMoveSpeed wins; otherwise a rule
            // whose isTitan entry is nonzero at this level gets 600, and a rule whose isTitan is 0
            // or absent gets 300. For example, a titan rule without the key yields 600.
            if (rule.Stats.ContainsKey("minimumMoveSpeed"))
                minimumMoveSpeed = rule.Stats["minimumMoveSpeed"][stats.level];
            else if (rule.Stats.ContainsKey("isTitan") && rule.Stats["isTitan"][stats.level] != 0)
                minimumMoveSpeed = 600;
            else
                minimumMoveSpeed = 300;
            // The last three values default to 1000, 1000 and 125, and MovementStatModifier gives
            // them no modifier.
            if (rule.Stats.ContainsKey("repositioningDuration"))
                repositioningDuration = rule.Stats["repositioningDuration"][stats.level];
            else
                repositioningDuration = 1000;
            if (rule.Stats.ContainsKey("stuckCheckInterval"))
                stuckCheckInterval = rule.Stats["stuckCheckInterval"][stats.level];
            else
                stuckCheckInterval = 1000;
            if (rule.Stats.ContainsKey("stuckCheckDistance"))
                stuckCheckDistance = rule.Stats["stuckCheckDistance"][stats.level];
            else
                stuckCheckDistance = 125;
        }
    }
}
