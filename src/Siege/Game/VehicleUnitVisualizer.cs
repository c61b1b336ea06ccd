/*
 * Adds vehicle behaviour to UnitVisualizer: a looping engine sound that switches between idle and
 * run clips, movement particles and track trails, per-team soldier materials and vehicle death
 * handling. AnimateRun and AnimateIdle drive PlayEngineAudio, which acts only when the idle state
 * changes, while Update calls TrackToggle every frame to stop effects and detach trails once the
 * vehicle passes the waterline. HandleDeath and RunDeathSequence stop audio and effects and either
 * remove the vehicle or hide its soldiers.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class VehicleUnitVisualizer : UnitVisualizer
    {
        public ParticleSystem[] moveEffects;
        public TrailRenderer[] trackTrails;
        public GameObject destroyedModel;
        public AudioClip engineIdleAudioClip;
        public AudioClip engineRunAudioClip;
        public MeshRenderer[] soldierMeshes;
        /// <summary>
        /// Indexed by TeamSide in Init, so it needs one material per team side.
        /// </summary>
        public Material[] soldierMaterials;

        protected AudioSource engineAudioSource;
        protected bool engineIdling;

        private VehicleMovement movement;

        public override void Init(Unit unit)
        {
            base.Init(unit);
            // Starting as idling means the first AnimateRun counts as a change and starts the run
            // clip and move effects.
            engineIdling = true;
            movement = unit.unitMovement as VehicleMovement;   //__NOTE__ Due to component references, this movement MUST assume the vehicle class, and this visualizer only gets created for vehicle class anyway.
            foreach (var soldierMesh in soldierMeshes)
            {
                soldierMesh.sharedMaterial = soldierMaterials[TeamSide];
            }
        }

        protected override void Update()
        {
            base.Update();
            TrackToggle();
        }

        public override void AnimateRun()
        {
            PlayEngineAudio(false);

            base.AnimateRun();
        }

        public override void AnimateIdle()
        {
            PlayEngineAudio(true);

            base.AnimateIdle();
        }

        public override void HandleDeath()
        {
            // A vehicle that dies with life remaining is removed at once; one at zero life hides
            // its soldier meshes and continues through the base death handling.
            if (unit.unitLife.currentLifeFraction > 0)
            {
                // destroy vehicle
                if (teamRenderer.material != baseMaterial)
                {
                    // Renderer.material returns an instanced copy in Unity, so that copy is
                    // destroyed explicitly when it differs from the shared base material.
                    Destroy(teamRenderer.material);
                }
                Destroy(gameObject);
            }
            else
            {
                // eject soldier
                foreach (var soldierMesh in soldierMeshes)
                {
                    soldierMesh.enabled = false;
                }
                base.HandleDeath();
            }
        }

        public override void RunDeathSequence()
        {
            if (engineAudioSource != null)
            {
                engineAudioSource.Stop();
            }
            StopMoveEffects();

            // When a wrecked model is assigned, it replaces the team-colored renderer for the rest
            // of the death sequence.
            if (destroyedModel != null)
            {
                destroyedModel.SetActive(true);
                teamRenderer.gameObject.SetActive(false);
            }

            base.RunDeathSequence();
        }

        protected void PlayEngineAudio(bool idle)
        {
            if (!unit.Alive)
            {
                return;
            }

            // The looping source is looked up from AudioCleanUp on demand and kept once found.
            if (engineAudioSource == null)
            {
                var audioCleanUp = GetComponent<AudioCleanUp>();
                if (audioCleanUp != null)
                {
                    engineAudioSource = audioCleanUp.loopingSource;
                }
            }

            // Audio source may be null if the end battle came quicker then this visualizer can Init
            if (engineAudioSource == null)
            {
                return;
            }

            // Only transitions act: repeated idle or run calls leave the current clip playing
            // instead of restarting it.
            if (idle && !engineIdling)
            {
                StopMoveEffects();
                engineAudioSource.clip = engineIdleAudioClip;
                engineAudioSource.Play();
                engineIdling = true;
            }
            else if (!idle && engineIdling)
            {
                PlayMoveEffects();
                engineAudioSource.clip = engineRunAudioClip;
                engineAudioSource.Play();
                engineIdling = false;
            }
        }

        protected void PlayMoveEffects()
        {
            //Make sure the tanks in the water do not produce any smoke particles
            if (WaterlineManager.instance != null)
            {
                // A z position greater than tankTreadsWaterline counts as in the water.
                if (transform.position.z > WaterlineManager.instance.tankTreadsWaterline) { return; }
            }

            for (int i = 0; i < moveEffects.Length; i++)
            {
                // Calling Play only on stopped systems keeps running ones from restarting on each
                // call.
                if (!moveEffects[i].isPlaying)
                {
                    moveEffects[i].Play();
                }
            }
        }

        protected void StopMoveEffects()
        {
            for (int i = 0; i < moveEffects.Length; i++)
            {
                moveEffects[i].Stop();
            }
        }

        public override void PlayCelebration(bool winner)
        {
            if (engineAudioSource != null)
            {
                engineAudioSource.Stop();
            }
            base.PlayCelebration(winner);
        }

        protected void TrackToggle()
        {
            if (WaterlineManager.instance != null)
            {
                // Each frame in the water, effects stop and every enabled trail is detached: the
                // old renderer is unparented with autodestruct so its trail stays in place and its
                // object is destroyed once the trail fades, and a cleared, disabled clone takes
                // its slot under the same parent and pose.
                if (transform.position.z > WaterlineManager.instance.tankTreadsWaterline)
                {
                    StopMoveEffects();
                    for (int i = 0; i < trackTrails.Length; i++)
                    {
                        if (trackTrails[i].enabled)
                        {
                            //Duplicates trail renderer
                            var pslClone = Instantiate(trackTrails[i]);
                            pslClone.transform.SetParent(trackTrails[i].transform.parent);
                            pslClone.transform.localPosition = trackTrails[i].transform.localPosition;
                            pslClone.transform.localRotation = trackTrails[i].transform.localRotation;
                            pslClone.Clear();
                            pslClone.name = trackTrails[i].name;
                            trackTrails[i].autodestruct = true;
                            trackTrails[i].transform.parent = null;

                            //Stores clone
                            trackTrails[i] = pslClone;

                            trackTrails[i].enabled = false;
                        }
                    }
                }
                else
                {
                    // Only the next line depends on engineIdling; the trail loop below runs on
                    // every frame out of the water, re-enabling clones disabled while in it.
                    if (!engineIdling)
                  PlayMoveEffects();
                  
                  foreach (var pmod in trackTrails){
                    if(!pmod.enabled){
                      pmod.enabled = true;
                    }
                  }
                }
            }
        }
    }
}
