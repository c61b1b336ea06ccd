/*
 * Wraps eight of the MovementStat values, from avoidance priority through minimum move speed, in
 * IntModifiers built from the stat. repositioningDuration, stuckCheckInterval and
 * stuckCheckDistance have no modifier, so code that needs them reads the MovementStat itself.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class MovementStatModifier
    {
        public IntModifier avoidancePriority;
        public IntModifier movementSpeed;
        public IntModifier stopMovementDuration;
        public IntModifier accelerationRate;
        public IntModifier decelerationRate;
        public IntModifier decelerationDistance;
        public IntModifier overrideDecelDistance;
        /// <summary>
        /// Built from the value the stat already resolved, so for a titan rule without the key this
        /// modifier starts from 600.
        /// </summary>
        public IntModifier minimumMoveSpeed;

        public MovementStatModifier(MovementStat stat)
        {
            avoidancePriority = new IntModifier(stat.avoidancePriority);
            movementSpeed = new IntModifier(stat.movementSpeed);
            stopMovementDuration = new IntModifier(stat.stopMovementDuration);
            accelerationRate = new IntModifier(stat.accelerationRate);
            decelerationRate = new IntModifier(stat.decelerationRate);
            decelerationDistance = new IntModifier(stat.decelerationDistance);
            overrideDecelDistance = new IntModifier(stat.overrideDecelDistance);
            minimumMoveSpeed = new IntModifier(stat.minimumMoveSpeed);
        }
    }
}
