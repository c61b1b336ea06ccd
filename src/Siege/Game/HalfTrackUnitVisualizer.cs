/*
 * Extends the tank visualizer with machine-gun particles and a looping gun sound. These start on
 * each attack and stop when the target is missing or dead, on death, and at celebration. While a
 * unit-delivery effect on the unit is in progress, the visualizer also hides the soldier meshes
 * past the first two.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class HalfTrackUnitVisualizer : TankUnitVisualizer
	{
		public ParticleSystem attackEffect;
		public AudioClip machinegunAudioClip;
		private AudioSource machinegunAudioSource;
		private bool machinegunAudioPlaying;
		private float attackEffectStopTime;
		
		private DeliverUnitsEffect deliveryEffect;


		public override void Init(Unit unit)
		{
			base.Init(unit);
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
			// The delivery effect is looked up every frame until one is found, then cached.
			if (this.deliveryEffect == null)
			{
				this.deliveryEffect = this.unit.GetUnitEffect<DeliverUnitsEffect>();
			}
			if (this.deliveryEffect != null && this.deliveryEffect.currentDeliveryStatus == DeliverUnitsEffect.DeliveryStatus.InProgress)
			{
				// The loop counts down to index 2, so meshes 0 and 1 stay visible; with five
				// meshes, 4, 3 and 2 are disabled. Nothing here turns them back on.
				for (int i = this.soldierMeshes.Length - 1; i > 1; i--)
				{
					this.soldierMeshes[i].enabled = false;
				}
			}
		}
		public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
		{
			// Effects start before the base attack handling; calls made while the particles are
			// already playing change nothing.
			this.PlayMachinegunEffects();
			base.AttackStarted(attackIndex, otherUnit);
		}
		public override void RunDeathSequence()
		{
			this.StopMachineGunEffects();
			base.RunDeathSequence();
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
