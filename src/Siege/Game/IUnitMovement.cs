/*
 * Declares what a unit's movement component exposes: its current and desired movement states,
 * facing flags that callers can set, and calls to approach a target or position, stop, be pushed
 * for a set duration, or be immobilized. Initialize takes the unit, and PreMove and Move each take
 * elapsed milliseconds.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public interface IUnitMovement
    {
        MovementState MovementState { get; }
        MovementState DesiredMovementState { get; }
        bool overrideDeceleration { get; set; }
        bool forceFaceTarget { get; set; }
        bool forceFaceSeekPoint { get; set; }
        bool forceFaceVelocity { get; set; }
        /// <summary>
        /// Each facing flag can be set on its own, so several may be true at once; the interface
        /// fixes no precedence among them.
        /// </summary>
        bool forceNoFacing { get; set; }
        /// <summary>
        /// False while something else (a knockback, a forced move) drives the unit.
        /// </summary>
        bool unitSelfControlled { get; }
        bool unitMoving { get; }

        void Initialize(Unit unit);
        void ApplyDesiredMovement(Unit unit);
        void PreMove(Unit unit, long elapsedMilliseconds);
        void Move(Unit unit, long elapsedMilliseconds);
        bool ApproachTarget(Unit self, Unit target);
        bool ApproachPosition(Unit self, Vector2Fixed position);
        /// <summary>
        /// Returns true once the unit is stopped.
        /// </summary>
        bool Stop(Unit self);
        void ForceMovement(Unit unit, long movementDuration, Vector2Fixed movementVector);
        void SetCurrentSpeed(Unit unit, int speed);
        void SetImmobilized(Unit unit);
        void CancelImmobilized(Unit unit);
    }
}
