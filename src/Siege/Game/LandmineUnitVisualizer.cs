/*
 * Shows a landmine that normally stays hidden. It is briefly revealed at spawn and when damaged,
 * but only for team side 0 or in offline mode, fading out over a set time. Offline, hiding moves
 * the mine to a per-team minimap layer instead of deactivating it. SetAnimationMode marks the mine
 * as triggered, which keeps it shown, plays the triggered particles and repeats the triggered
 * sound until celebration or death.
 */
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class LandmineUnitVisualizer : UnitVisualizer
	{
		public ParticleSystem[] triggeredEffects;
		public AudioClip triggeredAudioClip;
		public float triggeredAudioLoopDuration;
		public MeshRenderer shadow;
		public float spawnShowTime;
		public float damageShowTime;
		public static int dissolveHash;
		private bool activated;
		private Coroutine showUnitCoroutine;
		private Coroutine triggeredAudioCoroutine;
		private Color shadowColor;
		private ParticleSystem triggeredEffect;


		public override void Init(Unit unit)
		{
			base.Init(unit);
			// The property ID is kept in a static field shared by all mines and is refreshed on
			// every Init.
			LandmineUnitVisualizer.dissolveHash = Shader.PropertyToID("_DissolveAmount");
			// Reading .material gives this mine its own shadow material instance, so the cached
			// colour is this mine's starting shadow colour.
			this.shadowColor = this.shadow.material.GetColor(UnitVisualizer.colorHash);
			// triggeredEffects is indexed by team side, so it needs an entry for each side in use.
			this.triggeredEffect = this.triggeredEffects[this.TeamSide];
			if (this.TeamSide == 0 || GameMaster.instance.offlineMode)
			{
				this.ShowUnit(this.spawnShowTime);
			}
			this.hideHealthBar = true;
		}
		public override void RunDeathSequence()
		{
			this.HideUnit();
			if (this.triggeredEffect != null)
			{
				this.triggeredEffect.Stop();
			}
			// The audio loop is stopped here because death does not clear activated.
			if (this.triggeredAudioCoroutine != null)
			{
				base.StopCoroutine(this.triggeredAudioCoroutine);
			}
			base.RunDeathSequence();
		}
		private void ShowUnit(float showDuration)
		{
			// Once the mine is triggered, reveals are ignored; otherwise a new reveal restarts the
			// fade instead of running alongside the old one.
			if (this.activated)
			{
				return;
			}
			if (this.showUnitCoroutine != null)
			{
				base.StopCoroutine(this.showUnitCoroutine);
				this.showUnitCoroutine = null;
			}
			this.showUnitCoroutine = base.StartCoroutine(this.ShowUnitForDuration(showDuration));
		}
		private IEnumerator ShowUnitForDuration(float showDuration)
		{
			this.UnhideUnit();
			float progress = 0f;
			while (progress <= showDuration)
			{
				progress += Time.deltaTime;
				// t falls from 1 to 0 over the duration and drives both the dissolve value and the
				// shadow fading from its colour to clear; with a 2 s show time, t is 0.75 after
				// 0.5 s.
				float t = 1f - Mathf.Clamp01(progress / showDuration);
				this.teamRenderer.material.SetFloat(LandmineUnitVisualizer.dissolveHash, t);
				this.shadow.material.SetColor(UnitVisualizer.colorHash, Color.Lerp(Color.clear, this.shadowColor, t));
				yield return null;
			}
			// Once hidden, the dissolve value and shadow colour are reset so the next reveal or
			// trigger starts from full values.
			this.HideUnit();
			this.teamRenderer.material.SetFloat(LandmineUnitVisualizer.dissolveHash, 1f);
			this.shadow.material.SetColor(UnitVisualizer.colorHash, this.shadowColor);
			yield break;
		}
		public override void HideUnit()
		{
			if (GameMaster.instance.offlineMode)
			{
				if (this.TeamSide == 0)
				{
					this.teamRenderer.gameObject.layer = LayerMask.NameToLayer("MinimapPlayer1");
					this.shadow.gameObject.layer = LayerMask.NameToLayer("MinimapPlayer1");
					return;
				}
				this.teamRenderer.gameObject.layer = LayerMask.NameToLayer("MinimapPlayer2");
				this.shadow.gameObject.layer = LayerMask.NameToLayer("MinimapPlayer2");
				return;
			}
			else
			{
				base.HideUnit();
				this.shadow.gameObject.SetActive(false);
			}
		}
		public override void UnhideUnit()
		{
			if (GameMaster.instance.offlineMode)
			{
				this.teamRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
				this.shadow.gameObject.layer = LayerMask.NameToLayer("Default");
				return;
			}
			base.UnhideUnit();
			this.shadow.gameObject.SetActive(true);
		}
		/// <summary>
		/// Any mode counts as triggering. Cancelling the fade and restoring full dissolve and
		/// shadow keeps the mine shown.
		/// </summary>
		public override void SetAnimationMode(int mode)
		{
			this.UnhideUnit();
			if (this.triggeredEffect != null)
			{
				this.triggeredEffect.Play();
			}
			this.activated = true;
			this.triggeredAudioCoroutine = base.StartCoroutine(this.PlayTriggeredAudio(this.triggeredAudioLoopDuration));
			if (this.showUnitCoroutine != null)
			{
				base.StopCoroutine(this.showUnitCoroutine);
				this.showUnitCoroutine = null;
			}
			this.teamRenderer.material.SetFloat(LandmineUnitVisualizer.dissolveHash, 1f);
			this.shadow.material.SetColor(UnitVisualizer.colorHash, this.shadowColor);
		}
		private IEnumerator PlayTriggeredAudio(float loopDuration)
		{
			// Plays the clip again every loopDuration seconds; clearing activated ends the loop
			// after the current wait.
			while (this.activated)
			{
				AudioManager.instance.Play3DAudio(this.audioSource, this.triggeredAudioClip);
				yield return new WaitForSeconds(loopDuration);
			}
			yield break;
		}
		public override void HandleDamage()
		{
			if (this.TeamSide == 0 || GameMaster.instance.offlineMode)
			{
				this.ShowUnit(this.damageShowTime);
			}
		}
		public override void PlayCelebration(bool winner)
		{
			base.PlayCelebration(winner);
			this.activated = false;
			if (this.triggeredEffect != null)
			{
				this.triggeredEffect.Stop();
			}
		}
	}
}
