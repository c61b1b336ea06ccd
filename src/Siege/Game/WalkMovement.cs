/*
 * Drives a ground unit's movement as a state machine over Idle, FollowingAttackOrders,
 * ForcedMovement and Immobilized. ApproachTarget, ApproachPosition, Stop and the immobilize
 * methods mostly set DesiredMovementState; ApplyDesiredMovement later makes the switch, and Move
 * does the per-tick work of the current state. While following orders the unit ramps its speed
 * toward a target speed and is watched for getting stuck, in which case it walks sideways for a
 * while before resuming the chase. Forced movements are summed pushes that expire and then hand
 * control back to the last approach target.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Unit;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class WalkMovement : IUnitMovement
    {
        public MovementState MovementState { get; protected set; }
        public MovementState DesiredMovementState { get; protected set; }
		/// <summary>
		/// Written by UpdateCurrentSpeed and SetCurrentSpeed; Move clamps it to the movement speed
		/// to set the unit's speed cap.
		/// </summary>
		public int currentSpeed { get; protected set; } // actual unit speed   The task of handling acc / dec is left to this class
		public int targetSpeed { get; set; }            // unit attempting to reach this speed
		public bool overrideDeceleration { get; set; }  // For precise unit movement which cannot use dyamic deceleration
		public bool forceFaceTarget { get; set; }
		public bool forceFaceSeekPoint { get; set; }
		public bool forceFaceVelocity { get; set; }
		public bool forceNoFacing { get; set; }
        /// <summary>
        /// Unit last passed to ApproachTarget; kept through forced movement so the chase can resume
        /// afterwards, and used as the reference for the sideways step when stuck.
        /// </summary>
        protected Unit currentApproachTarget;
        /// <summary>
        /// With startStopDuration this forms a delayed stop: Move adds elapsed time, and the stop
        /// completes once the total reaches stopMovementDuration.
        /// </summary>
        protected bool stopping;
        protected long startStopDuration;
        /// <summary>
        /// Stuck-detection window: time since the last sample, and the position and rotation
        /// sampled then.
        /// </summary>
        protected long currentApproachElapsedMilliseconds;
        protected Vector2Fixed approachLastPosition;
        protected long approachLastRotation;
        /// <summary>
        /// True while the unit walks to a sideways point after being judged stuck.
        /// </summary>
        protected bool repositioning;
        /// <summary>
        /// Active pushes; their vectors are summed into the velocity each tick, and an empty list
        /// is what makes unitSelfControlled true.
        /// </summary>
        private List<ForcedMovementParameters> forcedMovements = new List<ForcedMovementParameters>();
        public WalkMovement()
        {
        }

		public bool unitSelfControlled
		{
			get { return (forcedMovements.Count == 0); }
		}
		
		/// <summary>
		/// True only while following orders; forced movement does not count.
		/// </summary>
		public bool unitMoving
		{
			get { return (MovementState == MovementState.FollowingAttackOrders); }
		}
		
		/// <summary>
		/// Sets the base avoidance priority and speed cap from the movement stats; Move recomputes
		/// the cap on each tick.
		/// </summary>
		public void Initialize(Unit unit)
		{
			unit.SetAvoidancePriority((int)unit.unitStatsModifier.movementStat.avoidancePriority);
			unit.MaxVelocityFixed = (int)unit.unitStatsModifier.movementStat.movementSpeed;
		}

		/// <summary>
		/// Runs a finished delayed stop first, then acts only if the requested state differs from
		/// the current one, so calls without a new request change nothing.
		/// </summary>
		public void ApplyDesiredMovement(Unit unit)
		{
            // A stop that has waited long enough turns an ongoing approach into an Idle request,
            // which the switch below handles in this same call.
            if (stopping && startStopDuration >= (int)unit.unitStatsModifier.movementStat.stopMovementDuration)
            {
                stopping = false;
                startStopDuration = 0;
                if (DesiredMovementState == MovementState.FollowingAttackOrders && MovementState == MovementState.FollowingAttackOrders)
                {
                    DesiredMovementState = MovementState.Idle;
                }
            }

            if (MovementState == DesiredMovementState)
            {
                return;
            }
            switch (DesiredMovementState)
            {
                case MovementState.Idle:
                    // Idle units drop one below their base avoidance priority when that base is
                    // above zero; otherwise the priority is left as it was.
                    if ((int)unit.unitStatsModifier.movementStat.avoidancePriority > 0)
                    {
                        unit.SetAvoidancePriority((int)unit.unitStatsModifier.movementStat.avoidancePriority - 1);
                    }
                    unit.StopSeeking();
                    unit.Velocity = Vector2Fixed.Zero;
                    MovementState = MovementState.Idle;
                    break;
                case MovementState.FollowingAttackOrders:
                    unit.SetAvoidancePriority((int)unit.unitStatsModifier.movementStat.avoidancePriority);
                    MovementState = MovementState.FollowingAttackOrders;
                    break;
                // Forced movement uses priority 1 and a velocity equal to the sum of all pushes,
                // with the speed cap set to that sum's length so walking speed does not limit the
                // push.
                case MovementState.ForcedMovement:
                    unit.SetAvoidancePriority(1);
                    unit.SetMove();
                    MovementState = MovementState.ForcedMovement;
                    unit.Velocity = Vector2Fixed.Zero;
                    for (int i = 0; i < forcedMovements.Count; i++)
                    {
                        unit.Velocity += forcedMovements[i].movementVector;
                    }
                    unit.MaxVelocityFixed = (int)unit.Velocity.Length;
                    break;
                // Immobilized zeroes the speed cap and stops seeking; the velocity itself is not
                // reset here.
                case MovementState.Immobilized:
                    unit.MaxVelocityFixed = 0;
                    unit.StopSeeking();
                    MovementState = MovementState.Immobilized;
                    break;
            }
		}
		
		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		public virtual void PreMove(Unit unit, long elapsedMilliseconds)
		{
		}
		
		/// <summary>
		/// Per-tick work for the current state; apart from the end of forced movement below, state
		/// changes happen in ApplyDesiredMovement.
		/// </summary>
		public virtual void Move(Unit unit, long elapsedMilliseconds)
		{
			// Common Per-Tick Functionality
			if (stopping)
				startStopDuration += elapsedMilliseconds;
			
			// The cap follows currentSpeed, clamped between 0 and the movement speed; the
			// ForcedMovement and Immobilized cases overwrite it later in this call.
			unit.MaxVelocityFixed = (int)IntExtensions.Clamp(currentSpeed, 0L, (int)unit.unitStatsModifier.movementStat.movementSpeed);
			
			switch (MovementState)
			{
				case MovementState.Idle:
					if (unit.unitVisualizer != null)
						(unit.unitVisualizer as IUnitMovementVisualizer).AnimateIdle();
					break;
					
				case MovementState.FollowingAttackOrders:
					// calculate if stuck, and reposition
					CheckApproachTracking(unit, elapsedMilliseconds);

					// Speed ramps only in this state; elsewhere currentSpeed keeps its last value,
					// except that forced movement zeroes it.
					UpdateCurrentSpeed(unit, elapsedMilliseconds);
					
					// animation of idle or run cycles
					if (unit.unitVisualizer != null)
					{
						if (currentSpeed <= 0)
							(unit.unitVisualizer as IUnitMovementVisualizer).AnimateIdle();
						else
							(unit.unitVisualizer as IUnitMovementVisualizer).AnimateRun();
					}
						
					break;
					
				case MovementState.ForcedMovement:
					currentSpeed = 0;
					targetSpeed = 0;
					unit.Velocity = Vector2Fixed.Zero;
					// Pushes are summed and aged together; an expired push still adds to this
					// tick's velocity, then is removed and the index stepped back so the next
					// entry is not skipped.
					for (int i = 0; i < forcedMovements.Count; i++ )
					{
						unit.Velocity += forcedMovements[i].movementVector;
						forcedMovements[i].remainingDuration -= elapsedMilliseconds;
						if (forcedMovements[i].remainingDuration <= 0)
						{
							//remove the movement
							forcedMovements.RemoveAt(i);
							i--;
						}
					}
					unit.MaxVelocityFixed = (int)unit.Velocity.Length;
					
					if (unit.unitVisualizer != null)
						(unit.unitVisualizer as IUnitMovementVisualizer).AnimateRun();
					
					// When the last push ends the unit returns to Idle unless immobilization was
					// requested, in which case it stays in ForcedMovement until
					// ApplyDesiredMovement switches it.
					if (forcedMovements.Count == 0 && DesiredMovementState != MovementState.Immobilized)
					{
						// Outside force which applied these movements has ended
						MovementState = MovementState.Idle;
                        DesiredMovementState = MovementState.Idle;
						unit.SetAvoidancePriority((int)unit.unitStatsModifier.movementStat.avoidancePriority);
						
						// check for approaching again if target is still present
						if (currentApproachTarget == null || !currentApproachTarget.Alive)
						{
							unit.StopSeeking();
							if (unit.unitVisualizer != null)
								(unit.unitVisualizer as IUnitMovementVisualizer).AnimateIdle();
						}
						else
						{
							// Both states are Idle now, so ApproachTarget accepts and requests
							// FollowingAttackOrders again; the target is unchanged, so tracking is
							// not restarted.
							ApproachTarget(unit, currentApproachTarget);
						}
					}
					break;
					
				case MovementState.Immobilized:
					unit.MaxVelocityFixed = 0;
					break;
			}
			
		}

		
		
		/// <summary>
		/// Sets target speed too, so there is no ramp until UpdateCurrentSpeed picks a new target
		/// speed.
		/// </summary>
		public void SetCurrentSpeed(Unit unit, int speed)
		{
			currentSpeed = speed;
			targetSpeed = speed;
		}

		/// <summary>
		/// Picks a target speed from the distance to the destination, then moves currentSpeed one
		/// step toward it.
		/// </summary>
		private void UpdateCurrentSpeed(Unit unit, long elapsedMilliseconds)
		{
			// acceleration, deceleration, and min-speed handling
			
			// determine speed
			int minSpeed = (int)((int)unit.unitStatsModifier.movementStat.movementSpeed * (int)unit.unitStatsModifier.movementStat.minimumMoveSpeed / 1000L);
			
			if (unit.SeekBehavior == GameUnit.SeekBehaviors.SeekOther || unit.SeekBehavior == GameUnit.SeekBehaviors.SeekPoint)
			{
				// The slow-down zone is the deceleration distance, widened by the attack range
				// when chasing a unit; a positive overrideDecelDistance replaces it entirely.
				long distTraveled = unit.unitStatsModifier.movementStat.decelerationDistance;
				if (unit.SeekBehavior == GameUnit.SeekBehaviors.SeekOther && unit.unitStatsModifier.attackStat != null)
				{
					distTraveled += unit.unitStatsModifier.attackStat.attackRange;
				}

				if (unit.unitStatsModifier.movementStat.overrideDecelDistance > 0)
				{
					distTraveled = unit.unitStatsModifier.movementStat.overrideDecelDistance;
				}
				
				// With overrideDeceleration set the unit keeps full speed all the way in.
				if (unit.distToDestination <= distTraveled && !overrideDeceleration)
				{
					// close to target, decelerate
					targetSpeed = minSpeed;	// DECELERATE to minSpeed
				}
				else
				{
					// far from target, accelerate to top speed
					targetSpeed = (int)unit.unitStatsModifier.movementStat.movementSpeed;
				}
			}
			// A retreating target is chased at full speed, even inside the slow-down zone.
			if ( unit.unitAttack.currentTarget != null)
			{
				if (unit.unitAttack.currentTarget.unitAttack.retreating == true)
				{
					targetSpeed = (int)unit.unitStatsModifier.movementStat.movementSpeed;
				}
			}
			
			if (currentSpeed < targetSpeed)
			{
				// ACCELERATE
				long acceleration = unit.unitStatsModifier.movementStat.movementSpeed * unit.unitStatsModifier.movementStat.accelerationRate / 1000;
				// The step is the per-mille rate of movement speed divided by the elapsed time,
				// which must be nonzero: speed 2000, rate 100 and a 50 ms tick add 200 / 50 = 4.
				currentSpeed += (int)(acceleration / elapsedMilliseconds);
				// An overshoot is kept and only floored at minSpeed; the clamp in Move still
				// limits the applied cap to the movement speed.
				if (currentSpeed > targetSpeed)
				{
					currentSpeed = (int)IntExtensions.Max(minSpeed, currentSpeed);
				}
			}
			else if (currentSpeed > targetSpeed)
			{
				// DECELERATE
				long deceleration = unit.unitStatsModifier.movementStat.movementSpeed * unit.unitStatsModifier.movementStat.decelerationRate / 1000;
				// Same step formula with decelerationRate, and an undershoot snaps to targetSpeed.
				currentSpeed -= (int)(deceleration / elapsedMilliseconds);
				if (currentSpeed < targetSpeed)
				{
					currentSpeed = targetSpeed;
				}
			}

		}
		
		/// <summary>
		/// Refused while forced or immobilized, whether current or requested. Cancels a pending
		/// stop, and restarts stuck tracking only when the target changes, so repeated calls for
		/// the same target keep the current window.
		/// </summary>
		public virtual bool ApproachTarget(Unit self, Unit target)
		{
			if (this.MovementState == MovementState.ForcedMovement || this.MovementState == MovementState.Immobilized)
				return false;
            if (DesiredMovementState == MovementState.ForcedMovement || DesiredMovementState == MovementState.Immobilized)
                return false;

            if (currentApproachTarget != target)
				StartApproachTracking(self);
			currentApproachTarget = target;
			
			DesiredMovementState = MovementState.FollowingAttackOrders;
			stopping = false;

			self.SetSeekOther(target, 100);
			
			return true;
		}
		
		/// <summary>
		/// Same gates as ApproachTarget; tracking restarts only when the seek point changes, and
		/// CheckApproachTracking looks for a stuck unit only while it seeks another unit.
		/// </summary>
		public virtual bool ApproachPosition(Unit self, Vector2Fixed position)
		{
			if (this.MovementState == MovementState.ForcedMovement || this.MovementState == MovementState.Immobilized)
				return false;
            if (DesiredMovementState == MovementState.ForcedMovement || DesiredMovementState == MovementState.Immobilized)
                return false;

			DesiredMovementState = MovementState.FollowingAttackOrders;
			stopping = false;

            if (self.GetSeekPoint() != position)
                StartApproachTracking(self);
			
			self.SetSeekPoint(position, 0);
			
			return true;
		}
		
		/// <summary>
		/// Opens a new stuck-detection window from the unit's current position and rotation, and
		/// ends any repositioning.
		/// </summary>
		protected void StartApproachTracking(Unit unit)
		{
			repositioning = false;
			currentApproachElapsedMilliseconds = 0;
			approachLastPosition = unit.Position;
			approachLastRotation = (long)unit.Rotation;
		}

        protected void CheckApproachTracking(Unit unit, long elapsedMilliseconds)
        {
            currentApproachElapsedMilliseconds += elapsedMilliseconds;
            if (repositioning)
            {
                // stay repositioning
                if (currentApproachElapsedMilliseconds >= unit.unitStatsModifier.unitStats.movementStat.repositioningDuration)
                {
                    // After repositioningDuration the unit goes back to chasing its target and a
                    // new tracking window opens.
                    unit.SetSeekOther(currentApproachTarget, 100);
                    StartApproachTracking(unit);
                    currentApproachElapsedMilliseconds -= unit.unitStatsModifier.unitStats.movementStat.repositioningDuration;
                }
            }
            else
            {
                // not repositioning, see if stuck and needs repositioning
                // only care about self-seeking type since direct control from player is a decision made with real knowledge, and control set by triggers / game events should all already have proper pathfinding that can't result in stucklocked positions
                if (unit.SeekBehavior != GameUnit.SeekBehaviors.SeekOther)
                    return;

                if (currentApproachTarget == null)
                    return;


                // Sampled once per stuckCheckInterval; stuck or not, the window then restarts from
                // the current position and rotation.
                if (currentApproachElapsedMilliseconds >= unit.unitStatsModifier.unitStats.movementStat.stuckCheckInterval)
                {
                    Vector2Fixed posOffset = unit.Position - approachLastPosition;
                    // Rotation values wrap at 360000; the absolute difference is folded into 0 to
                    // 180000, so 350000 becomes 10000.
                    long rotOffset = Math.Abs(unit.Rotation - approachLastRotation);

                    while (rotOffset > 360000)
                    {
                        rotOffset -= 360000;
                    }
                    if (rotOffset > 180000)
                    {
                        rotOffset = 360000 - rotOffset;
                    }

                    // Stuck means the squared distance moved is below stuckCheckDistance, so that
                    // stat is in squared units, and the turn is under 10000, a 36th of the 360000
                    // wrap.
                    if (posOffset.LengthSquared < unit.unitStatsModifier.unitStats.movementStat.stuckCheckDistance &&
                        rotOffset < 10 * 1000)
                    {
                        // stuck, need repositioning

                        Vector2Fixed targetToUnitVec = currentApproachTarget.Position - unit.Position;
                        // The two candidates are the unit's position plus the unit-to-target
                        // vector turned a quarter turn either way, at the full distance to the
                        // target.
                        Vector2Fixed leftOption = new Vector2Fixed(unit.Position.X + targetToUnitVec.Y, unit.Position.Y - targetToUnitVec.X);
                        Vector2Fixed rightOption = new Vector2Fixed(unit.Position.X - targetToUnitVec.Y, unit.Position.Y + targetToUnitVec.X);

                        // Picks the candidate whose X lies closer to zero.
                        if (Math.Abs(leftOption.X) < Math.Abs(rightOption.X))
                        {
                            unit.SetSeekPoint(leftOption, 0);
                        }
                        else
                        {
                            unit.SetSeekPoint(rightOption, 0);
                        }

                        repositioning = true;
                    }

                    currentApproachElapsedMilliseconds = 0;
                    approachLastPosition = unit.Position;
                    approachLastRotation = (long)unit.Rotation;
                }
            }
        }

		/// <summary>
		/// Refused while forced or immobilized. Requests Idle at once when there is no approach
		/// target, the unit is already idle, or the stop delay has already run; otherwise it starts
		/// the delay once, returns false, and ApplyDesiredMovement completes the stop later, so
		/// repeated calls do not restart the timer.
		/// </summary>
		public virtual bool Stop(Unit self) {
			if (MovementState == MovementState.ForcedMovement || MovementState == MovementState.Immobilized)
				return false;
            if (DesiredMovementState == MovementState.ForcedMovement || DesiredMovementState == MovementState.Immobilized)
                return false;

			if (currentApproachTarget == null || MovementState == MovementState.Idle || startStopDuration >= (int)self.unitStatsModifier.movementStat.stopMovementDuration)
			{
				stopping = false;
				DesiredMovementState = MovementState.Idle;
				return true;
			}
			
			if (!stopping)
			{
				stopping = true;
				startStopDuration = 0;
			}
			
			return false;
		}

		/// <summary>
		/// Interrupts the unit's attacks by default.
		/// </summary>
		public void ForceMovement(Unit unit, long movementDuration, Vector2Fixed movementVector)
		{
			ForceMovement(unit, movementDuration, movementVector, true);
		}

		/// <summary>
		/// Ignored for units without avoidance, dead units, and when immobilized or asked to be.
		/// Otherwise the push is queued and both states switch at once, so ApplyDesiredMovement
		/// sees no change and Move builds the velocity on the next tick; several pushes stack.
		/// </summary>
		public virtual void ForceMovement(Unit unit, long movementDuration, Vector2Fixed movementVector, bool interruptAttacks)
		{
			if (!unit.doAvoidance || !unit.Alive)
			{
				// Does not handle forced movement
				return;
			}
			
			if (MovementState == MovementState.Immobilized || DesiredMovementState == MovementState.Immobilized)
				return;


			ForcedMovementParameters forcedMovement = new ForcedMovementParameters();
			forcedMovement.remainingDuration = movementDuration;
			forcedMovement.movementVector = movementVector;
			forcedMovements.Add(forcedMovement);

			DesiredMovementState = MovementState.ForcedMovement;

			MovementState = MovementState.ForcedMovement;
			unit.SetAvoidancePriority(1);
			unit.SetMove();
			if (interruptAttacks)
			{
				unit.unitAttack.InterruptAttacks(unit);
			}

			if (unit.unitVisualizer != null)
				unit.unitVisualizer.HandleForcedMovement(movementDuration);
		}

		/// <summary>
		/// Drops all pending pushes; the state switch happens in ApplyDesiredMovement, and
		/// ForceMovement is refused until CancelImmobilized.
		/// </summary>
		public void SetImmobilized(Unit unit)
		{
			DesiredMovementState = MovementState.Immobilized;
			forcedMovements = new List<ForcedMovementParameters>();
		}

		/// <summary>
		/// Requests Idle; once the state is Idle, Move's per-tick clamp restores the speed cap.
		/// </summary>
		public void CancelImmobilized(Unit unit)
		{
			if (MovementState == MovementState.Immobilized || DesiredMovementState == MovementState.Immobilized)
				DesiredMovementState = MovementState.Idle;
		}

		/// <summary>
		/// One push: a velocity added each tick and the milliseconds it has left.
		/// </summary>
		private class ForcedMovementParameters
		{
			public  long remainingDuration;
			public Vector2Fixed movementVector;
		}
    }
}
