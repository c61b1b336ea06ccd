/*
 * Shows a spell's effect on buildings. Each building whose visualizer is an IUnityUnitVisualizer
 * gets an effect chosen by castle or tower and by team. RemoveBuildingEffect destroys those
 * effects, spawns a one-second end effect on each building and then destroys this object. Of the
 * other interface methods, InitializeFieldEffect only plays the field sound,
 * GetTargetReticleRadius returns the configured radius, and the rest do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class BuildingRadiusSpellVisualization : MonoBehaviour, IBuildingSpellVisualizer
    {
        public GameObject towerEffectBlue;
        public GameObject towerEffectRed;
        public GameObject towerEndEffectBlue;
        public GameObject towerEndEffectRed;
        public GameObject castleEffectBlue;
        public GameObject castleEffectRed;
        public GameObject castleEndEffectBlue;
        public GameObject castleEndEffectRed;
        public AudioClip fieldEffectAudioClip;

        public float targetReticleRadius = 2f;

        /// <summary>
        /// This list stays in step with unitEffects, because a unit is added only when an effect is
        /// spawned for it.
        /// </summary>
        List<Unit> affectedUnits = new List<Unit>();
        List<GameObject> unitEffects = new List<GameObject>();

        /// <summary>
        /// This flag and unitEndEffectPrefab are shared by all affected units, so
        /// RemoveBuildingEffect uses the values left by the latest InitializeBuildingEffect.
        /// isTower stays true once any tower has been seen.
        /// </summary>
        bool isTower;

        GameObject unitEndEffectPrefab;

        public void InitializeFieldEffect(CardStat cardStats, Lockstep.Math.Vector2Fixed origin)
        {
            AudioManager.instance.PlayCardAudio(fieldEffectAudioClip);
        }

        public void RemoveUnitEffectNow(Unit unit)
        {
        }

        public void RemoveFieldEffectNow()
        {
        }

        public void InitializeUnitEffect(Unit unit)
        {
        }

        public void InitializeBuildingEffect(Unit unit)
        {
            IUnityUnitVisualizer visualizer = unit.unitVisualizer as IUnityUnitVisualizer;
            if (visualizer != null)
            {
                affectedUnits.Add(unit);

                // This is true when the unit's player maps to team material index 0, which selects
                // the Red prefabs below; any other index keeps the Blue ones.
                bool teamIndex = GameCoordinator.instance.teamMaterialIndex[unit.unitStatsModifier.unitStats.playerIndex] == 0;

                GameObject unitEffectPrefab = towerEffectBlue;
                this.unitEndEffectPrefab = towerEndEffectBlue;

                if (unit.unitStatsModifier.unitStats.lifeStat.isCastle)
                {
                    unitEffectPrefab = castleEffectBlue;
                    if (teamIndex)
                    {
                        unitEffectPrefab = castleEffectRed;
                    }

                    unitEndEffectPrefab = castleEndEffectBlue;
                    if (teamIndex)
                    {
                        unitEndEffectPrefab = castleEndEffectRed;
                    }
                }
                else
                {
                    isTower = true;

                    unitEffectPrefab = towerEffectBlue;
                    if (teamIndex)
                    {
                        unitEffectPrefab = towerEffectRed;
                    }

                    unitEndEffectPrefab = towerEndEffectBlue;
                    if (teamIndex)
                    {
                        unitEndEffectPrefab = towerEndEffectRed;
                    }
                }

                // The effect uses the prefab's own rotation, not the building's. Castle effects
                // are turned for player 1 below, and tower effects are parented so they follow
                // their visualizer.
                GameObject unitEffect = GameObject.Instantiate(unitEffectPrefab, visualizer.transform.position, unitEffectPrefab.transform.rotation);

                if (unit.unitStatsModifier.unitStats.lifeStat.isCastle)
                {
                    if (unit.unitStatsModifier.unitStats.playerIndex == 1)
                    {
                        unitEffect.transform.Rotate(new Vector3(0f, 180f, 0f));
                    }
                }
                else
                {
                    unitEffect.transform.parent = visualizer.transform;
                }

                unitEffects.Add(unitEffect);
            }
        }

        public void RemoveBuildingEffect()
        {
            foreach (GameObject unitEffect in unitEffects)
            {
                GameObject.Destroy(unitEffect);
            }

            foreach (Unit affectedUnit in affectedUnits)
            {
                IUnityUnitVisualizer visualizer = affectedUnit.unitVisualizer as IUnityUnitVisualizer;
                if (visualizer != null)
                {
                    // A castle end effect is left unparented and turned for player 1, while a
                    // tower end effect is parented. Both are destroyed after one second.
                    GameObject unitEndEffect = GameObject.Instantiate(this.unitEndEffectPrefab, visualizer.transform.position, unitEndEffectPrefab.transform.rotation);

                    if (isTower)
                    {
                        unitEndEffect.transform.parent = visualizer.transform;
                    }
                    else
                    {
                        if (affectedUnit.unitStatsModifier.unitStats.playerIndex == 1)
                        {
                            unitEndEffect.transform.Rotate(new Vector3(0f, 180f, 0f));
                        }
                    }

                    GameObject.Destroy(unitEndEffect, 1f);
                }
            }

            // This destroys the visualizer itself, so it is the last call it handles.
            GameObject.Destroy(this.gameObject);
        }

        public float GetTargetReticleRadius()
        {
            return this.targetReticleRadius;
        }
    }
}
