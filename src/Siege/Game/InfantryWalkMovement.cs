using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Unit;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public class InfantryWalkMovement : WalkMovement
	{
		public bool approachingCapturePoint
		{
			get;
			set;
		}
		
		public InfantryWalkMovement()
		{ }
		
		public override bool ApproachTarget(Unit self, Unit target)
		{
			// While heading for a capture point, other approach orders are refused so they cannot
			// redirect the unit.
			if (approachingCapturePoint)
			{
				return false;
			}
			return base.ApproachTarget(self, target);
		}
		
		public override bool ApproachPosition(Unit self, Vector2Fixed position)
		{
			if (approachingCapturePoint)
			{
				return false;
			}
			return base.ApproachPosition(self, position);
		}
		
		/// <summary>
		/// Make the unit approach the capture point.
		/// </summary>
		/// <param name="self">Self.</param>
		/// <param name="position">Position.</param>
		public bool ApproachCapturePointPosition(Unit self, Vector2Fixed position)
		{
			// Cleared first, or the override of ApproachPosition would refuse this unit's own
			// request.
			approachingCapturePoint = false;
			
			bool answer = ApproachPosition(self, position);
			
			if (answer)
			{
				// tell other move commands that this unit is approaching a capture point
				approachingCapturePoint = true;
				
				// there is a deceleration problem, that can make the infantry "stutter" when approaching the capture point.... Probably due to conflicting forces from the capture point...
				overrideDeceleration = false;
				
				// this is so that they face the seek point until they actually start capturing the cp
				forceFaceSeekPoint = true;
			}
			
			// On failure the flag stays false, so normal approach orders work again.
			return answer;
		}
		
		/// <summary>
		/// Stops the unit from approaching a capture point.
		/// </summary>
		public void StopApproachingCapturePoint()
		{
			approachingCapturePoint = false;
			
			overrideDeceleration = false;
			forceFaceSeekPoint = false;
		}
		
		/// <summary>
		/// Prevent movement while on a capture point.
		/// </summary>
		/// <param name="unit">Unit.</param>
		/// <param name="movementDuration">Movement duration.</param>
		/// <param name="movementVector">Movement vector.</param>
		public override void ForceMovement(Unit unit, long movementDuration, Vector2Fixed movementVector, bool interruptAttacks = false)
		{
			CapturePointUnitEffect cpEffect = unit.GetUnitEffect<CapturePointUnitEffect>();
			// Only blocked while actually occupying the point; units on their way can still be
			// displaced.
			if (cpEffect != null && cpEffect.occupyingPoint)
			{
				return; // can not force displace on capture point!!!
			}
			
			base.ForceMovement(unit, movementDuration, movementVector, interruptAttacks);
		}
	}
}
