/*
 * Links a kingdom tower unit to one of four tower scene visualizers. The visualizer is chosen by
 * matching the unit's simulation position against the fixed red and blue front and back tower
 * positions. Once linked, attack, health and death events are forwarded to that visualizer, and
 * each frame a live tower submits its health bar. Callbacks with no tower behaviour are left
 * empty.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class KingdomTowerUnitVisualizer : MonoBehaviour, IUnitVisualizer, IUnitAttackVisualizer, IProjectileUnitVisualizer, IUnityUnitVisualizer
	{
		public Unit unit;
		private KingdomTowerVisualizer visualizer;
		protected int TeamSide;


		/// <summary>
		/// Effects attach to the tower visualizer's projectile target point.
		/// </summary>
		public Transform effectParentTransform
		{
			get
			{
				return this.visualizer.projectileTargetTransform;
			}
		}
		public Transform shakeTransform
		{
			get
			{
				return null;
			}
		}
		public Quaternion visualizerRotation
		{
			get
			{
				return this.visualizer.transform.rotation;
			}
		}
		public Renderer unitTeamRenderer
		{
			get
			{
				return null;
			}
		}
		/// <summary>
		/// The radius is in thousandths; 1500 gives 1.5.
		/// </summary>
		public float unitRadius
		{
			get
			{
				return (float)this.unit.spRadius / 1000f;
			}
		}
		public float unitMilliManaCost
		{
			get
			{
				return -1f;
			}
		}
		public bool isTitan
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// SetVisualizer runs before the team lookup, so which visualizer is chosen depends only on
		/// position, not on player index.
		/// </summary>
		public void Init(Unit unit)
		{
			this.unit = unit;
			this.SetVisualizer();
			this.TeamSide = GameCoordinator.instance.teamMaterialIndex[unit.playerIndex];
		}
		/// <summary>
		/// Red positions map to tracker index 0 and blue positions to index 1. A position that
		/// matches none of the four only logs an error and leaves visualizer unassigned.
		/// </summary>
		public void SetVisualizer()
		{
			if (this.unit.Position == GameConstants.redFrontTowerPosition)
			{
				this.visualizer = GameCoordinator.instance.kingdomAssetTracker.frontTowers[0];
				return;
			}
			if (this.unit.Position == GameConstants.redBackTowerPosition)
			{
				this.visualizer = GameCoordinator.instance.kingdomAssetTracker.backTowers[0];
				return;
			}
			if (this.unit.Position == GameConstants.blueFrontTowerPosition)
			{
				this.visualizer = GameCoordinator.instance.kingdomAssetTracker.frontTowers[1];
				return;
			}
			if (this.unit.Position == GameConstants.blueBackTowerPosition)
			{
				this.visualizer = GameCoordinator.instance.kingdomAssetTracker.backTowers[1];
				return;
			}
			this.unit.gameSimulationContext.log.LogError("Tower visualizer created in unknown position, everything is bad!");
		}
		/// <summary>
		/// Attack effects are set up on the first attack that finds them missing.
		/// </summary>
		public void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
		{
			if (this.visualizer.attackEffects == null)
			{
				this.visualizer.SetupAttackEffects(this.unit);
			}
			this.visualizer.DisplayAttack(attackIndex, otherUnit);
		}
		public void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit)
		{
		}
		public void AttackInterrupted(int attackIndex)
		{
		}
		/// <summary>
		/// Unlike castles, towers send no damage notice to the UI; they only tick a reverse-damage
		/// effect, and only when both the effect and its visualizer exist.
		/// </summary>
		public void HandleDamage()
		{
			ReverseDamageEffect unitEffect = this.unit.GetUnitEffect<ReverseDamageEffect>();
			if (unitEffect != null && unitEffect.visualizer != null)
			{
				unitEffect.visualizer.TickEffect();
			}
		}
		/// <summary>
		/// Only this tower's own visualizer shows death here; a castle's death handles its towers
		/// separately.
		/// </summary>
		public void HandleDeath()
		{
			this.visualizer.DisplayDeath();
		}
		public void HandleUnspawn()
		{
		}
		/// <summary>
		/// The life fraction is in thousandths; for example, 400 shows as 0.4.
		/// </summary>
		public void HandleHealthChange()
		{
			this.visualizer.DisplayDamage((float)this.unit.unitLife.currentLifeFraction / 1000f);
		}
		public void HandleTeamChange(int newTeamIndex)
		{
		}
		public void HandleForcedMovement(long duration)
		{
		}
		public void HandleAttackSpeedChange(long multiplier)
		{
		}
		public Vector3 GetProjectileOffset(int damageIndex)
		{
			return this.visualizer.GetProjectileOffset(damageIndex);
		}
		public Vector3 GetProjectileTargetOffset()
		{
			return this.visualizer.GetProjectileTargetOffset();
		}
		/// <summary>
		/// The bar sits at the tower's own position with no offset and must be resubmitted each
		/// frame while the tower is alive.
		/// </summary>
		private void Update()
		{
			if (this.unit.Alive)
			{
				CameraHealthBars.AddHealthBar(base.transform.position, (float)this.unit.unitLife.currentLifeFraction / 1000f, this.TeamSide, CameraHealthBars.HealthBarType.Tower, (float)this.unit.unitLife.currentArmorFraction / 1000f, this.unit);
			}
		}
		public void OnEffectVisualizerAdded(UnitEffectVisualizer visualizer)
		{
		}
		public void OnEffectVisualizerRemoved(UnitEffectVisualizer visualizer)
		{
		}
		public void PlayCelebration(bool winner)
		{
			this.visualizer.StopAttackEffects();
		}
		public void SetAnimationMode(int mode)
		{
		}
		public virtual void AttackKilledEnemy(IUnitVisualizer otherUnit)
		{
		}
		public void HideUnit()
		{
		}
		public void UnhideUnit()
		{
		}
		public void EstablishExistingVisualizerConnection(int objectNumber)
		{
		}
		Transform IUnityUnitVisualizer.transform
		{
			get
			{
				return base.transform;
			}
		}
		GameObject IUnityUnitVisualizer.gameObject
		{
			get
			{
				return base.gameObject;
			}
		}
	}
}
