/*
 * Mirrors one simulated Unit in the scene. Init binds the unit, applies its team material, places
 * the transform and plays spawn effects. Each Update then copies the interpolated position and
 * heading, advances knockback and forced-movement timers, and queues a health bar. The simulation
 * drives everything else through interface calls: attack start, hit and interrupt pick windup and
 * attack effects by attack index, and damage runs a short flash coroutine. Death or unspawn set
 * the dead flag, which stops position tracking, damage flashes and effect-material changes.
 * Registered UnitEffectVisualizers are combined into animator pause, mesh visibility, material and
 * colour.
 */
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Scene side of a simulated unit: follows the unit's interpolated position and heading, drives
    /// the model's animator, team colours, attack effects and sounds, flashes on damage, and plays
    /// the death sequence. Subclasses add unit-specific visuals by overriding the virtual steps.
    /// </summary>
    public abstract class UnitVisualizer : MonoBehaviour, IUnitVisualizer, IUnitAttackVisualizer, IUnitMovementVisualizer, IProjectileUnitVisualizer, IUnityUnitVisualizer
    {
        /// <summary>
        /// Shader property ids shared by every instance. _FlashColor holds damageColor during a
        /// flash and black otherwise, and _Color is faded to deathColor on death.
        /// </summary>
        public static int colorHash = Shader.PropertyToID("_Color");
        public static int flashColorHash = Shader.PropertyToID("_FlashColor");
        /// <summary>
        /// Animator parameters that the model's controller must define for these calls to take
        /// effect.
        /// </summary>
        protected static int animModeHash = Animator.StringToHash("AnimMode");
        protected static int runHash = Animator.StringToHash("Run");
        protected static int attackHash = Animator.StringToHash("Attack");
        protected static int attackIndexHash = Animator.StringToHash("AttackIndex");
        protected static int attackSpeedHash = Animator.StringToHash("AttackSpeed");
        protected static int deathHash = Animator.StringToHash("Death");
        protected static int celebrateHash = Animator.StringToHash("Celebrate");
        protected static int victoryHash = Animator.StringToHash("Victory");

        public Unit unit;
        /// <summary>
        /// Material slot for the unit's player. It is also passed to the health bar as its team.
        /// </summary>
        public int TeamSide;

        public Animator modelAnimator;
        public Renderer teamRenderer;
        public Renderer[] shadowRenderers;
        public Transform modelRoot;
        public Transform effectTransform;
        public Transform sinkTransform;
        public Transform projectileLaunchTransform;
        public Transform projectileTargetTransform;
        public float healthBarHeight = 1.5f;
        public bool hideHealthBar;

        public AudioSource audioSource;
        public AudioClip[] attackClips;
        public AudioClip spawnClip;
        public AudioClip deathClip;

        public Color damageColor;
        public Color deathColor;
        public float damageFlashDuration = 0.1f;
        public float deathFadeDuration = 0.5f;
        public float sinkDelay = 2f;
        public float sinkDuration = 1.5f;
        public float sinkDepth = 2f;

        public EffectPlayer[] attackWindupEffects;
        public EffectPlayer[] attackEffects;
        public ParticleSystem unitEffect;
        public ParticleSystem spawnEffect;
        public ParticleSystem deathEffect;

        /// <summary>
        /// The renderer's shared material captured at team setup. Effect refreshes restore it, and
        /// SinkUnit compares against it before destroying an instanced material.
        /// </summary>
        protected Material baseMaterial;
        /// <summary>
        /// Count of active effects that pause the animation, recomputed from scratch on each
        /// refresh rather than pushed and popped.
        /// </summary>
        protected int animPauseStack;
        protected bool dead;
        protected bool hidden;

        /// <summary>
        /// Running sum of attack-speed changes in thousandths, where 1000 is normal speed.
        /// </summary>
        private long attackSpeedMultiplier = 1000;
        private float forcedMovementTimeRemaining;
        private Vector3 knockbackOffset;
        private float knockbackTimeRemaining;
        private float knockbackDuration;
        private Coroutine damageFlashCoroutine;
        /// <summary>
        /// Active effect visuals in the order they were added; the order decides which material or
        /// colour wins.
        /// </summary>
        private List<UnitEffectVisualizer> effectVisualizers = new List<UnitEffectVisualizer>();

        public Transform effectParentTransform
        {
            get { return effectTransform != null ? effectTransform : transform; }
        }

        public Transform shakeTransform
        {
            get { return modelRoot; }
        }

        public Quaternion visualizerRotation
        {
            get { return transform.rotation; }
        }

        public Renderer unitTeamRenderer
        {
            get { return teamRenderer; }
        }

        public float unitRadius
        {
            // Simulation radius is in thousandths of a world unit, so an spRadius of 500 gives
            // 0.5.
            get { return unit.spRadius / 1000f; }
        }

        public bool isTitan
        {
            get { return unit.unitStatsModifier.unitStats.lifeStat.isTitan; }
        }

        public virtual void Init(Unit unit)
        {
            this.unit = unit;

            // Without a dedicated sink transform, the whole object sinks on death.
            if (sinkTransform == null)
            {
                sinkTransform = transform;
            }

            ApplyTeam(unit.playerIndex);

            transform.position = unit.Position.ToVector3();
            // Simulation rotation is in thousandths of a degree about the vertical axis, so 90000
            // faces 90 degrees.
            transform.rotation = Quaternion.Euler(0f, unit.Rotation / 1000f, 0f);

            if (spawnEffect != null)
            {
                spawnEffect.Play();
            }
            if (unitEffect != null)
            {
                unitEffect.Play();
            }
            if (spawnClip != null && AudioManager.instance != null)
            {
                AudioManager.instance.Play3DAudio(audioSource, spawnClip);
            }

            // Resets the accumulated multiplier so later speed changes start from normal, with an
            // animator factor of 1.0.
            attackSpeedMultiplier = 1000;
            SetAttackSpeed(1f);
            AnimateIdle();
        }

        private void ApplyTeam(int playerIndex)
        {
            // With a coordinator, the side comes from its per-player table; otherwise the player
            // index is used unchanged.
            TeamSide = GameCoordinator.instance != null ? GameCoordinator.instance.teamMaterialIndex[playerIndex] : playerIndex;

            UnitTeamColor teamColor = GetComponent<UnitTeamColor>();
            if (teamColor != null)
            {
                teamColor.SetTeamColor(this, TeamSide);
            }

            // Captured after SetTeamColor, so baseMaterial is whatever the renderer shows once the
            // team is applied. A team change captures it again.
            if (teamRenderer != null)
            {
                baseMaterial = teamRenderer.sharedMaterial;
            }
        }

        /// <summary>
        /// Units always get a visual of their own; only destructibles bind to objects already in
        /// the scene.
        /// </summary>
        public void EstablishExistingVisualizerConnection(int objectNumber)
        {
        }

        protected virtual void Update()
        {
            if (unit == null)
            {
                return;
            }

            // After death the transform is no longer moved, so the death animation and sink play
            // in place.
            if (!dead)
            {
                if (GameCoordinator.instance != null)
                {
                    // Uses the coordinator's interpolated pose; without a coordinator it falls
                    // back to the raw simulation pose.
                    transform.position = GameCoordinator.instance.GetInterpolatedUnitPosition(unit);
                    transform.rotation = Quaternion.Euler(0f, GameCoordinator.instance.GetInterpolatedUnitRotation(unit), 0f);
                }
                else
                {
                    transform.position = unit.Position.ToVector3();
                    transform.rotation = Quaternion.Euler(0f, unit.Rotation / 1000f, 0f);
                }
            }

            if (forcedMovementTimeRemaining > 0f)
            {
                // Only counts down. While it is above zero, AnimateRun does nothing.
                forcedMovementTimeRemaining -= Time.deltaTime;
            }

            if (knockbackTimeRemaining > 0f && modelRoot != null)
            {
                knockbackTimeRemaining -= Time.deltaTime;
                // t falls from 1 to 0 as time runs out, so sin(t·π) rises from 0 to 1 and back to
                // 0. Halfway through, the model sits at the full offset, and at the end it is back
                // at rest.
                float t = Mathf.Clamp01(knockbackTimeRemaining / knockbackDuration);
                // The model leans back along the knockback and settles as the time runs out.
                modelRoot.localPosition = Vector3.Lerp(Vector3.zero, knockbackOffset, Mathf.Sin(t * Mathf.PI));
            }

            if (unit.Alive && !hideHealthBar && !hidden)
            {
                // Titans and buildings share the large bar style. Life and armor fractions are in
                // thousandths, so 750 draws a three-quarter bar.
                CameraHealthBars.HealthBarType barType = isTitan || (bool)unit.unitStatsModifier.lifeStat.isBuilding ? CameraHealthBars.HealthBarType.Titan : CameraHealthBars.HealthBarType.Warrior;
                CameraHealthBars.AddHealthBar(transform.position + Vector3.up * healthBarHeight, unit.unitLife.currentLifeFraction / 1000f, TeamSide, barType, unit.unitLife.currentArmorFraction / 1000f, unit);
            }
        }

        #region Attacks

        public virtual void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
        {
            // The same index selects the windup effect and the animator's AttackIndex. An index
            // past the end of the effect array plays no effect but still triggers the animation.
            EffectPlayer windup = GetEffect(attackWindupEffects, attackIndex);
            if (windup != null)
            {
                SetEffectTarget(windup, otherUnit);
                windup.Play();
            }

            AnimateAttack(attackIndex, otherUnit);
        }

        public virtual void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit)
        {
            // Hit and fire share the same visuals here, and subclasses can override either one to
            // separate them.
            FireAttack(attackIndex, otherUnit);
        }

        public virtual void FireAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
            // The windup is stopped before the release plays so the two effects do not overlap.
            EffectPlayer windup = GetEffect(attackWindupEffects, attackIndex);
            if (windup != null)
            {
                windup.Stop();
            }

            EffectPlayer attack = GetEffect(attackEffects, attackIndex);
            if (attack != null)
            {
                SetEffectTarget(attack, otherUnit);
                attack.Play();
            }

            if (attackClips != null && attackClips.Length > 0 && AudioManager.instance != null)
            {
                // Indexes beyond the clip list reuse the last clip and negative ones use the
                // first; for example, index 3 with two clips plays clip 1.
                AudioClip clip = attackClips[Mathf.Clamp(attackIndex, 0, attackClips.Length - 1)];
                AudioManager.instance.Play3DAudio(audioSource, clip);
            }
        }

        public virtual void AttackInterrupted(int attackIndex)
        {
            EffectPlayer windup = GetEffect(attackWindupEffects, attackIndex);
            if (windup != null)
            {
                windup.Stop();
            }

            EffectPlayer attack = GetEffect(attackEffects, attackIndex);
            if (attack != null)
            {
                attack.Stop();
            }

            if (modelAnimator != null)
            {
                // Clears a pending attack trigger, which the animator would otherwise keep until
                // consumed, so the interrupted attack does not animate later.
                modelAnimator.ResetTrigger(attackHash);
            }
        }

        public virtual void AttackKilledEnemy(IUnitVisualizer otherUnit)
        {
            // Only the windup stops; an attack effect already playing is left to finish.
            StopEffects(attackWindupEffects);
        }

        protected void AnimateAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
            if (modelAnimator == null)
            {
                return;
            }

            modelAnimator.SetInteger(attackIndexHash, attackIndex);
            modelAnimator.SetTrigger(attackHash);
        }

        public virtual void SetAttackSpeed(float newAttackSpeed)
        {
            if (modelAnimator != null)
            {
                modelAnimator.SetFloat(attackSpeedHash, newAttackSpeed);
            }
        }

        public void HandleAttackSpeedChange(long multiplier)
        {
            // Multipliers are in thousandths and stack additively: +500 makes attacks 1.5x as fast.
            attackSpeedMultiplier += multiplier;
            // Clamped to at least one thousandth so stacked slows never give a zero or negative
            // speed; for example, 1000 - 1200 = -200 becomes 0.001.
            SetAttackSpeed(Mathf.Max(attackSpeedMultiplier, 1) / 1000f);

            // A change of zero leaves the speed as it was but stops all attack visuals and clears
            // the pending attack trigger.
            if (multiplier == 0)
            {
                StopAttackEffects();
                if (modelAnimator != null)
                {
                    modelAnimator.ResetTrigger(attackHash);
                }
            }
        }

        protected void StopAttackEffects()
        {
            StopEffects(attackWindupEffects);
            StopEffects(attackEffects);
        }

        private static void StopEffects(EffectPlayer[] effects)
        {
            if (effects == null)
            {
                return;
            }

            for (int i = 0; i < effects.Length; i++)
            {
                if (effects[i] != null)
                {
                    effects[i].Stop();
                }
            }
        }

        private static EffectPlayer GetEffect(EffectPlayer[] effects, int attackIndex)
        {
            // A missing array or an out-of-range index yields null, which callers treat as no
            // effect for that attack.
            if (effects == null || attackIndex < 0 || attackIndex >= effects.Length)
            {
                return null;
            }

            return effects[attackIndex];
        }

        private static void SetEffectTarget(EffectPlayer effect, IUnitVisualizer otherUnit)
        {
            // Only targets that expose Unity transforms can be aimed at; otherwise the effect
            // keeps whatever target it had.
            IUnityUnitVisualizer target = otherUnit as IUnityUnitVisualizer;
            if (target != null && target.gameObject != null)
            {
                effect.targetTransform = target.effectParentTransform;
                effect.targetRadius = target.unitRadius;
            }
        }

        public Vector3 GetProjectileOffset(int damageIndex)
        {
            if (projectileLaunchTransform != null)
            {
                // Returned as an offset from the unit's root, not as a world position.
                return projectileLaunchTransform.position - transform.position;
            }

            // Without a launch point, projectiles leave from half the health-bar height, which is
            // 0.75 above the root with the default of 1.5.
            return Vector3.up * healthBarHeight * 0.5f;
        }

        public Vector3 GetProjectileTargetOffset()
        {
            if (projectileTargetTransform != null)
            {
                return projectileTargetTransform.position - transform.position;
            }

            // Falls back to the effect parent, which is the root itself when no effect transform
            // is set, giving a zero offset.
            return effectParentTransform.position - transform.position;
        }

        #endregion

        #region Movement

        public virtual void AnimateRun()
        {
            // A pushed unit keeps its idle pose until the forced-movement time runs out.
            if (forcedMovementTimeRemaining > 0f)
            {
                return;
            }

            if (modelAnimator != null)
            {
                modelAnimator.SetBool(runHash, true);
            }
        }

        public virtual void AnimateIdle()
        {
            if (modelAnimator != null)
            {
                modelAnimator.SetBool(runHash, false);
            }
        }

        /// <summary>
        /// The duration is in thousandths of a second, so 1500 blocks running for 1.5 seconds.
        /// </summary>
        public void HandleForcedMovement(long duration)
        {
            // While pushed the unit slides rather than runs.
            forcedMovementTimeRemaining = duration / 1000f;
            AnimateIdle();
        }

        public void ApplyVisualizerKnockback(Vector2Fixed direction, int knockbackDuration, int knockbackSpeed)
        {
            if (modelRoot == null)
            {
                return;
            }

            // Floored at 0.01 s so the lean ratio computed in Update never divides by zero.
            this.knockbackDuration = Mathf.Max(knockbackDuration / 1000f, 0.01f);
            knockbackTimeRemaining = this.knockbackDuration;
            // Speed in thousandths of a unit per second over the duration gives the lean distance,
            // kept small because the simulation moves the unit itself.
            float distance = knockbackSpeed / 1000f * this.knockbackDuration * 0.25f;
            // The lean also lifts by half the distance. For example, speed 4000 over 0.5 s gives 4
            // × 0.5 × 0.25 = 0.5 back and 0.25 up.
            knockbackOffset = direction.ToVector3().normalized * distance + Vector3.up * distance * 0.5f;
        }

        #endregion

        #region Health and death

        public virtual void HandleDamage()
        {
            // No flash without a renderer, and none after death so it cannot fight the death fade.
            if (teamRenderer == null || dead)
            {
                return;
            }

            // Restarting cancels the pending reset to black, so rapid hits extend one flash
            // instead of overlapping.
            if (damageFlashCoroutine != null)
            {
                StopCoroutine(damageFlashCoroutine);
            }
            damageFlashCoroutine = StartCoroutine(DamageFlash());
        }

        private IEnumerator DamageFlash()
        {
            // Reading material gives this renderer its own material instance, so the flash tints
            // only this unit.
            teamRenderer.material.SetColor(flashColorHash, damageColor);
            yield return new WaitForSeconds(damageFlashDuration);
            if (teamRenderer != null)
            {
                // The renderer is checked again because it may have been destroyed during the
                // wait.
                teamRenderer.material.SetColor(flashColorHash, Color.black);
            }
            damageFlashCoroutine = null;
        }

        /// <summary>
        /// The health bar reads the unit's life every frame; subclasses override this to show
        /// damage on the model itself.
        /// </summary>
        public virtual void HandleHealthChange()
        {
        }

        public virtual void HandleDeath()
        {
            // Guards against a second death call replaying the animation and starting a second
            // fade coroutine.
            if (dead)
            {
                return;
            }

            dead = true;
            hideHealthBar = true;
            StopAttackEffects();
            if (unitEffect != null)
            {
                unitEffect.Stop();
            }

            AnimateDeath();
            RunDeathSequence();
        }

        public void HandleUnspawn()
        {
            // Unlike death, unspawn destroys the unit at once, with no fade or sink.
            dead = true;
            hideHealthBar = true;
            StopAttackEffects();

            if (spawnEffect != null)
            {
                // Detached so the effect outlives the unit's object, then destroyed on its own
                // after 2 seconds.
                spawnEffect.transform.SetParent(null, true);
                spawnEffect.Play();
                Destroy(spawnEffect.gameObject, 2f);
            }

            Destroy(gameObject);
        }

        public virtual void AnimateDeath()
        {
            if (modelAnimator != null)
            {
                // Run is cleared together with the Death trigger so a running unit does not keep
                // its run flag.
                modelAnimator.SetBool(runHash, false);
                modelAnimator.SetTrigger(deathHash);
            }

            if (deathEffect != null)
            {
                deathEffect.Play();
            }

            if (deathClip != null && AudioManager.instance != null)
            {
                AudioManager.instance.Play3DAudio(audioSource, deathClip);
            }
        }

        public virtual void RunDeathSequence()
        {
            // The coroutine runs on this behaviour, so deactivating or destroying the object stops
            // both fade and sink.
            StartCoroutine(DeathFade());
        }

        private IEnumerator DeathFade()
        {
            if (teamRenderer != null)
            {
                Material material = teamRenderer.material;
                // The flash colour is cleared first so a death during a damage flash does not keep
                // the flash tint.
                material.SetColor(flashColorHash, Color.black);
                Color startColor = material.GetColor(colorHash);
                float progress = 0f;
                while (progress < deathFadeDuration)
                {
                    progress += Time.deltaTime;
                    material.SetColor(colorHash, Color.Lerp(startColor, deathColor, progress / deathFadeDuration));
                    yield return null;
                }
                // This closing call also covers a zero duration, where the loop body never runs.
                material.SetColor(colorHash, deathColor);
            }

            // Waiting on the nested coroutine keeps the fade and the sink strictly in order.
            yield return StartCoroutine(SinkUnit());
        }

        protected IEnumerator SinkUnit()
        {
            // With the defaults, the corpse rests for 2 s, then sinks 2 units over 1.5 s before
            // the object is destroyed.
            yield return new WaitForSeconds(sinkDelay);

            HideShadows();
            Vector3 start = sinkTransform.localPosition;
            float progress = 0f;
            while (progress < sinkDuration)
            {
                progress += Time.deltaTime;
                sinkTransform.localPosition = start + Vector3.down * sinkDepth * Mathf.Clamp01(progress / sinkDuration);
                yield return null;
            }

            // The renderer's own material is destroyed only when it differs from the base captured
            // at team setup, so the shared base is never destroyed here.
            if (teamRenderer != null && teamRenderer.sharedMaterial != baseMaterial)
            {
                Destroy(teamRenderer.material);
            }
            Destroy(gameObject);
        }

        public void HandleTeamChange(int newTeamIndex)
        {
            // Recomputes TeamSide and baseMaterial for the new player, then reapplies active
            // effects over the new base.
            ApplyTeam(newTeamIndex);
            RefreshEffectVisuals();
        }

        #endregion

        #region Visibility and effects

        public virtual void HideUnit()
        {
            // Hidden units also skip the health bar in Update and stay hidden through effect
            // refreshes.
            hidden = true;
            if (teamRenderer != null)
            {
                teamRenderer.enabled = false;
            }
            HideShadows();
        }

        public virtual void UnhideUnit()
        {
            hidden = false;
            if (teamRenderer != null)
            {
                teamRenderer.enabled = true;
            }
            ShowShadows();
            // Refreshing after re-enabling lets an active mesh-hiding effect hide the renderer
            // again.
            RefreshEffectVisuals();
        }

        protected void HideShadows()
        {
            SetShadowsEnabled(false);
        }

        protected void ShowShadows()
        {
            SetShadowsEnabled(true);
        }

        private void SetShadowsEnabled(bool shadowsEnabled)
        {
            if (shadowRenderers == null)
            {
                return;
            }

            for (int i = 0; i < shadowRenderers.Length; i++)
            {
                if (shadowRenderers[i] != null)
                {
                    shadowRenderers[i].enabled = shadowsEnabled;
                }
            }
        }

        public void OnEffectVisualizerAdded(UnitEffectVisualizer visualizer)
        {
            // Duplicates are ignored so one effect is never counted twice toward the pause or hide
            // flags.
            if (!effectVisualizers.Contains(visualizer))
            {
                effectVisualizers.Add(visualizer);
            }
            RefreshEffectVisuals();
        }

        public void OnEffectVisualizerRemoved(UnitEffectVisualizer visualizer)
        {
            effectVisualizers.Remove(visualizer);
            RefreshEffectVisuals();
        }

        /// <summary>
        /// Applies the effects in the order they were added, so the newest colour or material wins;
        /// with none left the unit returns to its team material and runs its animation again.
        /// </summary>
        private void RefreshEffectVisuals()
        {
            // Null entries are dropped before any of their fields are read.
            effectVisualizers.RemoveAll(v => v == null);

            bool hideMeshes = false;
            int pauseCount = 0;
            UnitEffectVisualizer materialEffect = null;
            UnitEffectVisualizer colorEffect = null;
            for (int i = 0; i < effectVisualizers.Count; i++)
            {
                UnitEffectVisualizer effect = effectVisualizers[i];
                // Any one effect that hides meshes hides them. Later material and colour effects
                // replace earlier ones, so with effects A then B both changing colour, B's
                // meshColor is applied.
                hideMeshes |= effect.hideUnitMeshes;
                if (effect.pauseUnitAnimation)
                {
                    pauseCount++;
                }
                if (effect.changeUnitMaterial && effect.unitEffectMaterial != null)
                {
                    materialEffect = effect;
                }
                if (effect.changeUnitColor)
                {
                    colorEffect = effect;
                }
            }

            // The animator stays paused while any pausing effect remains; two pausing effects with
            // one removed still leave speed 0.
            animPauseStack = pauseCount;
            // A dead unit's animator speed is left alone so effect changes do not freeze its death
            // animation.
            if (modelAnimator != null && !dead)
            {
                modelAnimator.speed = animPauseStack > 0 ? 0f : 1f;
            }

            // After death, the material stays as the death fade left it.
            if (teamRenderer == null || dead)
            {
                return;
            }

            teamRenderer.enabled = !hideMeshes && !hidden;

            if (materialEffect != null)
            {
                teamRenderer.material = materialEffect.unitEffectMaterial;
                // useUnitTexture keeps the unit's own texture under the effect material.
                if (materialEffect.useUnitTexture && baseMaterial != null)
                {
                    teamRenderer.material.mainTexture = baseMaterial.mainTexture;
                }
            }
            else
            {
                // With no material effect, the team material captured at setup comes back.
                teamRenderer.sharedMaterial = baseMaterial;
            }

            if (colorEffect != null)
            {
                // Colour is applied after the material choice so it tints whichever material is
                // active.
                teamRenderer.material.SetColor(colorHash, colorEffect.meshColor);
            }
        }

        #endregion

        public virtual void PlayCelebration(bool winner)
        {
            // Attack visuals are stopped and Run is cleared before the celebrate trigger, so the
            // celebration starts from idle; winner sets the Victory flag.
            StopAttackEffects();
            AnimateIdle();
            if (modelAnimator != null)
            {
                modelAnimator.SetBool(victoryHash, winner);
                modelAnimator.SetTrigger(celebrateHash);
            }
        }

        public virtual void SetAnimationMode(int mode)
        {
            if (modelAnimator != null)
            {
                modelAnimator.SetFloat(animModeHash, mode);
            }
        }
    }
}
