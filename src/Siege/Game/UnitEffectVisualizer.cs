/*
 * Presents a status effect on a unit. Init registers the effect with the unit's visualizer when it
 * should hide, recolor or re-material meshes. Init also fits particle shapes to the unit's skinned
 * mesh, scales and parents the effect to the unit, and starts the add particles. TickEffect
 * replays the tick particles. RemoveEffect unregisters, plays and stops the removal particles,
 * moves re-parented children back, detaches, and destroys the object after a delay. Subclasses may
 * choose the arrays and colors before calling this Init.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game {
	public class UnitEffectVisualizer : MonoBehaviour, IUnitEffectVisualizer {

		public Color meshColor = Color.white;
		public bool hideUnitMeshes;
		public bool pauseUnitAnimation;
		public bool changeUnitColor;
		public bool changeUnitMaterial;
		public bool useUnitTexture;
		public bool affectBuildingMeshes;
		public Material unitEffectMaterial;
		public ParticleSystem[] playOnAdd;
		public ParticleSystem[] playOnRemove;
		public ParticleSystem[] stopOnRemove;
		public ParticleSystem[] playOnTick;
		public Transform[] parentToEffectTransform;
		public float destroyVisualDelay;
		public float baseRadius = 1f;
		public float minScale = 1f;
		public float maxScale = 2.5f;
		protected IUnityUnitVisualizer unitV;
		/// <summary>
		/// True only when Init registered with the visualizer. RemoveEffect checks it so
		/// unregistering mirrors registering.
		/// </summary>
		private bool changeUnitVisualizer;

		public virtual void Init (Unit unit) {
			unitV = unit.unitVisualizer as IUnityUnitVisualizer;
			changeUnitVisualizer = hideUnitMeshes || changeUnitColor || changeUnitMaterial;

			// Building units skip mesh changes unless affectBuildingMeshes is set.
			if(!affectBuildingMeshes && (bool)unit.unitStatsModifier.lifeStat.isBuilding) {
				changeUnitVisualizer = false;
			}

			if( unitV != null && changeUnitVisualizer) {
				unitV.OnEffectVisualizerAdded(this);
			}

			// adjust ground splashes of particles to skinned mesh renderers
			ParticleSystem particles = this.GetComponent<ParticleSystem> ();
			if (particles != null) {
				
				ParticleSystem.ShapeModule particleShapeModule = particles.shape;
				// A skinned-mesh emitter is bound to the unit's team renderer. If that renderer
				// has no SkinnedMeshRenderer, the emitter falls back to a sphere the size of the
				// unit radius. The shape module writes straight through to the particle system.
				if (particleShapeModule.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer) {
				
					if( unitV != null && unitV.unitTeamRenderer != null ) {
						SkinnedMeshRenderer skinnedMeshRenderer = unitV.unitTeamRenderer.GetComponent<SkinnedMeshRenderer> ();
						if (skinnedMeshRenderer != null) {
							particleShapeModule.skinnedMeshRenderer = skinnedMeshRenderer;
						} else {
							particleShapeModule.shapeType = ParticleSystemShapeType.Sphere;
							particleShapeModule.radius = unitV.unitRadius;
						}
					}
				}
			}

			// resize effect visualizer and parent fx/particles to target unit
			if (unitV != null) {
				MonoBehaviour targetViz = unit.unitVisualizer as MonoBehaviour;
				if( null != targetViz) {

					float effectRadiusScaleFactor = 1f;
					// Size scales with unit radius, clamped, e.g. radius 3 over baseRadius 1 gives
					// 3, clamped to 2.5, while radius 0.5 is raised to 1.
					effectRadiusScaleFactor = unitV.unitRadius / baseRadius;

					transform.localScale = Vector3.one * Mathf.Clamp( effectRadiusScaleFactor, minScale, maxScale );
					transform.SetParent (targetViz.transform, true);
					transform.localPosition = Vector3.zero;
					// Zeroed local position and rotation put the effect at the unit visualizer's
					// origin.
					transform.localRotation = Quaternion.identity;

					// Listed children move to the unit's effect parent so they follow it.
					// RemoveEffect moves them back under this object.
					foreach( Transform childTransform in parentToEffectTransform ) {
						childTransform.position = unitV.effectParentTransform.position;
						childTransform.SetParent (unitV.effectParentTransform, true);
					}

				}
			}

			// Each add particle gets the same shape fitting as above before it plays.
			for(int i = 0; i < playOnAdd.Length; i++) {
				ParticleSystem.ShapeModule particleShapeModule = playOnAdd[i].shape;
				if (particleShapeModule.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer) {

					if( unitV != null && unitV.unitTeamRenderer != null ) {
						SkinnedMeshRenderer skinnedMeshRenderer = unitV.unitTeamRenderer.GetComponent<SkinnedMeshRenderer> ();
						if (skinnedMeshRenderer != null) {
							particleShapeModule.skinnedMeshRenderer = skinnedMeshRenderer;
						} else {
							particleShapeModule.shapeType = ParticleSystemShapeType.Sphere;
							particleShapeModule.radius = unitV.unitRadius;
						}
					}
				}

				playOnAdd[i].Play();
			}
		}

		public virtual void RemoveEffect () {
			if( unitV != null && changeUnitVisualizer) {
				unitV.OnEffectVisualizerRemoved(this);
			}

			for(int i = 0; i < playOnRemove.Length; i++) {
				playOnRemove[i].Play();
			}
			for(int i = 0; i < stopOnRemove.Length; i++) {
				if (stopOnRemove [i] != null) {
					stopOnRemove [i].Stop ();
				}
			}

			// Unity's overloaded equality makes this false once the component is destroyed, so a
			// repeated removal skips the teardown.
			if (this != null) {
				foreach( Transform childTransform in parentToEffectTransform ) {
					childTransform.SetParent (this.transform, true);
				}

				transform.SetParent (null, true);
				// The object lingers for destroyVisualDelay seconds so removal particles can
				// finish, while the component itself goes at once.
				Object.Destroy (this.gameObject, destroyVisualDelay);
				Object.Destroy (this);
			}
		}

		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		public virtual void UpdateEffect (Unit unit, long accumulatedMilliseconds) {
		}

		public virtual void TickEffect () {
			for(int i = 0; i < playOnTick.Length; i++) {
				playOnTick[i].Play();
			}
		}

		/// <summary>
		/// Empty hook; the aura subclass uses it to scale to a radius.
		/// </summary>
		public virtual void SetEffectParameter (long parameterValue) {
		}
	}
}
