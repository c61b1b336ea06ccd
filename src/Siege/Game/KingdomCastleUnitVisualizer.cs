/*
 * Links a castle unit to the shared castle scene visualizer for its player. Init records the team
 * material index and looks up that player's castle in the kingdom asset tracker. Attack, damage,
 * health and death events are then forwarded to it, and each frame a live castle submits a health
 * bar with its armor fraction. Callbacks with no castle behaviour are left empty.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class KingdomCastleUnitVisualizer : MonoBehaviour, IUnitVisualizer, IUnitAttackVisualizer, IProjectileUnitVisualizer, IUnityUnitVisualizer
	{
		public Unit unit;
		private KingdomCastleVisualizer visualizer;
		protected int TeamSide;
		/// <summary>
		/// Health-bar offsets indexed by player index; the two sides differ only in the sign of z.
		/// </summary>
		private Vector3[] healthBarOffset = new Vector3[]
		{
			new Vector3(0f, 8f, 10f),
			new Vector3(0f, 8f, -10f)
		};


		public KingdomCastleUnitVisualizer()
		{
		}
		/// <summary>
		/// Effects attach to the castle's projectile target point rather than to this component's
		/// transform.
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
		/// The simulation radius is in thousandths; 2500 becomes 2.5 units.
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
		/// Requires GameCoordinator.instance, plus entries for unit.playerIndex in both
		/// teamMaterialIndex and the castle tracker.
		/// </summary>
		public void Init(Unit unit)
		{
			this.unit = unit;
			this.TeamSide = GameCoordinator.instance.teamMaterialIndex[unit.playerIndex];
			this.SetVisualizer();
		}
		public void SetVisualizer()
		{
			this.visualizer = GameCoordinator.instance.kingdomAssetTracker.castles[this.unit.playerIndex];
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
		/// The UI notice is skipped when there is no coordinator or gameplay UI; the reverse-damage
		/// tick still runs.
		/// </summary>
		public void HandleDamage()
		{
			if (GameCoordinator.instance != null && GameCoordinator.instance.gameUI != null)
			{
				GameplayUI gameplayUI = GameCoordinator.instance.gameUI as GameplayUI;
				if (gameplayUI != null)
				{
					gameplayUI.CastleDamaged(this.unit.playerIndex);
				}
			}
			ReverseDamageEffect unitEffect = this.unit.GetUnitEffect<ReverseDamageEffect>();
			if (unitEffect != null)
			{
				unitEffect.visualizer.TickEffect();
			}
		}
		/// <summary>
		/// A castle's death also shows the death of that player's front and back towers, if the
		/// tracker holds them.
		/// </summary>
		public void HandleDeath()
		{
			this.visualizer.DisplayDeath();
			if (GameCoordinator.instance != null && GameCoordinator.instance.kingdomAssetTracker != null)
			{
				if (GameCoordinator.instance.kingdomAssetTracker.backTowers[this.unit.playerIndex] != null)
				{
					GameCoordinator.instance.kingdomAssetTracker.backTowers[this.unit.playerIndex].DisplayDeath();
				}
				if (GameCoordinator.instance.kingdomAssetTracker.frontTowers[this.unit.playerIndex] != null)
				{
					GameCoordinator.instance.kingdomAssetTracker.frontTowers[this.unit.playerIndex].DisplayDeath();
				}
			}
		}
		public void HandleUnspawn()
		{
		}
		/// <summary>
		/// The life fraction is in thousandths, so 750 shows as 0.75 health.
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
		/// The bar must be resubmitted every frame; once the unit dies, no more bars are added.
		/// </summary>
		private void Update()
		{
			if (this.unit.Alive)
			{
				Vector3 barWorldPos = base.transform.position + this.healthBarOffset[this.unit.playerIndex];
				CameraHealthBars.AddHealthBar(barWorldPos, (float)this.unit.unitLife.currentLifeFraction / 1000f, this.TeamSide, CameraHealthBars.HealthBarType.Castle, (float)this.unit.unitLife.currentArmorFraction / 1000f, this.unit);
			}
		}
		public void OnEffectVisualizerAdded(UnitEffectVisualizer visualizer)
		{
		}
		public void OnEffectVisualizerRemoved(UnitEffectVisualizer visualizer)
		{
		}
		/// <summary>
		/// Celebration, whether won or lost, only stops the castle's attack effects.
		/// </summary>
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
		/// <summary>
		/// These explicit interface members expose the MonoBehaviour's own transform and game
		/// object.
		/// </summary>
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
