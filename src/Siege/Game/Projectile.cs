/*
 * Moves a shot through the lockstep simulation and applies damage when it lands. Initialize aims
 * it, registers it with the simulation and creates its visual. On each tick, SimulationPreUpdate
 * saves the current position and re-aims at a live tracked target. SimulationUpdate then moves the
 * shot by velocity × elapsed / 1000, or snaps it onto the aim point and calls Arrive. Arrive
 * applies damage and asks for removal, and RemovedFromSimulation then destroys the visual. Losing
 * the target turns tracking off, so the shot finishes at the last aimed point.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A shot in flight. It moves at velocity (thousandths of a unit per second) toward its
    /// target, following the target while trackTargetUnit is set, and on arrival has the source
    /// unit's damage applied to the target with damageIndex. An untracked shot flies to a fixed
    /// point and hits only if the target is still there.
    /// </summary>
    public class Projectile : ILockstepSimulant
    {
        private GameSimulationContext gameSimulationContext;
        private IProjectileVisualizer visualizer;
        /// <summary>
        /// Holds offsetRadius, which is used both for the landing scatter and as the hit-test
        /// radius in Arrive.
        /// </summary>
        private long hitRadius;

        public Vector2Fixed Position;
        /// <summary>
        /// The position before this tick's move, saved in SimulationPreUpdate.
        /// </summary>
        public Vector2Fixed lastSimulationPosition;
        public Unit sourceUnit;
        public Unit targetUnit;
        public int damageIndex;
        public Vector2Fixed targetPosition;
        public bool trackTargetUnit;
        public long velocity;
        /// <summary>
        /// How long, in milliseconds, the visual left where the shot lands stays.
        /// </summary>
        public long placedParticleSystemDuration;

        public void Initialize(GameSimulationContext gameSimulationContext, int damageIndex, Unit sourceUnit, Unit targetUnit, long velocity, Vector2Fixed startPosition, bool trackTargetUnit, long offsetRadius)
        {
            this.gameSimulationContext = gameSimulationContext;
            this.damageIndex = damageIndex;
            this.sourceUnit = sourceUnit;
            this.targetUnit = targetUnit;
            this.velocity = velocity;
            this.trackTargetUnit = trackTargetUnit;
            Position = startPosition;
            lastSimulationPosition = startPosition;
            targetPosition = targetUnit.Position;
            hitRadius = offsetRadius;
            // The offset is drawn from the shared random system, so every peer gets the same
            // scatter. The distance is on [0, offsetRadius) and the angle is whole degrees on [0,
            // 360). The code divides the Trig results by 1000, treating them as thousandths.
            if (!trackTargetUnit && offsetRadius > 0)
            {
                int distance = gameSimulationContext.randomSystem.genrand_intToN((int)offsetRadius);
                int angle = gameSimulationContext.randomSystem.genrand_intToN(360);
                targetPosition += new Vector2Fixed(distance * (long)Trig.Sin(angle) / 1000L, distance * (long)Trig.Cos(angle) / 1000L);
            }
            gameSimulationContext.lockstepSimulation.AddSimulant(this);
            visualizer = gameSimulationContext.projectileVisualizerFactory.CreateVisualizer(sourceUnit.unitStatsModifier.unitStats.unitId, this);
            if (visualizer != null)
            {
                visualizer.ProjectileLaunched();
            }
        }

        public void SimulationPreUpdate(long elapsedMilliseconds)
        {
            lastSimulationPosition = Position;
            if (trackTargetUnit)
            {
                if (targetUnit.Alive)
                {
                    targetPosition = targetUnit.Position;
                }
                else
                {
                    // Once the target is dead, the aim stays where it was last seen, and Arrive
                    // switches to the radius test.
                    trackTargetUnit = false;
                }
            }
        }

        public void SimulationUpdate(long elapsedMilliseconds)
        {
            // Once Arrive has requested removal, the shot does not move or arrive a second time.
            if (gameSimulationContext.lockstepSimulation.SimulantPendingRemoval(this))
            {
                return;
            }
            // For example, velocity 2000 over 50 ms gives step 100. Integer division truncates the
            // result.
            long step = velocity * elapsedMilliseconds / 1000L;
            Vector2Fixed toTarget = targetPosition - Position;
            // Snapping when the remaining distance is within one step keeps the shot from
            // overshooting. A velocity of zero or less makes it land on its first update.
            if (velocity <= 0 || toTarget.Length <= step)
            {
                Position = targetPosition;
                Arrive();
                return;
            }
            Position += toTarget.Normalized * step;
        }

        public void SimulationPostUpdate(long elapsedMilliseconds)
        {
        }

        public void RemovedFromSimulation()
        {
            if (visualizer != null)
            {
                visualizer.DestroyVisualizer();
                visualizer = null;
            }
        }

        public void CleanupReferences(IList<ILockstepSimulant> others)
        {
            // Whenever targetUnit appears in others, tracking stops, so the target is no longer
            // followed.
            if (others.Contains(targetUnit))
            {
                trackTargetUnit = false;
            }
        }

        private void Arrive()
        {
            if (visualizer != null)
            {
                visualizer.ApplyHitEffect();
            }
            // A tracked shot always counts as a hit. An untracked one needs the target within
            // hitRadius of the landing point.
            bool targetHit = trackTargetUnit || SpatialPartition.ObjectInRadius(targetPosition, hitRadius, targetUnit);
            // The Alive check keeps an already dead target from being damaged.
            if (targetHit && targetUnit.Alive)
            {
                sourceUnit.unitDamage.ApplyDamage(damageIndex, sourceUnit, targetUnit);
            }
            gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
        }
    }
}
