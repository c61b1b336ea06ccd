using System;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Start
{
    /// <summary>
    /// Build indexes 5 to 13: the battlefield of each kingdom, in KingdomId order, that
    /// KingdomLoader adds beside a battle. Each holds its KingdomAssetTracker with both players'
    /// castle and towers, and the DestructionManager that vehicles knock the scenery through, with
    /// a decal pool for each kind of mark.
    /// </summary>
    public static class KingdomScenes
    {
        public const int FirstBuildIndex = 5;

        public static void Register()
        {
            for (KingdomId kingdom = KingdomId.Poland; kingdom <= KingdomId.Berlin; kingdom++)
            {
                string name = "Kingdom" + kingdom;
                SceneManager.RegisterScene(FirstBuildIndex + (int)kingdom, name, () => Build(name));
            }
        }

        static void Build(string name)
        {
            GameObject field = new GameObject(name);
            KingdomAssetTracker tracker = field.AddComponent<KingdomAssetTracker>();
            tracker.castles = new KingdomCastleVisualizer[2];
            tracker.frontTowers = new KingdomTowerVisualizer[2];
            tracker.backTowers = new KingdomTowerVisualizer[2];
            for (int player = 0; player < 2; player++)
            {
                tracker.castles[player] = SceneObjects.Child(field, "Castle" + player).AddComponent<KingdomCastleVisualizer>();
                tracker.frontTowers[player] = SceneObjects.Child(field, "FrontTower" + player).AddComponent<KingdomTowerVisualizer>();
                tracker.backTowers[player] = SceneObjects.Child(field, "BackTower" + player).AddComponent<KingdomTowerVisualizer>();
            }
            tracker.destructibleObjects = new DestructibleObject[0];

            DestructionManager destruction = new GameObject("DestructionManager").AddComponent<DestructionManager>();
            destruction.decalPools = new DecalPool[Enum.GetValues(typeof(DestructionManager.DecalType)).Length];
            for (int i = 0; i < destruction.decalPools.Length; i++)
            {
                GameObject pool = SceneObjects.Child(destruction.gameObject, ((DestructionManager.DecalType)i) + "Decals");
                pool.AddComponent<ParticleSystem>();
                destruction.decalPools[i] = pool.AddComponent<DecalPool>();
            }
        }
    }
}
