/*
 * Starts and stops a configured set of particle systems, texture scrollers, trail emitters and
 * targeted line renderers as one effect. Play starts them at once, or after startDelay seconds
 * through a coroutine, and Start calls Play when playOnStart is set.
 */
using System.Collections;

using UnityEngine;

namespace Dalvodor.Siege.Game
{
		
	public class EffectPlayer : MonoBehaviour
	{
		public bool playOnStart;
		public float startDelay;
		
		public ParticleSystem[] particleSystems;
		public ScrollTexture[] textureScrollers;
		
		public TrailEmitter[] trailEmitters;
		
		public TargetedLineRenderer[] targetedLineRenderers;
		public Transform targetTransform;
		public float targetRadius;
		
		void Start()
		{
			if(this.playOnStart)
			{
				this.Play();
			}
		}
		
		public void Play()
		{
			// A zero or negative delay starts the effects within this call.
			if(this.startDelay > 0)
			{
				StartCoroutine(this.StartAfterDelay());
			}
			else
			{
				this.StartEffects();
			}
		}
		
		IEnumerator StartAfterDelay()
		{
			// WaitForSeconds counts scaled game time, so a time scale of 0 holds the start back.
			yield return new WaitForSeconds(this.startDelay);
			this.StartEffects();
		}
		
		void StartEffects()
		{
			// Each group may be null or empty; such groups are skipped.
			if(this.particleSystems != null && this.particleSystems.Length > 0)
			{
				for(int i = 0; i < this.particleSystems.Length; i++)
				{
					this.particleSystems[i].Play();
				}
			}
			
			if(this.textureScrollers != null && this.textureScrollers.Length > 0)
			{
				for(int i = 0; i < this.textureScrollers.Length; i++)
				{
					this.textureScrollers[i].Play();
				}
			}

			if(this.trailEmitters != null && this.trailEmitters.Length > 0)
			{
				for(int i = 0; i < this.trailEmitters.Length; i++)
				{
					this.trailEmitters[i].Play();
				}
			}
			
			if(this.targetedLineRenderers != null && this.targetedLineRenderers.Length > 0)
			{
				for(int i = 0; i < this.targetedLineRenderers.Length; i++)
				{
					// When a target is set, it overrides each renderer's target and sets the end
					// offset to targetRadius.
					if(this.targetTransform != null) {
						this.targetedLineRenderers[i].target = this.targetTransform;
						this.targetedLineRenderers[i].endPointOffset = this.targetRadius;
					}
					
					// Without a target, only renderers with a fixed end point play; the rest stay
					// idle.
					if(this.targetTransform != null || this.targetedLineRenderers[i].useFixedEndPoint)
					{
						this.targetedLineRenderers[i].Play();
					}
				}
			}
		}
		
		/// <summary>
		/// Stops the effects at once, acting on the same groups as StartEffects.
		/// </summary>
		public void Stop()
		{
			if(this.particleSystems != null && this.particleSystems.Length > 0)
			{
				for(int i = 0; i < this.particleSystems.Length; i++)
				{
					this.particleSystems[i].Stop();
				}
			}
			
			if(this.textureScrollers != null && this.textureScrollers.Length > 0)
			{
				for(int i = 0; i < this.textureScrollers.Length; i++)
				{
					this.textureScrollers[i].Stop();
				}
			}
			
			if(this.trailEmitters != null && this.trailEmitters.Length > 0)
			{
				for(int i = 0; i < this.trailEmitters.Length; i++)
				{
					this.trailEmitters[i].Stop();
				}
			}

			// Line renderers are stopped under the same condition they are started with.
			if(this.targetedLineRenderers != null && this.targetedLineRenderers.Length > 0)
			{
				for(int i = 0; i < this.targetedLineRenderers.Length; i++)
				{
					if(this.targetTransform != null || this.targetedLineRenderers[i].useFixedEndPoint)
					{
						this.targetedLineRenderers[i].Stop();
					}
				}
			}
		}
	}
}
