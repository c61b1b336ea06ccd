/*
 * Drives a machine-gun nest's firing particles and looping gun sound, which start on each attack.
 * They stop once the current target is missing or dead, at celebration, or at death. The sandbags
 * are detached at Init so they stay put, then parented to the sink transform when the nest dies so
 * they sink with it.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class MachineGunNestUnitVisualizer : UnitVisualizer
	{
		public Transform sandBags;
		public ParticleSystem attackEffect;
		public AudioClip machinegunAudioClip;
		private AudioSource machinegunAudioSource;
		private bool machinegunAudioPlaying;
		private float attackEffectStopTime;


		public override void Init(Unit unit)
		{
			base.Init(unit);
			this.sandBags.parent = null;
		}
		protected override void Update()
		{
			base.Update();
			Unit currentTarget = this.unit.unitAttack.currentTarget;
			bool hasLiveTarget = currentTarget != null && currentTarget.Alive;
			if (this.attackEffect.isPlaying && !hasLiveTarget)
			{
				this.StopMachineGunEffects();
			}
		}
		/// <summary>
		/// Effects start before the base attack handling; calls made while the particles are
		/// already playing change nothing.
		/// </summary>
		public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
		{
			this.PlayMachinegunEffects();
			base.AttackStarted(attackIndex, otherUnit);
		}
		/// <summary>
		/// Replaces the base death sequence with stopping the effects and sinking;
		/// base.RunDeathSequence is not called.
		/// </summary>
		public override void RunDeathSequence()
		{
			this.StopMachineGunEffects();
			this.sandBags.parent = this.sinkTransform;
			base.StartCoroutine(this.SinkUnit());
		}
		private void PlayMachinegunEffects()
		{
			if (!this.unit.Alive)
			{
				return;
			}
			if (!this.attackEffect.isPlaying)
			{
				this.attackEffect.Play();
				// The looping audio source is taken from AudioCleanUp on first use; if there is
				// none, only the particles play.
				if (this.machinegunAudioSource == null)
				{
					AudioCleanUp audioCleanUp = base.GetComponent<AudioCleanUp>();
					if (audioCleanUp != null)
					{
						this.machinegunAudioSource = audioCleanUp.loopingSource;
					}
				}
				if (this.machinegunAudioSource == null)
				{
					return;
				}
				if (!this.machinegunAudioSource.isPlaying)
				{
					this.machinegunAudioSource.clip = this.machinegunAudioClip;
					this.machinegunAudioSource.Play();
				}
			}
		}
		private void StopMachineGunEffects()
		{
			if (this.attackEffect.isPlaying)
			{
				this.attackEffect.Stop();
			}
			if (this.machinegunAudioSource != null)
			{
				this.machinegunAudioSource.Stop();
			}
		}
		public override void PlayCelebration(bool winner)
		{
			base.PlayCelebration(winner);
			this.StopMachineGunEffects();
		}
	}
}
