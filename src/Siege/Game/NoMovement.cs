/*
 * A movement strategy for a unit that never moves. It always reports Idle and not moving, zeroes
 * max velocity and velocity on Initialize, rejects every approach request by returning false, and
 * ignores forced movement, speed changes and immobilization. The force-facing flags are plain
 * stored properties that nothing here reads, though a facing strategy may read them.
 */
#pragma warning restore 168
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Unit;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public class NoMovement : IUnitMovement
	{
		public MovementState MovementState { get { return MovementState.Idle; } }
		public MovementState DesiredMovementState { get { return MovementState.Idle; } }
		public bool overrideDeceleration { get; set; }
		public bool forceFaceTarget { get; set; }
		public bool forceFaceSeekPoint { get; set; }
		public bool forceFaceVelocity { get; set; }
		public bool forceNoFacing { get; set; }
		
		public NoMovement() { }
		
		public bool unitSelfControlled
		{
			get { return true; }
		}
		
		public bool unitMoving
		{
			get { return false; }
		}
		
		public void Initialize (Unit unit)
		{
			unit.SetAvoidancePriority(0);
			
			unit.MaxVelocityFixed = 0;
			unit.Velocity = Vector2Fixed.Zero;
		}
		
		public void ApplyDesiredMovement(Unit unit)
		{ }
		
		public void PreMove(Unit unit, long elapsedMilliseconds)
		{ }
		
		public void Move(Unit unit, long elapsedMilliseconds)
		{ }
		
		public bool ApproachTarget(Unit self, Unit target)
		{
			return false;
		}
		
		public bool ApproachPosition(Unit self, Vector2Fixed position)
		{
			return false;
		}
		
		/// <summary>
		/// Stop reports success because there is no motion to halt.
		/// </summary>
		public bool Stop (Unit self)
		{
			return true;
		}
		
		public void ForceMovement(Unit unit, long movementDuration, Vector2Fixed movementVector)
		{ }
		
		public void SetCurrentSpeed(Unit unit, int speed)
		{ }
		
		public void SetImmobilized(Unit unit)
		{ }
		
		public void CancelImmobilized(Unit unit)
		{ }
	}
}
