/*
 * Animates a thrown grenade: it flies from its spawn point to a target, waits out a fuse while
 * flashing, then explodes and destroys its own game object. Initialize must run first. It caches
 * the team-colour renderers and their starting materials, records the mesh root's height, faces
 * the target and starts the MoveAndExplode coroutine, which runs all three phases.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class GrenadeVisualizer : MonoBehaviour
	{
		public AnimationCurve xzMoveCurve;
		public AnimationCurve yMoveCurve;
		public float moveHeightMax;
		public AnimationCurve scaleCurve;
		public float finalScale;
		public float flashDuration;
		public float flashDelay;
		public Transform meshRoot;
		public Transform rotateTransform;
		public RotateObject rotateComponent;
		public ParticleSystem fuseEffect;
		public ParticleSystem impactEffect;
		public ParticleSystem explodeEffect;
		public float[] impactEffectTimes;
		public Material[] flashMaterials;
		public GameObject[] teamColorMeshes;
		public GameObject[] disableOnImpact;
		public GameObject[] disableOnExplode;
		public AudioClip[] audioClipOnExplode;
		public AudioClip audioClipOnStart;
		public AudioSource audioSource;
		private float meshStartY;
		private float currentClipLength;
		private float clipStartTime;
		private float flashTime;
		private bool flashMaterialOn;
		private int currentImpactEffect;
		private MeshRenderer[] teamColorMeshRenderers;
		private Material[] defaultMaterials;
		private DecalSpawner decalSpawner;


		public GrenadeVisualizer()
		{
		}
		public void Initialize(float travelDuration, float fuseDuration, Vector3 targetPosition, int teamSide)
		{
			// Both caches follow teamColorMeshes index for index; flashMaterials is read with the
			// same index, so it needs at least as many entries.
			this.defaultMaterials = new Material[this.teamColorMeshes.Length];
			this.teamColorMeshRenderers = new MeshRenderer[this.teamColorMeshes.Length];
			for (int i = 0; i < this.teamColorMeshes.Length; i++)
			{
				this.teamColorMeshRenderers[i] = this.teamColorMeshes[i].GetComponent<MeshRenderer>();
				this.defaultMaterials[i] = this.teamColorMeshRenderers[i].sharedMaterial;
				// Only the mesh at index teamSide stays active; an index outside the array hides
				// every team mesh.
				this.teamColorMeshes[i].SetActive(i == teamSide);
			}
			this.decalSpawner = base.GetComponent<DecalSpawner>();
			this.meshStartY = this.meshRoot.localPosition.y;
			// Clearing drops trail points recorded before this flight.
			TrailRenderer componentInChildren = base.transform.GetComponentInChildren<TrailRenderer>();
			if (componentInChildren != null)
			{
				componentInChildren.Clear();
			}
			base.transform.LookAt(targetPosition);
			base.StartCoroutine(this.MoveAndExplode(travelDuration, fuseDuration, targetPosition));
		}
		private IEnumerator MoveAndExplode(float travelDuration, float fuseDuration, Vector3 targetPosition)
		{
			if (this.audioClipOnStart != null && this.audioSource != null)
			{
				AudioClip impactClip = this.audioClipOnStart;
				this.currentClipLength = impactClip.length;
				this.clipStartTime = Time.realtimeSinceStartup;
				AudioManager.instance.Play3DAudio(this.audioSource, impactClip);
			}
			float moveProgress = 0f;
			float fuseProgress = 0f;
			Vector3 startPosition = base.transform.position;
			// Both timers start together, so the fuse phase only gets the time left after landing.
			// With 1 s of travel and a 3 s fuse the grenade flashes for about 2 s, and a fuse no
			// longer than the travel makes it explode right after landing.
			while (moveProgress <= travelDuration)
			{
				moveProgress += Time.deltaTime;
				fuseProgress += Time.deltaTime;
				// Progress clamped to 0..1 feeds every curve. The horizontal curve moves the world
				// position, while the vertical curve only lifts the mesh root, whose local x and z
				// are reset to zero.
				float t = Mathf.Clamp01(moveProgress / travelDuration);
				base.transform.position = Vector3.Lerp(startPosition, targetPosition, this.xzMoveCurve.Evaluate(t));
				Vector3 zero = Vector3.zero;
				float t2 = this.yMoveCurve.Evaluate(t);
				zero.y = Mathf.Lerp(this.meshStartY, this.meshStartY + this.moveHeightMax, t2);
				this.meshRoot.localPosition = zero;
				float d = Mathf.Lerp(1f, this.finalScale, this.scaleCurve.Evaluate(t));
				this.meshRoot.localScale = Vector3.one * d;
				// Impact times use the same 0..1 progress. At most one fires per frame, and a
				// later entry is checked only after the earlier one has fired.
				if (this.currentImpactEffect < this.impactEffectTimes.Length && t >= this.impactEffectTimes[this.currentImpactEffect])
				{
					this.currentImpactEffect++;
					this.impactEffect.Play();
				}
				yield return null;
			}
			this.rotateComponent.enabled = false;
			this.rotateTransform.localEulerAngles = new Vector3(270f, 0f, 0f);
			this.flashMaterialOn = false;
			// Starting flashTime at flashDelay makes the first fuse frame switch to the flash
			// materials. After that, the flash stays on for flashDuration and off for flashDelay.
			this.flashTime = this.flashDelay;
			while (fuseProgress <= fuseDuration)
			{
				fuseProgress += Time.deltaTime;
				this.flashTime += Time.deltaTime;
				if (this.flashMaterialOn && this.flashTime >= this.flashDuration)
				{
					this.flashTime = 0f;
					for (int k = 0; k < this.teamColorMeshes.Length; k++)
					{
						this.teamColorMeshRenderers[k].sharedMaterial = this.defaultMaterials[k];
					}
					this.flashMaterialOn = false;
				}
				else if (!this.flashMaterialOn && this.flashTime >= this.flashDelay)
				{
					this.flashTime = 0f;
					for (int l = 0; l < this.teamColorMeshes.Length; l++)
					{
						this.teamColorMeshRenderers[l].sharedMaterial = this.flashMaterials[l];
					}
					this.flashMaterialOn = true;
				}
				yield return null;
			}
			this.fuseEffect.Stop();
			this.explodeEffect.Play();
			if (this.decalSpawner != null)
			{
				this.decalSpawner.SpawnDecal();
			}
			for (int i = 0; i < this.disableOnExplode.Length; i++)
			{
				this.disableOnExplode[i].SetActive(false);
			}
			if (this.audioClipOnExplode.Length > 0 && this.audioSource != null)
			{
				AudioClip audioClip = this.audioClipOnExplode[UnityEngine.Random.Range(0, this.audioClipOnExplode.Length)];
				this.currentClipLength = audioClip.length;
				this.clipStartTime = Time.realtimeSinceStartup;
				AudioManager.instance.Play3DAudio(this.audioSource, audioClip);
			}
			ParticleSystem.MainModule main = this.explodeEffect.main;
			// The object is kept for one explode-particle duration so the effect can play out
			// before destruction.
			yield return new WaitForSeconds(main.duration);
			UnityEngine.Object.Destroy(base.gameObject);
			yield break;
		}
	}
}
