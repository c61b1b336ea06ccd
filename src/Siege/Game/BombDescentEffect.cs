/*
 * Animates a bomb child falling from its authored local position to this object's origin over
 * bombFallDuration seconds, then plays the impact. On impact it hides the mesh, stops the trail
 * particles, plays the impact particles, spawns a decal, hits small destructibles, shakes the
 * cameras and plays the impact sound. Start rescales the timing values by the match game speed
 * before it launches DropBomb. A caller that sets bombFallDuration must therefore do so before
 * Start runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class BombDescentEffect : MonoBehaviour
    {
        public Transform bombTransform;
        public MeshRenderer bombMesh;
        public TrailRenderer bombTrail;
        public ParticleSystem bombTrailEffect;
        public AnimationCurve rotationCurve;
        public bool lookAtDestination;

        public ParticleSystem impactEffect;
        public float cameraShakeDuration;
        public float cameraShakeSpeed;
        public float cameraShakeMagnitude;
        public float destructibleHitRadius;
        public AudioClip hitImpactAudioClip;

        public float bombFallDuration = 1.0f;
        /// <summary>
        /// The default of 1 keeps the authored timings when no ruleset can be reached.
        /// </summary>
        private float gameSpeedMultiplier = 1.0f;

        Vector3 bombStartPos;
        Quaternion bombStartRot;
        Quaternion bombEndRot;

        DecalSpawner decalSpawner;

        void Start()
        {
            if (GameCoordinator.instance != null && GameCoordinator.instance.gameSimulationContext != null && GameCoordinator.instance.gameSimulationContext.ruleset != null)
            {
                // The ruleset value is divided by 1000, so 2000 gives 2.0. That halves
                // bombFallDuration and cameraShakeDuration and doubles cameraShakeSpeed below.
                gameSpeedMultiplier = GameCoordinator.instance.gameSimulationContext.ruleset.MatchRuleset.GameSpeedMultiplier / 1000.0f;
            }

            bombFallDuration = bombFallDuration / gameSpeedMultiplier;
            cameraShakeDuration = cameraShakeDuration / gameSpeedMultiplier;
            cameraShakeSpeed = cameraShakeSpeed * gameSpeedMultiplier;

            bombStartPos = this.bombTransform.localPosition;
            bombStartRot = this.bombTransform.rotation;
            // This end rotation is used only when lookAtDestination is off; rotationCurve shapes
            // how quickly the slerp reaches it.
            bombEndRot = Quaternion.Euler(90f, 270f, 0f);

            decalSpawner = this.GetComponent<DecalSpawner>();

            StartCoroutine(DropBomb());
        }

        IEnumerator DropBomb()
        {
            float fallProgress = 0f;
            while (fallProgress <= bombFallDuration)
            {
                fallProgress += Time.deltaTime;
                float t = fallProgress / bombFallDuration;

                if (lookAtDestination)
                {
                    this.bombTransform.LookAt(this.transform.position);
                }
                else
                {
                    this.bombTransform.rotation = Quaternion.Slerp(bombStartRot, bombEndRot, rotationCurve.Evaluate(t));
                }

                // Vector3.Lerp clamps t, so a last frame with t slightly above 1 still lands
                // exactly on the origin.
                this.bombTransform.localPosition = Vector3.Lerp(bombStartPos, Vector3.zero, t);

                yield return null;
            }

            if (bombMesh != null)
            {
                bombMesh.enabled = false;
            }

            if (this.bombTrailEffect != null)
            {
                this.bombTrailEffect.Stop();
            }

            if (impactEffect != null)
            {
                impactEffect.Play();
            }

            // create decal
            if (decalSpawner != null)
            {
                decalSpawner.SpawnDecal();
            }

            if (destructibleHitRadius > 0f)
            {
                DestructionManager.instance.HitSmallDestructibles(this.transform.position, destructibleHitRadius);
            }

            SiegeCameraControl.ShakeCameras(cameraShakeDuration, cameraShakeSpeed, cameraShakeMagnitude);
            AudioManager.instance.PlayCardAudio(hitImpactAudioClip);
        }
    }
}
