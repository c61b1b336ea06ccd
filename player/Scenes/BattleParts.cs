using System;
using System.Collections.Generic;
using System.Linq;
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
        /// unit gets the plain one.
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
            projectileFactory.AddComponent<ProjectileVisualizerFactory>();
            coordinator.projectileVisualizerFactory = projectileFactory;

            GameObject spellFactory = new GameObject("SpellVisualizerFactory");
            spellFactory.AddComponent<SpellVisualizerFactory>();
            coordinator.spellVisualizerFactory = spellFactory;

            coordinator.kingdomLoader = new GameObject("KingdomLoader").AddComponent<KingdomLoader>();
        }

        /// <summary>
        /// One player's battle camera rig, a root object of the scene being built.
        /// </summary>
        public static SiegeCameraControl Camera(string name, int playerIndex)
        {
            GameObject rig = new GameObject(name);
            rig.AddComponent<Camera>();
            SiegeCameraControl control = rig.AddComponent<SiegeCameraControl>();
            control.playerIndex = playerIndex;
            return control;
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
            }
            return prefabs;
        }
    }
}
