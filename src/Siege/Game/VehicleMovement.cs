/*
 * Walk movement with vehicle-like motion. PreMove records the position, and then Move runs the
 * normal walk step and, while following attack orders, keeps only the part of that step lying
 * along the unit's heading, so the vehicle cannot slide sideways. Approach requests that succeed
 * make the unit face its velocity and seek point, and Stop clears both flags before stopping.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public class VehicleMovement : WalkMovement
	{
		private Vector2Fixed preMovePosition;
		
		public VehicleMovement()
		{ }
		
		public override void PreMove(Unit unit, long elapsedMilliseconds)
		{
			preMovePosition = unit.Position;
		}
		
		/// <summary>
		/// Instruct a unit to move, while applying vehicle physics.
		/// </summary>
		/// <param name="unit">Unit.</param>
		/// <param name="elapsedMilliseconds">Elapsed milliseconds.</param>
		public override void Move(Unit unit, long elapsedMilliseconds)
		{
			base.Move(unit, elapsedMilliseconds);
			
			if (MovementState == MovementState.FollowingAttackOrders)
			{
				// This step depends on PreMove having run earlier in the same tick; otherwise the
				// stored position is stale.
				Vector2Fixed moveVector = unit.Position - preMovePosition;
				
				// Rotation is divided by 1000 into whole degrees for Trig. Sine feeds X and cosine
				// feeds Y, so rotation 0 points along +Y.
				Vector2Fixed direction = new Vector2Fixed(Trig.Sin((int) (unit.Rotation / 1000)),
					Trig.Cos((int) (unit.Rotation / 1000)));
				
				// project moveVector onto direction
				long currentSpeedComponent = moveVector * direction;
				
				// A diagonal step taken while facing straight along +Y keeps only its Y part, and
				// the sideways X part is dropped.
				Vector2Fixed currentLinearVelocity = currentSpeedComponent * direction;
				
				unit.Position = preMovePosition + currentLinearVelocity;
			}
		}
		
		public override bool ApproachTarget(Unit self, Unit target)
		{
			if (base.ApproachTarget(self, target))
			{
				forceFaceVelocity = true;
				forceFaceSeekPoint = true;
				return true;
			}
			
			return false;
		}
		
		public override bool ApproachPosition(Unit self, Vector2Fixed position)
		{
			if (base.ApproachPosition(self, position))
			{
				forceFaceVelocity = true;
				forceFaceSeekPoint = true;
				return true;
			}
			
			return false;
		}
		
		public override bool Stop(Unit self)
		{
			forceFaceVelocity = false;
			forceFaceSeekPoint = false;
			
			return base.Stop(self);
		}
	}
}
