/*
 * Renders a pooled projectile. ProjectileLaunched records the start and target offsets and the
 * pierce settings from the simulated Projectile. Update then moves the object along either a
 * quadratic arc or a straight path whose height blends from launcher to target. ApplyHitEffect
 * spawns impact effects, then either ends the main effect or first runs a pierce along a line.
 * DestroyVisualizer disables the object after a delay, and OnDisable returns it to the factory's
 * per-player, per-source-unit available pool. OnEnable reactivates parts hidden on explosion, so
 * the same object can be reused.
 */
using Dalvodor.Siege.Game;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dalvodor.Siege.Game
{
    public class ProjectileVisualizer : MonoBehaviour, IProjectileVisualizer
    {
        /// <summary>
        /// A camera shake is only requested when x is above 0; all three components are then passed
        /// to SiegeCameraControl.ShakeCameras.
        /// </summary>
        public Vector3 camShakeOnExplode;
        public ProjectileVisualizerFactory factory;
        /// <summary>
        /// Together with sourceUnitId, this picks the factory pool that OnDisable returns this
        /// instance to; only 0 and 1 are handled.
        /// </summary>
        public int playerIndex;
        public int sourceUnitId;
        public bool ignoreTargetOffsetY;
        public GameObject[] deactivateOnExplode;
        public bool isParabolic;
        public float arcHeight = 0.5f;
        public AnimationCurve arcCurve = AnimationCurve.Linear(0,0,1,1);
        public float destroyDelay = 1.0f;

        [FormerlySerializedAs("part")]
        public ParticleSystem placedParticleSystem;
        public float placedParticleSystemDuration = 2f;

        public ParticleSystem mainEffect;
        public ParticleSystem hitEffect;
        public AudioClip[] audioClipOnExplode;
        public AudioSource audioSource;

        public Projectile projectile;

        private LineRenderer[] lineRenderers;
        private TrailRenderer[] trailRenderers;
        private Vector3 startPosition;
        private Vector3 startOffset;
        private Vector3 targetOffset;

        private Vector3 pierceDestination;
        private float pierceDuration;

        private float currentClipLength;
        private float clipStartTime;

        public void ProjectileLaunched()
        {
            // Reattaches an audio source left unparented by an earlier explosion, so it follows
            // this projectile again.
            if (audioSource != null && audioSource.transform.parent == null)
            {
                audioSource.transform.parent = this.transform;
                audioSource.transform.localPosition = Vector3.zero;
            }

            IProjectileUnitVisualizer unitVisualizer = projectile.sourceUnit.unitVisualizer as IProjectileUnitVisualizer;
            if (unitVisualizer != null)
            {
                // The launcher's offset for this damage index is added to the launch position. Its
                // y value is also the height the straight path starts from.
                startOffset = unitVisualizer.GetProjectileOffset(projectile.damageIndex);
            }
            else
            {
                startOffset = Vector3.zero;
            }
            startPosition = projectile.Position.ToVector3();

            IProjectileUnitVisualizer targetVisualizer = projectile.targetUnit.unitVisualizer as IProjectileUnitVisualizer;
            if (targetVisualizer != null)
            {
                targetOffset = targetVisualizer.GetProjectileTargetOffset();
                // With ignoreTargetOffsetY set, the path ends at the target's base height.
                if (ignoreTargetOffsetY)
                {
                    targetOffset = new Vector3(targetOffset.x, 0, targetOffset.z);
                }
            }
            else
            {
                targetOffset = Vector3.zero;
            }

            SplashLineDamageStatModifier lineModifier = projectile.sourceUnit.unitStatsModifier.damageStat as SplashLineDamageStatModifier;
            if (lineModifier != null)
            {
                // Line length and velocity are divided by 1000. For example, a length of 3000 and
                // a velocity of 6000 give a 3-unit pierce lasting 0.5 s.
                float pierceLength = lineModifier.lineLength / 1000.0f;

                // Be sure that the particle system is set to not play on awake and to be in 
                // world space and not local space.
                pierceDestination = new Vector3(0, 0, pierceLength);

                pierceDuration = pierceLength / (projectile.velocity / 1000.0f);
            }

            SetRenderersEnabled(true);

            // The visual starts at the simulation launch point plus the launcher's offset.
            transform.position = startPosition + startOffset;
        }

        private void SetRenderersEnabled(bool enable)
        {
            // Since this object is repeatedly used, we have to take a little extra care to re-enable the Line and Trail renderers.
            for (int i = 0; i < lineRenderers.Length; i++)
            {
                lineRenderers[i].enabled = enable;
            }

            for (int i = 0; i < trailRenderers.Length; i++)
            {
                trailRenderers[i].enabled = enable;
                if (enable)
                {
                    // Clearing drops the points recorded during the previous flight.
                    trailRenderers[i].Clear();
                }
            }
        }

        private void Awake()
        {
            lineRenderers = this.GetComponentsInChildren<LineRenderer>();
            trailRenderers = this.GetComponentsInChildren<TrailRenderer>();

            // Trails stay off until ProjectileLaunched enables them; line renderers are not
            // touched here.
            for (int i = 0; i < trailRenderers.Length; i++)
            {
                trailRenderers[i].enabled = false;
            }
        }   

        private void Update()
        {
            // Until a Projectile is assigned, there is nothing to follow.
            if(projectile == null)
                return;

            if (isParabolic)
            {
                Vector3 endPosition = projectile.targetPosition.ToVector3();
                // Tracking projectiles aim at the target's interpolated position plus its target
                // offset; others aim at the fixed target position.
                if (projectile.trackTargetUnit)
                {
                    endPosition = GameCoordinator.instance.GetInterpolatedUnitPosition(projectile.targetUnit);
                    endPosition += targetOffset;
                }

                float arcDistance = Vector3.Distance(startPosition, endPosition);

                // Progress is the distance the interpolated simulation position has covered
                // divided by the start-to-end distance, so 4 of 10 units gives 0.4. The value is
                // not clamped.
                float t = Vector3.Distance(startPosition, GameCoordinator.instance.GetInterpolatedProjectilePosition(projectile)) / arcDistance;
                
                // The control point sits midway between the offset start and the end, raised by
                // arcHeight times the distance. A 10-unit shot with the default 0.5 raises it 5
                // units.
                Vector3 arcPosition = (startPosition + startOffset + endPosition) * 0.5f;
                arcPosition += Vector3.up * (arcDistance * arcHeight);

                // arcCurve reshapes the progress; the linear default leaves it unchanged.
                t = arcCurve.Evaluate(t);
                Vector3 currentPoint = GetQuadraticCoordinates(t, startPosition + startOffset, arcPosition, endPosition);
                // The object only turns and moves when the point changed, facing the new point
                // before stepping onto it.
                if (currentPoint != transform.position)
                {
                    transform.LookAt(currentPoint);
                    transform.position = currentPoint;
                }
            }
            else
            {
                Vector3 desiredPosition = GameCoordinator.instance.GetInterpolatedProjectilePosition(projectile);
                Vector3 endPosition = projectile.targetPosition.ToVector3();
                if(projectile.trackTargetUnit)
                {
                    endPosition = GameCoordinator.instance.GetInterpolatedUnitPosition(projectile.targetUnit);
                }

                float distanceDelta = Vector3.Distance(startPosition, endPosition);
                // This uses the same distance ratio as the arc path, but the end point has no
                // target offset added.
                float t = Vector3.Distance(startPosition, desiredPosition) / distanceDelta;

                //startOffset.y corresponds to the projectile's current height and targetOffset.y corresponds to the target's height.
                // the lerp during the duration of the projectile allows for a smooth transition from the start to end position rather than mid flight start/end points.
                desiredPosition = new Vector3(
                    desiredPosition.x, 
                    Mathf.Lerp(startOffset.y, targetOffset.y, t), 
                    desiredPosition.z);

                if (desiredPosition != transform.position)
                {
                    transform.LookAt(desiredPosition);
                    transform.position = desiredPosition;
                }
            }
        }


        public void OnEnable()
        {
            // Undoes the deactivation done by EndMainEffect on the previous use, since pooled
            // instances are re-enabled.
            for (int i = 0; i < deactivateOnExplode.Length; i++)
            {
                if (null != deactivateOnExplode[i])
                {
                    deactivateOnExplode[i].SetActive(true);
                }
            }

            if (mainEffect != null)
            {
                mainEffect.Play();
            }
        }

        public void OnDisable()
        {
            // Stops a pierce or delayed-disable coroutine still running here. The audio reattach
            // coroutine runs on AudioManager and is not affected.
            StopAllCoroutines();

            // Moves this instance from the unavailable list to the available list for its player
            // and source unit. It is not returned if its player index is neither 0 nor 1, or if
            // the pool has no available entry for its source unit.
            if (playerIndex == 0)
            {
                if (factory.unavailablePoolP0.ContainsKey(sourceUnitId) && factory.unavailablePoolP0[sourceUnitId].Contains(this))
                {
                    factory.unavailablePoolP0[sourceUnitId].Remove(this);
                }

                if (factory.availablePoolP0.ContainsKey(sourceUnitId))
                {
                    factory.availablePoolP0[sourceUnitId].Add(this);
                }
            }
            else if (playerIndex == 1)
            {
                if (factory.unavailablePoolP1.ContainsKey(sourceUnitId) && factory.unavailablePoolP1[sourceUnitId].Contains(this))
                {
                    factory.unavailablePoolP1[sourceUnitId].Remove(this);
                }

                if (factory.availablePoolP1.ContainsKey(sourceUnitId))
                {
                    factory.availablePoolP1[sourceUnitId].Add(this);
                }
            }
        }

        private System.Collections.IEnumerator DisableInSeconds(float seconds)
        {
            yield return new WaitForSeconds(seconds);

            AudioCleanUp audioCleanup = GetComponent<AudioCleanUp>();
            // When explosion audio is still playing and AudioCleanUp's shouldIgnoreDestruction is
            // set, the audio object is unparented so deactivation doesn't stop it. It is
            // reattached after the clip's remaining time.
            if (audioCleanup != null && audioSource != null && audioCleanup.shouldIgnoreDestruction && audioSource.isPlaying)
            {
                // Remaining clip time is measured in real time, so a 2 s clip started 1.5 s ago
                // gives 0.5 s. The result is clamped between 0 and the clip length.
                float delay = Mathf.Clamp(currentClipLength - (Time.realtimeSinceStartup - clipStartTime), 0, currentClipLength);
                 
                audioSource.transform.parent = null;
                // This runs on AudioManager because this object's coroutines stop when it is
                // deactivated below.
                AudioManager.instance.StartCoroutine(DetachAudioForSeconds(delay));
            }

            SetRenderersEnabled(false);

            if (mainEffect != null)
            {
                mainEffect.transform.localPosition = Vector3.zero;
            }

            // Deactivation triggers OnDisable, which returns this instance to its pool.
            this.gameObject.SetActive(false);
        }

        private Vector3 GetQuadraticCoordinates(float t, Vector3 startPosition, Vector3 arcPosition, Vector3 endPosition)
        {
            // Quadratic Bezier: t=0 gives the start and t=1 the end. At t=0.5 it gives a quarter
            // of each end plus half the control point.
            return Mathf.Pow(1 - t, 2) * startPosition + 2 * t * (1 - t) * arcPosition + Mathf.Pow(t, 2) * endPosition;
        }

        public void ApplyHitEffect()
        {
            if (placedParticleSystem != null)
            {
                // Effects are placed at ground level of the target.
                var part = GameObject.Instantiate(placedParticleSystem, transform.position, placedParticleSystem.transform.rotation);
                // The height is fixed at 0.33, whatever height the hit happened at.
                part.transform.position = new Vector3(part.transform.position.x, 0.33f, part.transform.position.z);

                // A positive Projectile duration, in milliseconds, overrides the inspector value
                // and stays on this pooled instance for later uses.
                if (projectile.placedParticleSystemDuration > 0)
                {
                    // We have a server-delivered particle system duration.
                    this.placedParticleSystemDuration = projectile.placedParticleSystemDuration / 1000.0f;
                }

                float destroyDuration = placedParticleSystemDuration;
                ParticleStopAfterDelay stopAfterDelay = part.GetComponent<ParticleStopAfterDelay>();
                if (stopAfterDelay != null)
                {
                    stopAfterDelay.SetStopDelay(placedParticleSystemDuration);

                    ParticleSystem.MainModule main = part.main;

                    // With a stop delay, the object lives for the delay plus the particle system's
                    // main duration; a 2 s delay and a 1.5 s duration give 3.5 s.
                    destroyDuration = placedParticleSystemDuration + main.duration;
                }

                GameObject.Destroy(part.gameObject, destroyDuration);
            }

            if (hitEffect != null)
            {
                hitEffect.Play();
            }

            // Piercing shots slide the main effect along the line first and end it afterwards;
            // other shots end it now.
            if (pierceDuration > 0)
            {
                StartCoroutine(DoPiercing());
            }
            else
            {
                EndMainEffect();
            }

        }

        private void EndMainEffect()
        { 
            if (mainEffect != null)
            {
                mainEffect.Stop();
            }

            if (camShakeOnExplode.x > 0)
            {
                SiegeCameraControl.ShakeCameras(camShakeOnExplode.x, camShakeOnExplode.y, camShakeOnExplode.z);
            }

            for (int i = 0; i < deactivateOnExplode.Length; i++)
            {
                if (null != deactivateOnExplode[i])
                {
                    deactivateOnExplode[i].SetActive(false);
                }
            }

            if (audioClipOnExplode.Length > 0 && audioSource != null)
            {
                // Random.Range with ints excludes the upper bound, so every clip index can be
                // picked.
                AudioClip clip = audioClipOnExplode[Random.Range(0, audioClipOnExplode.Length)];
                // The length and real start time let DisableInSeconds work out how long detached
                // audio must keep playing.
                currentClipLength = clip.length;
                clipStartTime = Time.realtimeSinceStartup;
                AudioManager.instance.Play3DAudio(audioSource, clip);
            }
        }

        private System.Collections.IEnumerator DetachAudioForSeconds(float seconds)
        {
            // A real-time wait matches the realtimeSinceStartup timing used to compute the delay.
            yield return new WaitForSecondsRealtime(seconds);

            audioSource.transform.parent = this.transform;
            audioSource.transform.localPosition = Vector3.zero;
        }
        
        private System.Collections.IEnumerator DoPiercing()
        {
            // The main effect slides along its local z axis from this object's origin to
            // pierceDestination over pierceDuration.
            mainEffect.transform.localPosition = Vector3.zero;
            float progress = 0;

            while (progress <= pierceDuration)
            {
                progress += Time.deltaTime;
                float t = Mathf.Clamp01(progress / pierceDuration);

                mainEffect.transform.localPosition = Vector3.Lerp(Vector3.zero, pierceDestination, t);

                yield return null;
            }

            EndMainEffect();
        }

        public void DestroyVisualizer()
        {
            // Pierce time is added so the object is not disabled mid-pierce; a 1 s delay and a 0.5
            // s pierce disable it after 1.5 s.
            StartCoroutine(DisableInSeconds(destroyDelay + pierceDuration) );
        }
    }
}
