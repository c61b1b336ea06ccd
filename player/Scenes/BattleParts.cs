using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Start
{
    /// <summary>
    /// What every battle scene holds beside its coordinator: the simulation's log, the three
    /// visualizer factories with their unit prefabs, the kingdom loader and the players' cameras.
    /// </summary>
    public static class BattleParts
    {
        /// <summary>
        /// The unit prefabs by unit name, for the units with a visualizer of their own; every other
        /// unit gets TrebuchetUnitVisualizer, which adds nothing to UnitVisualizer's behaviour but a
        /// sound.
        /// </summary>
        static readonly Dictionary<string, Type> unitVisualizerTypes = new Dictionary<string, Type>
        {
            { "KingdomTower", typeof(KingdomTowerUnitVisualizer) },
            { "KingdomCastle", typeof(KingdomCastleUnitVisualizer) },
            { "DestructibleObject", typeof(DestructibleObjectUnitVisualizer) },
            { "Sniper", typeof(SniperUnitVisualizer) },
            { "Trebuchet", typeof(TrebuchetUnitVisualizer) },
            { "Landmine", typeof(LandmineUnitVisualizer) },
            { "AntiTankMine", typeof(LandmineUnitVisualizer) },
            { "MachineGunNest", typeof(MachineGunNestUnitVisualizer) },
            { "CombatEngineer", typeof(CombatEngineerUnitVisualizer) },
            { "Commando", typeof(CommandoUnitVisualizer) },
            { "Flamethrower", typeof(FlamethrowerUnitVisualizer) },
            { "Grenadier", typeof(GrenadierUnitVisualizer) },
            { "Radioman", typeof(RadiomanUnitVisualizer) },
            { "PillBox", typeof(PillBoxUnitVisualizer) },
            { "LightTank", typeof(TankUnitVisualizer) },
            { "MediumTank", typeof(TankUnitVisualizer) },
            { "HeavyTank", typeof(TankUnitVisualizer) },
            { "TankDestroyer", typeof(TankUnitVisualizer) },
            { "SuperHeavyTank", typeof(SuperHeavyTankUnitVisualizer) },
            { "FlameTank", typeof(FlameTankUnitVisualizer) },
            { "HalfTrack", typeof(HalfTrackUnitVisualizer) },
            { "RadiomanJeep", typeof(VehicleUnitVisualizer) },
            { "TroopTransport", typeof(VehicleUnitVisualizer) },
            { "Howitzer", typeof(VehicleUnitVisualizer) },
            { "Outpost", typeof(BuildingUnitVisualizer) },
            { "RadioTower", typeof(BuildingUnitVisualizer) },
            { "BunkerRockets", typeof(BuildingUnitVisualizer) },
            { "AmmoDrop", typeof(BuildingUnitVisualizer) },
            { "TankTrap", typeof(DestructionLevelsUnitVisualizer) },
            { "BarbedWire", typeof(DestructionLevelsUnitVisualizer) },
        };

        /// <summary>
        /// Gives the coordinator its log, factories and kingdom loader, each a root object of the
        /// scene being built.
        /// </summary>
        public static void Equip(GameCoordinator coordinator)
        {
            GameObject log = new GameObject("GameLog");
            log.AddComponent<UnityGameLog>();
            coordinator.logObject = log;

            GameObject unitFactory = new GameObject("UnitVisualizerFactory");
            UnitVisualizerFactory units = unitFactory.AddComponent<UnitVisualizerFactory>();
            units.unitVisualizers = UnitPrefabs(unitFactory.transform);
            // No effect has a prefab, so none is shown; the colours are one per team side.
            units.unitEffectVisualizers = new GameObject[Enum.GetValues(typeof(GameConstants.UnitEffectId)).Cast<int>().Max() + 1];
            units.damageColor = new[] { Color.white, Color.white };
            units.towerFlashColor = new[] { Color.white, Color.white };
            units.deathColor = Color.black;
            coordinator.unitVisualizerFactory = unitFactory;

            GameObject projectileFactory = new GameObject("ProjectileVisualizerFactory");
            GivePrefabs(projectileFactory.AddComponent<ProjectileVisualizerFactory>());
            coordinator.projectileVisualizerFactory = projectileFactory;

            GameObject spellFactory = new GameObject("SpellVisualizerFactory");
            SpellVisualizerFactory spells = spellFactory.AddComponent<SpellVisualizerFactory>();
            GivePrefabs(spells);
            // Paratroopers come as a spawn card, whose stats have no radius to scale a field effect by.
            spells.paratroopersVisualizer.fieldEffectPrefab = null;
            coordinator.spellVisualizerFactory = spellFactory;

            coordinator.kingdomLoader = new GameObject("KingdomLoader").AddComponent<KingdomLoader>();
        }

        /// <summary>
        /// One player's battle camera rig, a root object of the scene being built: behind the
        /// player's own end of the field, looking down on it toward the enemy.
        /// </summary>
        public static SiegeCameraControl CameraRig(string name, int playerIndex)
        {
            GameObject rig = new GameObject(name);
            rig.transform.position = new Vector3(0f, 35f, playerIndex == 0 ? -55f : 55f);
            rig.transform.rotation = Quaternion.Euler(50f, playerIndex == 0 ? 0f : 180f, 0f);
            rig.AddComponent<Camera>();
            SiegeCameraControl control = rig.AddComponent<SiegeCameraControl>();
            control.playerIndex = playerIndex;
            return control;
        }

        /// <summary>
        /// Sets each of the factory's prefab fields (a visualizer of the game's own) to a prefab
        /// carrying that visualizer, kept under an inactive holder.
        /// </summary>
        static void GivePrefabs(MonoBehaviour factory)
        {
            GameObject holder = new GameObject("Prefabs");
            holder.SetActive(false);
            holder.transform.SetParent(factory.transform, false);
            foreach (FieldInfo field in factory.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type type = field.FieldType;
                if (!typeof(MonoBehaviour).IsAssignableFrom(type) || type.IsAbstract || type.Assembly != typeof(GameCoordinator).Assembly || field.GetValue(factory) as UnityEngine.Object != null)
                {
                    continue;
                }
                GameObject prefab = new GameObject(field.Name);
                prefab.transform.SetParent(holder.transform, false);
                field.SetValue(factory, prefab.AddComponent(type));
            }
        }

        /// <summary>
        /// The prefabs, indexed by unit id, kept under an inactive holder so that none of them runs.
        /// </summary>
        static MonoBehaviour[] UnitPrefabs(Transform factory)
        {
            GameObject holder = new GameObject("UnitPrefabs");
            holder.SetActive(false);
            holder.transform.SetParent(factory, false);

            MonoBehaviour[] prefabs = new MonoBehaviour[Names.UnitNames.Length];
            for (int unitId = 1; unitId < prefabs.Length; unitId++)
            {
                string unitName = Names.UnitNames[unitId];
                Type visualizerType;
                if (!unitVisualizerTypes.TryGetValue(unitName, out visualizerType))
                {
                    visualizerType = typeof(TrebuchetUnitVisualizer);
                }
                GameObject prefab = new GameObject(unitName);
                prefab.transform.SetParent(holder.transform, false);
                prefabs[unitId] = (MonoBehaviour)prefab.AddComponent(visualizerType);
                LandmineUnitVisualizer mine = prefabs[unitId] as LandmineUnitVisualizer;
                if (mine != null)
                {
                    // The effect a mine plays when it goes off, one for each team side.
                    mine.triggeredEffects = new[] { SceneObjects.Child(prefab, "TriggeredEffect0").AddComponent<ParticleSystem>(), SceneObjects.Child(prefab, "TriggeredEffect1").AddComponent<ParticleSystem>() };
                }
            }
            return prefabs;
        }
    }
}
