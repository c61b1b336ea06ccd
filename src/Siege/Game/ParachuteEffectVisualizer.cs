/*
 * Lifts a unit's visual into the air by a random height and a random drift, then slides it back
 * down to its starting spot over the remaining time of the unit's ParachuteDescendEffect. It also
 * picks a parachute material by team. Init records the ground and air local positions and starts
 * the DescendUnit coroutine. RemoveEffect stops that coroutine and snaps the transform to the
 * ground position, so removing the effect early still leaves the unit grounded.
 */
using Dalvodor.Siege.Game;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class ParachuteEffectVisualizer : UnitEffectVisualizerTeamColor
    {
        public MeshRenderer parachuteMesh;
        public Material[] parachuteMaterials;

        public float fallHeightMin;
        public float fallHeightMax;

        public float driftDistMin;
        public float driftDistMax;

        private float fallHeight;
        private float fallDuration;
            
        private Transform fallTransform;
        private Vector3 groundPosition;
        private Vector3 airPosition;

        private Coroutine fallCoroutine;

        public override void Init(Unit unit)
        {
            base.Init(unit);

            IUnityUnitVisualizer unitV = unit.unitVisualizer as IUnityUnitVisualizer;
            fallTransform = unitV.shakeTransform;

            fallHeight = Random.Range(fallHeightMin, fallHeightMax);
            float driftDist = Random.Range(driftDistMin, driftDistMax);

            // Drift defaults to world left. When a wind zone exists, the unit is offset against
            // the wind's forward direction, so the descent carries it along with the wind.
            Vector3 driftDirection = Vector3.left;
            if (GameCoordinator.instance != null && GameCoordinator.instance.kingdomAssetTracker.windZone != null)
            {
                driftDirection = -GameCoordinator.instance.kingdomAssetTracker.windZone.transform.forward;
            }

            // Milliseconds become seconds, so 2500 ms gives a 2.5 s descent.
            fallDuration = unit.GetAlwaysUpdateEffect<ParachuteDescendEffect>().millisecondsTillEffectExpires / 1000.0f;

            if (fallTransform != null)
            {
                // The offset is applied to the world position, but both endpoints are read back as
                // local positions, so DescendUnit lerps in the parent's space.
                groundPosition = fallTransform.localPosition;

                fallTransform.position += (Vector3.up * fallHeight) + (driftDirection * driftDist);

                airPosition = fallTransform.localPosition;

                fallCoroutine = StartCoroutine(DescendUnit());
            }

            if (parachuteMesh != null)
            {
                if (GameCoordinator.instance != null)
                {
                    // A team material index of 0 selects the first material and any other value
                    // selects the second, so the array needs at least two entries.
                    parachuteMesh.sharedMaterial = GameCoordinator.instance.teamMaterialIndex[unit.playerIndex] == 0 ? parachuteMaterials[0] : parachuteMaterials[1];
                }
                else
                {
                    // Without a coordinator, the player index itself decides the material.
                    parachuteMesh.sharedMaterial = unit.playerIndex == 0 ? parachuteMaterials[0] : parachuteMaterials[1];
                }
            }
        }

        public override void RemoveEffect()
        {
            base.RemoveEffect();

            if (fallCoroutine != null)
            {
                StopCoroutine(fallCoroutine);
            }

            if (fallTransform != null)
            {
                fallTransform.localPosition = groundPosition;
            }
        }

        public override void TickEffect()
        {
            for (int i = 0; i < playOnTick.Length; i++)
            {
                playOnTick[i].Play();
            }
        }

        private System.Collections.IEnumerator DescendUnit()
        {
            float progress = 0;

            // Progress is advanced before the lerp and t is clamped, so an overshooting last frame
            // stays at the ground. The assignment after the loop makes the end position exact.
            while (progress <= fallDuration)
            {
                progress += Time.deltaTime;
                float t = Mathf.Clamp01(progress / fallDuration);

                fallTransform.localPosition = Vector3.Lerp(airPosition, groundPosition, t);

                yield return null;
            }

            fallTransform.localPosition = groundPosition;

            // Hide the parachute
            parachuteMesh.enabled = false;
        }
    }
}
