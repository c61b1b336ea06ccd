/*
 * Drives a castle unit's visuals and sound. Initialize applies team colors and resets the LOD
 * group, whose levels stand for damage stages that DisplayDamage switches between and decorates
 * with a per-stage particle effect. SetupAttackEffects must run before DisplayAttack, because it
 * builds one particle system, and optionally one looping audio source, per attack position. Update
 * and StopAttackEffects stop attack effects whose target is gone or that are no longer wanted.
 * DisplayDeath tears down attack and damage visuals, spawns the destruction effect and plays the
 * death sound.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game { 
public class KingdomCastleVisualizer : MonoBehaviour
{
    #region Fields
    public Transform projectileLaunchTransform;
    public Transform projectileTargetTransform;
    public Transform deathEffectPositioner;

    public ParticleSystem[] damageEffectPrefabs;
    public ParticleSystem destructionEffectPrefab;
    public ParticleSystem attackEffectPrefab;
    public AudioSource audioSource;
    public AudioClip[] attackClips;
    public AudioClip deathEffectClip;
    /// <summary>
    /// Lower and upper bounds for the random pitch picked on each attack playback; x is the minimum
    /// and y the maximum passed to Random.Range.
    /// </summary>
    public Vector2 attackAudioPitchRange;

    public LODGroup lodGroup;
    /// <summary>
    /// Cached copy of the LOD array, in which each entry's screenRelativeTransitionHeight serves as
    /// a damage threshold rather than a view-distance one; it stays null until Initialize runs with
    /// a LOD group.
    /// </summary>
    private LOD[] lods;
    private int currentDamageLevel;

    private ParticleSystem damageEffect;

    protected int TeamSide = 0;

    private Unit parentUnit;

    public ParticleSystem[] attackEffects { get; private set; }
    private AudioSource[] attackAudioSources;
    #endregion

    public void Initialize(int playerIndex)
    {
        // TeamSide comes from the coordinator's per-player material table, while the child meshes
        // are colored by the raw player index.
        TeamSide = GameCoordinator.instance.teamMaterialIndex[playerIndex];

        KingdomTeamColorMesh[] teamMesh = GetComponentsInChildren<KingdomTeamColorMesh>();
        for (int i = 0; i < teamMesh.Length; i++)
        {
            teamMesh[i].SetTeamColor(playerIndex);
        }

        if (lodGroup != null)
        {
            lods = lodGroup.GetLODs();
            // Forcing LOD 0 pins the group so camera distance no longer picks the level; from here
            // on only DisplayDamage changes it.
            lodGroup.ForceLOD(0);
            currentDamageLevel = 0;
        }
    }

    public void DisplayDamage(float damagePercent)
    {
        if (lodGroup != null)
        {
            int newDamageLevel = currentDamageLevel;
            // Walks from the last LOD down and picks level i when damagePercent is below LOD i-1's
            // threshold and at or above LOD i's (the last LOD has no lower bound), falling through
            // to 0 otherwise. With thresholds 0.6, 0.3 and 0.1, a value of 0.4 gives level 1, 0.2
            // gives level 2 and 0.7 gives level 0.
            for (int i = lods.Length - 1; i >= 0; i--)
            {
                if (i == 0)
                {
                    newDamageLevel = 0;
                    break;
                }

                if (damagePercent < lods[i - 1].screenRelativeTransitionHeight)
                {
                    if (i == (lods.Length - 1))
                    {
                        newDamageLevel = i;
                        break;
                    }

                    if (damagePercent >= lods[i].screenRelativeTransitionHeight)
                    {
                        newDamageLevel = i;
                        break;
                    }
                }
            }

            if (newDamageLevel != currentDamageLevel)
            {
                bool worsening = (newDamageLevel > currentDamageLevel);
                currentDamageLevel = newDamageLevel;
                lodGroup.ForceLOD(currentDamageLevel);

                if (damageEffect != null)
                {
                    var main = damageEffect.main;
                    damageEffect.Stop();
                    Destroy(damageEffect.gameObject, main.duration);
                    damageEffect = null;
                }

                // New effects spawn only when the level rises, so dropping to a lower level just
                // clears the old one; damageEffectPrefabs needs one slot per LOD, and a null slot
                // means no effect for that stage.
                if (worsening && damageEffectPrefabs[currentDamageLevel] != null)
                {
                    damageEffect = Instantiate<ParticleSystem>(damageEffectPrefabs[currentDamageLevel], transform.position, transform.rotation);
                    damageEffect.transform.parent = transform;
                }
            }
        }
    }

    public void DisplayDeath()
    {
        if (attackEffects != null && attackEffects.Length > 0)
        {
            for (int i = 0; i < attackEffects.Length; i++)
            {
                attackEffects[i].Stop();
            }
        }

        if (destructionEffectPrefab != null)
        {
            // The lingering damage effect is scheduled for destruction but not stopped, so it
            // keeps emitting until its duration elapses.
            if (damageEffect != null)
            {
                var main = damageEffect.main;
                Destroy(damageEffect.gameObject, main.duration);
            }

            ParticleSystem explosion = Instantiate<ParticleSystem>(destructionEffectPrefab, deathEffectPositioner.position, deathEffectPositioner.rotation);
            // Parenting to the positioner makes the explosion follow it if the positioner moves.
            explosion.transform.parent = deathEffectPositioner;
        }

        if (attackEffects != null && attackEffects.Length > 0)
        {
            for (int i = 0; i < attackEffects.Length; i++)
            {
                attackEffects[i].Stop();
                if (attackAudioSources != null && attackAudioSources.Length > i)
                {
                    attackAudioSources[i].Stop();
                }
            }
        }

        if (audioSource != null && deathEffectClip != null)
        {
            AudioManager.instance.Play3DAudio(audioSource, deathEffectClip);
        }
    }

    public void SetupAttackEffects(Unit unit)
    {
        parentUnit = unit;
        // The unit's attack stat is expected to be a MultipleAttackStatModifier; its offset count
        // fixes how many attack effects and audio sources exist.
        Vector2FixedModifier[] attackPositions = (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackPositionOffsets;
        attackEffects = new ParticleSystem[attackPositions.Length];

        AudioCleanUp cleanUp = GetComponent<AudioCleanUp>();

        // Per-attack audio is created only when both an AudioCleanUp component and a template
        // audioSource are present; otherwise attackAudioSources stays null and every later audio
        // call skips it.
        if (cleanUp != null && audioSource != null)
        {
            attackAudioSources = new AudioSource[attackPositions.Length];
        }

        for (int i = 0; i < attackPositions.Length; i++)
        {
            Vector3 offset = new Dalvodor.Lockstep.Math.Vector2Fixed(attackPositions[i].GetValueX(), attackPositions[i].GetValueY()).ToVector3();
            Vector3 position = transform.position + offset;
            // Each effect sits at its horizontal offset from the castle but at the launch point's
            // height.
            position.y = projectileLaunchTransform.position.y;

            attackEffects[i] = Instantiate<ParticleSystem>(attackEffectPrefab, position, Quaternion.identity);
            attackEffects[i].transform.parent = transform;

            if (attackAudioSources != null && attackAudioSources.Length > 0)
            {
                // Each attack source copies the template's mixer and 3D settings, loops, and keeps
                // one randomly drawn clip; attackClips must hold at least one clip here.
                attackAudioSources[i] = attackEffects[i].gameObject.AddComponent<AudioSource>();
                attackAudioSources[i].volume = audioSource.volume;
                attackAudioSources[i].outputAudioMixerGroup = audioSource.outputAudioMixerGroup;
                attackAudioSources[i].loop = true;
                attackAudioSources[i].spatialBlend = audioSource.spatialBlend;
                attackAudioSources[i].minDistance = audioSource.minDistance;
                attackAudioSources[i].maxDistance = audioSource.maxDistance;
                attackAudioSources[i].spread = audioSource.spread;
                attackAudioSources[i].dopplerLevel = audioSource.dopplerLevel;
                attackAudioSources[i].clip = attackClips[Random.Range(0, attackClips.Length)];
            }

            if (attackAudioSources != null && attackAudioSources.Length > 0)
            {
                // Hands the cleanup component the whole array; the assignment repeats on each pass
                // but always stores the same array.
                cleanUp.extraSources = attackAudioSources;
            }
        }
    }

    public void DisplayAttack(int attackIndex, IUnitVisualizer otherUnit)
    {
        // An effect that is still playing is left alone, so repeated attacks on the same line do
        // not restart it.
        if (!attackEffects[attackIndex].isPlaying)
        {
            IUnityUnitVisualizer unityOtherUnit = otherUnit as IUnityUnitVisualizer;
            Vector3 targetPosition = unityOtherUnit.transform.position;
            // Flattening the target to the effect's own height makes LookAt turn the effect only
            // around the vertical axis.
            targetPosition.y = attackEffects[attackIndex].transform.position.y;
            attackEffects[attackIndex].transform.LookAt(targetPosition);
            attackEffects[attackIndex].Play();

            if (attackAudioSources != null && attackAudioSources.Length > attackIndex)
            {
                attackAudioSources[attackIndex].pitch = Random.Range(attackAudioPitchRange.x, attackAudioPitchRange.y);
                attackAudioSources[attackIndex].Play();
            }
        }
    }

    void Update()
    {
        // Once the owning unit is dead, nothing here runs, and DisplayDeath handles the stopping.
        if (parentUnit != null && !parentUnit.Alive)
        {
            return;
        }

        if (attackEffects != null && attackEffects.Length > 0)
        {
            for (int i = 0; i < attackEffects.Length; i++)
            {
                // The unit's attack component is expected to be MultipleLineAttacks, with one
                // target slot per attack effect index.
                Unit target = (parentUnit.unitAttack as MultipleLineAttacks).GetCurrentAttackTarget(i);
                bool targetAlive = (target != null && target.Alive);
                // The 0.25 second floor lets a freshly started effect play briefly before a
                // missing or dead target stops it.
                if (attackEffects[i].isPlaying && !targetAlive && attackEffects[i].time > 0.25f)
                {
                    attackEffects[i].Stop();

                    if (attackAudioSources != null && attackAudioSources.Length > i)
                    {
                        attackAudioSources[i].Stop();
                    }
                }
            }
        }
    }

    public void StopAttackEffects()
    {
        if (attackEffects != null && attackEffects.Length > 0)
        {
            for (int i = 0; i < attackEffects.Length; i++)
            {
                attackEffects[i].Stop();
                if (attackAudioSources != null && attackAudioSources.Length > i)
                {
                    attackAudioSources[i].Stop();
                }
            }
        }
    }

    public Vector3 GetProjectileOffset(int damageIndex)
    {
        // The result is the world-space vector from the castle origin to the launch point.
        return (projectileLaunchTransform.position - transform.position);
    }

    public Vector3 GetProjectileTargetOffset()
    {
        return (projectileTargetTransform.position - transform.position);
    }
}

} // namespace
