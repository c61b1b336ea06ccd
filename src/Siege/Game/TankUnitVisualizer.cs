/*
 * Drives a tank's turret on the visual side. The attack callbacks set an aim point and a tracking
 * flag. Each LateUpdate then slerps the turret's local rotation toward one of three aims: the
 * target, the turret's own heading during a reset cooldown after a hit, or the hull's forward once
 * that cooldown runs out. On a hit, the turret's yaw is written into an animator float before the
 * attack animation plays. While the engine is not idling, the tank periodically hits small
 * destructibles around it. On death it may detach the turret model as a physics body, push it with
 * an explosion force and remove it after a lifetime.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game {
	public class TankUnitVisualizer : VehicleUnitVisualizer {

		public Transform turretTransform;
		public float turretTurnSpeed;
		public float turretResetTime;

		/// <summary>
		/// Static, so every tank shares one hash. Each Init reassigns it, always with the same
		/// value.
		/// </summary>
		public static int animAttackDirHash { get; set; }

		public Transform destroyedTurret;

		public float turretDestChance;
		public float turretDestForce;
		public float turretDestRadius;
		public float turretDestLifetime;
		public ParticleSystem turretDestSmoke;

		public float destructibleHitTickRate;
		public float destructibleHitRadius;

		private Transform currentAimTarget;

		private Quaternion previousTurretRotation;
		private Vector3 previousAimPoint;

		private bool aimAtTarget;
		private float turretResetCooldown;

		private float currentHitTickTime = 0f;

		public override void Init (Unit unit) {
			base.Init (unit);

			// The starting rotation is the fallback that LateUpdate holds while the unit is dead
			// or paused.
			previousTurretRotation = turretTransform.localRotation;
			previousAimPoint = turretTransform.position + transform.forward;
			// Aim points are always flattened to turret height, so the turret only yaws.
			previousAimPoint.y = turretTransform.position.y;

			animAttackDirHash = Animator.StringToHash("AttackDirection");
		}

		public override void SetAttackSpeed (float newAttackSpeed) {
		}

		public override void AttackStarted (int attackIndex, IUnitVisualizer otherUnit) {
			currentAimTarget = (otherUnit as IUnityUnitVisualizer).transform;

			// Default aim is 4 units ahead of the hull. It is used when the other unit has no
			// transform.
			previousAimPoint = turretTransform.position + (transform.forward * 4f);
			if(currentAimTarget != null) {
				previousAimPoint = currentAimTarget.position;
			}
			previousAimPoint.y = turretTransform.position.y;
			aimAtTarget = true;
		}

		public override void AttackHitTarget (int attackIndex, IUnitVisualizer otherUnit) {
			// After a hit, the turret holds its heading for turretResetTime seconds before
			// LateUpdate swings it back to the hull's forward.
			turretResetCooldown = turretResetTime;
			aimAtTarget = false;

			float targetAngle = turretTransform.localEulerAngles.y;
			if(targetAngle < 0f) {
				targetAngle += 360f;
			}

			// Yaw is mapped to 0..1 for the animator, e.g. 90 degrees gives 0.25 and 270 gives
			// 0.75.
			modelAnimator.SetFloat(animAttackDirHash, Mathf.Clamp01(targetAngle / 360f));

			AnimateAttack(attackIndex, otherUnit);

			// The base hit handling runs after the direction float is set, so the attack animation
			// reads the current yaw.
			base.AttackHitTarget (attackIndex, otherUnit);
		}

		public override void AttackInterrupted(int attackIndex) {
			currentAimTarget = null;
			aimAtTarget = false;
		}

		private void LateUpdate () {
			if(unit != null && unit.Alive && animPauseStack <= 0) {
				Vector3 targetPos = previousAimPoint;

				Unit currentTarget = unit.unitAttack.currentTarget;

				// Tracking continues only while the flag is set, the attack target is alive and
				// its transform exists. Otherwise the flag is cleared and stays off until the next
				// AttackStarted.
				if(aimAtTarget && currentTarget != null && currentTarget.Alive && currentAimTarget != null) {
					targetPos = currentAimTarget.position;
				} else {
					aimAtTarget = false;
					if(turretResetCooldown > 0f) {
						turretResetCooldown -= Time.deltaTime;
						// A point just in front of the turret keeps its current heading while the
						// cooldown counts down.
						targetPos = turretTransform.position + turretTransform.forward;
					} else {
						targetPos = transform.position + transform.forward;
					}
				}

				targetPos.y = turretTransform.position.y;

				Color rayColor = unit.playerIndex == 0 ? Color.red : Color.blue;

				Debug.DrawLine(turretTransform.position, targetPos, rayColor);

				Quaternion targetRotation = turretTransform.localRotation;
				// LookAt snaps the turret onto the target. The slerp from the saved rotation then
				// keeps only a fraction t = deltaTime * turretTurnSpeed of that turn. For example,
				// a speed of 5 at 60 fps gives t of about 0.083, so roughly 8% of the remaining
				// angle is covered per frame.
				turretTransform.LookAt(targetPos);
				turretTransform.localRotation = Quaternion.Slerp(targetRotation, turretTransform.localRotation, Time.deltaTime * turretTurnSpeed);

				previousTurretRotation = turretTransform.localRotation;
				previousAimPoint = targetPos;
			} else {
				// While dead or paused, the turret is pinned to the last computed rotation every
				// frame.
				turretTransform.localRotation = previousTurretRotation;
			}

			if(!engineIdling && destructibleHitRadius > 0f) {
				currentHitTickTime += Time.deltaTime;

				// When the accumulated time reaches the tick rate, the timer resets to zero and
				// any overshoot is dropped. A radius of zero disables these hits entirely.
				if(currentHitTickTime >= destructibleHitTickRate) {
					currentHitTickTime = 0f;
					DestructionManager.instance.HitSmallDestructibles(transform.position, destructibleHitRadius);
				}
			}
		}

		public override void RunDeathSequence () {
			if(destroyedTurret != null) {
				// The wreck copies the live turret's yaw onto its local z axis.
				destroyedTurret.localEulerAngles = new Vector3(0f, 0f, turretTransform.localEulerAngles.y);

				// turretDestChance is a probability in 0..1, e.g. 0.3 launches the turret in about
				// 30% of deaths.
				if(Random.Range(0f, 1f) < turretDestChance) {
					Rigidbody turretBody = destroyedTurret.GetComponent<Rigidbody>();

					if(turretBody != null) {
						// Unparenting lets the turret body fly free of the hull.
						destroyedTurret.parent = null;
						turretBody.isKinematic = false;
						turretBody.detectCollisions = true;
						turretBody.useGravity = true;

						// The explosion centre is a random ground point within turretDestRadius of
						// the tank. That same radius sets the force falloff.
						Vector2 offset = Random.insideUnitCircle * turretDestRadius;
						Vector3 center = transform.position + new Vector3(offset.x, 0f, offset.y);
						turretBody.AddExplosionForce(turretDestForce, center, turretDestRadius);

						turretDestSmoke.Play();

						// A SinkAfterDelay component is preferred; otherwise the turret is simply
						// destroyed after its lifetime.
						SinkAfterDelay turretSink = destroyedTurret.GetComponent<SinkAfterDelay>();
						if(turretSink != null) {
							turretSink.BeginSinkAfterDelay(turretDestLifetime);
						} else {
							Object.Destroy(destroyedTurret.gameObject, turretDestLifetime);
						}
					}
				}
			}
			// The base death sequence runs whether or not the turret was launched.
			base.RunDeathSequence ();
		}
	}
}
