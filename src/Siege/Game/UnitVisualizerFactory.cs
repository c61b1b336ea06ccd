/*
 * Creates unit and effect visualizers by instantiating prefabs from arrays indexed by unit or
 * effect identifier, spawning them at the unit's position and initializing them with that unit.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class UnitVisualizerFactory : MonoBehaviour, IUnitVisualizerFactory
    {
        public Color deathColor;
        public Color[] damageColor;
        public Color[] towerFlashColor;
        public Material unspawnMaterial;
        public Material nullMaterial;
        public MonoBehaviour[] unitVisualizers;
        public GameObject[] unitEffectVisualizers;

        public IUnitVisualizer CreateVisualizer(int unitIdentifier, Unit unit, int playerIndex)
        {
            // The prefab's component must implement IUnitVisualizer; otherwise the as-cast yields
            // null and Init throws.
            var newVisualizer = Instantiate(unitVisualizers[(int)unitIdentifier], unit.Position.ToVector3(), Quaternion.identity) as IUnitVisualizer;
            newVisualizer.Init(unit);

            return newVisualizer;
        }

        /// <summary>
        /// Dummy copies spawn at the origin and are not initialized with any unit.
        /// </summary>
        public GameObject CreateDummyVisualizer(int unitIdentifier)
        {
            var newVisualizer = Instantiate(unitVisualizers[(int)unitIdentifier], Vector3.zero, Quaternion.identity);

            return newVisualizer.gameObject;
        }

        public void LoadUnitResources(int unitIdentifier)
        {
        }

        public IUnitEffectVisualizer CreateEffectVisualizer(GameConstants.UnitEffectId effectIdentifier, Unit unit)
        {
            // Returns null when the unit has no visualizer or the effect slot has no prefab.
            if (unit.unitVisualizer == null) { return null; }
            if (unitEffectVisualizers[(int)effectIdentifier] == null) { return null; }

            var newVisualizer = Instantiate(unitEffectVisualizers[(int)effectIdentifier], unit.Position.ToVector3(), Quaternion.identity);
            var effect = newVisualizer.GetComponent<IUnitEffectVisualizer>();
            effect.Init(unit);

            return effect;
        }
    }
}
