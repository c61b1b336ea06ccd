/*
 * Turns a unit each tick toward a heading chosen from its seek behavior, using the facing stat's
 * turn speed. With no seek, it faces the current attack target or, while moving, its velocity.
 * While seeking another unit or a point, it faces velocity. During a plain move, while
 * immobilized, or for an unknown behavior, it leaves rotation unchanged.
 */
namespace Dalvodor.Siege.Game
{
	public class SimpleFacing : IUnitFacing
	{
		public SimpleFacing() { }
		
		public void Initialize(Unit unit)
		{
			unit.SetFacingParameters((int) unit.unitStatsModifier.facingStat.turnSpeed);
		}
		
		public void DoFacing(Unit unit, long elapsedMilliseconds, Lockstep.Unit.GameUnit.SeekBehaviors seekBehavior, Lockstep.Math.Vector2Fixed velocity)
		{
			// forceNoFacing on the unit's movement strategy turns facing off entirely.
			if (unit.unitMovement.forceNoFacing)
			{
				return;
			}
			
			Lockstep.Math.Vector2Fixed forceFaceDirection = Lockstep.Math.Vector2Fixed.Zero;
			
			switch (seekBehavior)
			{
				case Lockstep.Unit.GameUnit.SeekBehaviors.None: // unit isn't seeking anything
				{
					// face towards target when there is one, otherwise towards velocity while moving
					if (unit.unitMovement.MovementState == MovementState.Immobilized)
					{
						return;
					}
					
					if (unit.unitAttack.currentTarget != null)
					{
						// The heading is the target's offset from the unit, not the target's raw
						// position.
						forceFaceDirection = unit.unitAttack.currentTarget.Position - unit.Position;
					}
					else if (velocity != Lockstep.Math.Vector2Fixed.Zero && unit.unitMovement.MovementState != MovementState.Idle)
					{
						forceFaceDirection = velocity;
					}
					else
					{
						return;
					}
					break;
				}
				
				case Lockstep.Unit.GameUnit.SeekBehaviors.Move:
				{
					// Plain Move seeks leave rotation as it is.
					return;
				}
				
				case Lockstep.Unit.GameUnit.SeekBehaviors.SeekOther:
				{
					if (unit.unitMovement.MovementState == MovementState.Immobilized)
					{
						return;
					}
					
					forceFaceDirection = velocity;
					break;
				}
				
				case Lockstep.Unit.GameUnit.SeekBehaviors.SeekPoint:
				{
					if (unit.unitMovement.MovementState == MovementState.Immobilized)
					{
						return;
					}
					
					forceFaceDirection = velocity;
					break;
				}
				
				default: // something is not implemented
					return;
			}
			
			unit.Rotation = unit.GetRotationTowardHeading(unit.Rotation, forceFaceDirection, (int) unit.unitStatsModifier.facingStat.turnSpeed, elapsedMilliseconds, 500);
		}
	}
}
