using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Visual for a placed building: it rises out of the ground when placed, keeps facing the enemy
    /// castle, never runs, and is swapped for its rubble model when destroyed.
    /// </summary>
    public class BuildingUnitVisualizer : UnitVisualizer
    {
        public GameObject destroyedModel;
        public float riseDuration = 0.35f;
        public float riseDepth = 1f;

        private Quaternion facing;

        public override void Init(Unit unit)
        {
            base.Init(unit);

            // Player 0 builds at the negative z end of the field, so its buildings look along +z.
            facing = Quaternion.Euler(0f, unit.playerIndex == 0 ? 0f : 180f, 0f);
            transform.rotation = facing;

            if (destroyedModel != null)
            {
                destroyedModel.SetActive(false);
            }

            if (sinkTransform != transform && riseDuration > 0f)
            {
                StartCoroutine(Rise());
            }
        }

        private IEnumerator Rise()
        {
            Vector3 restPosition = sinkTransform.localPosition;
            float progress = 0f;
            while (progress < riseDuration)
            {
                progress += Time.deltaTime;
                sinkTransform.localPosition = restPosition + Vector3.down * riseDepth * (1f - Mathf.Clamp01(progress / riseDuration));
                yield return null;
            }
            sinkTransform.localPosition = restPosition;
        }

        protected override void Update()
        {
            base.Update();
            transform.rotation = facing;
        }

        public override void AnimateRun()
        {
            AnimateIdle();
        }

        public override void RunDeathSequence()
        {
            if (destroyedModel != null)
            {
                destroyedModel.SetActive(true);
                if (teamRenderer != null)
                {
                    teamRenderer.gameObject.SetActive(false);
                }
            }

            base.RunDeathSequence();
        }
    }
}
