/*
 * Maps card ids to prefab references set in the inspector and turns them into spell visualizers in
 * three ways. CreateVisualizer clones the prefab at the spell position and, for the two
 * visualizers that need their card, assigns it before returning. CreateDummyVisualizer clones the
 * prefab at the world origin with no card attached and returns the GameObject. GetSpellVisualizer
 * returns the prefab reference itself without cloning it. For an unknown id the three methods
 * differ: they throw, return null, or fall back to nullVisualizer.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Spell Visualizer Factory that allows dependency injection of UnityEngine gameobjects as spell visualizers.
    /// </summary>
    public class SpellVisualizerFactory : MonoBehaviour, ISpellVisualizerFactory
    {
        /// <summary>
        /// Only GetSpellVisualizer uses this, as its default. The other two methods have no case
        /// that falls back to it.
        /// </summary>
        public RadiusSpellVisualization nullVisualizer;
        public SpawnMultiUnitsSpellVisualization landminesVisualizer;
        /// <summary>
        /// Several cards share one visualizer class but point to separate prefabs. For example,
        /// BombingRun and ArtilleryBarage both use ArtilleryBarrageVisualization, and each has its
        /// own prefab field.
        /// </summary>
        public ArtilleryBarrageVisualization bombingRunVisualizer;
        public StrafingRunVisualization strafingRunVisualizer;
        public RadiusSpellVisualization paratroopersVisualizer;
        public SpawnMultiUnitsSpellVisualization barbedWireVisualizer;
        public BombSpellVisualization fireBombVisualizer;
        public ArtilleryBarrageVisualization artilleryBarrageVisualizer;
        public SpawnMultiUnitsSpellVisualization tankTrapsVisualizer;
        public SpawnMultiUnitsSpellVisualization antiTankMinesVisualizer;
        public RadiusSpellVisualization radioTowerVisualizer;
        public RadiusSpellVisualization chargeVisualizer;
        public RadiusSpellVisualization fortifyVisualizer;
        public BombSpellVisualization rocketStrikeVisualizer;
        public CarpetBombVisualization carpetBombVisualizer;
        public RadiusSpellVisualization lastStandVisualizer;
        public BombSpellVisualization diveBombVisualizer;
        public RadiusSpellVisualization bunkerRocketsVisualizer;
        public PropagandaVisualization propagandaVisualizer;

        /// <summary>
        /// Instantiate on a component clones that component's whole GameObject and returns the
        /// matching component on the clone. Every case places the clone at the spell's position
        /// converted to a Vector3, with no rotation; team facing is applied later in each
        /// visualizer's InitializeFieldEffect. The caller owns the returned instance.
        /// </summary>
        public ISpellVisualizer CreateVisualizer(int cardId, Spell spell)
        {
            switch (cardId)
            {
                // Landmines, BarbedWire, TankTraps and AntiTankMines all use
                // SpawnMultiUnitsSpellVisualization, so none of them scales its field effect to a
                // spell radius.
                case CardId.Landmines:
                    {
                        return Instantiate(landminesVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }

                case CardId.BombingRun:
                    {
                        return Instantiate(bombingRunVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }

                // StrafingRunVisualization reads moveVector from this card when its field effect
                // starts, so the card must be set here, before InitializeFieldEffect. If the spell
                // is not a StrafingRunCard, the as cast stores null.
                case CardId.StrafingRun:
                    {
                        StrafingRunVisualization strafingRun = Instantiate(strafingRunVisualizer, spell.position.ToVector3(), Quaternion.identity);
                        strafingRun.strafingRunCard = spell as StrafingRunCard;
                        return strafingRun;
                    }

                case CardId.Paratroopers:
                    {
                        return Instantiate(paratroopersVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }

                case CardId.BarbedWire:
                    {
                        return Instantiate(barbedWireVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }

                // FireBomb, RocketStrike and DiveBomb share BombSpellVisualization, each through
                // its own prefab.
                case CardId.FireBomb:
                    {
                        return Instantiate(fireBombVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }

                case CardId.ArtilleryBarage:
                    {
                        return Instantiate(artilleryBarrageVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }

                case CardId.TankTraps:
                    {
                        return Instantiate(tankTrapsVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }

                case CardId.AntiTankMines:
                    {
                        return Instantiate(antiTankMinesVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }

                case CardId.RadioTower:
                    {
                        return Instantiate(radioTowerVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }

                case CardId.Charge:
                    {
                        return Instantiate(chargeVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }

                case CardId.Fortify:
                    {
                        return Instantiate(fortifyVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }

                case CardId.RocketStrike:
                    {
                        return Instantiate(rocketStrikeVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }
                // No card is assigned here. CarpetBombVisualization takes its movement from the
                // CardStat passed to InitializeFieldEffect instead.
                case CardId.CarpetBombing:
                    {
                        return Instantiate(carpetBombVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }

                case CardId.LastStand:
                    {
                        return Instantiate(lastStandVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    };

                case CardId.DiveBomb:
                    {
                        return Instantiate(diveBombVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }

                case CardId.BunkerRockets:
                    {
                        return Instantiate(bunkerRocketsVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    }

                // As with the strafing run, PropagandaVisualization needs its card's moveVector
                // when the effect starts, so the card is set before the instance is returned.
                case CardId.PropagandaRaid:
                    {
                        PropagandaVisualization propaganda = Instantiate(propagandaVisualizer, spell.position.ToVector3(), Quaternion.identity);
                        propaganda.propagandaCard = spell as PropagandaCard;
                        return propaganda;
                    }

                // An unmapped id throws here instead of returning a fallback, because a real spell
                // with no visualizer is treated as an error.
                default:
                    {
                        throw new System.ArgumentOutOfRangeException(nameof(cardId));
                    }
            }
        }

        /// <summary>
        /// Clones the same prefabs as CreateVisualizer but at Vector3.zero, and returns the
        /// GameObject rather than the interface. No card is attached, so the clone holds only what
        /// the prefab itself carries. The caller owns the clone and must destroy it.
        /// </summary>
        public GameObject CreateDummyVisualizer(int cardId)
        {
            switch (cardId)
            {
                case CardId.Landmines:
                    {
                        return Instantiate(landminesVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }

                case CardId.BombingRun:
                    {
                        return Instantiate(bombingRunVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }

                // Unlike CreateVisualizer, strafingRunCard is left unset on this clone.
                case CardId.StrafingRun:
                    {
                        return Instantiate(strafingRunVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }

                case CardId.Paratroopers:
                    {
                        return Instantiate(paratroopersVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }

                case CardId.BarbedWire:
                    {
                        return Instantiate(barbedWireVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }

                case CardId.FireBomb:
                    {
                        return Instantiate(fireBombVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }

                case CardId.ArtilleryBarage:
                    {
                        return Instantiate(artilleryBarrageVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }

                case CardId.TankTraps:
                    {
                        return Instantiate(tankTrapsVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }

                case CardId.AntiTankMines:
                    {
                        return Instantiate(antiTankMinesVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }

                case CardId.RadioTower:
                    {
                        return Instantiate(radioTowerVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }

                case CardId.Charge:
                    {
                        return Instantiate(chargeVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }

                case CardId.Fortify:
                    {
                        return Instantiate(fortifyVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }

                case CardId.RocketStrike:
                    {
                        return Instantiate(rocketStrikeVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }
                case CardId.CarpetBombing:
                    {
                        return Instantiate(carpetBombVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }

                case CardId.LastStand:
                    {
                        return Instantiate(lastStandVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    };
                case CardId.DiveBomb:
                    {
                        return Instantiate(diveBombVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }
                case CardId.BunkerRockets:
                    {
                        return Instantiate(bunkerRocketsVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }
                // Unlike CreateVisualizer, propagandaCard is left unset on this clone.
                case CardId.PropagandaRaid:
                    {
                        return Instantiate(propagandaVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    }

                // An unknown id yields null, so callers must check the result before using it.
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// Returns the inspector-assigned prefab directly, with no clone and no card. Anything the
        /// caller changes on the result changes the shared prefab reference that later
        /// CreateVisualizer calls will clone.
        /// </summary>
        public ISpellVisualizer GetSpellVisualizer(int cardId)
        {
            switch (cardId)
            {
                case CardId.Landmines:
                    {
                        return landminesVisualizer;
                    }

                case CardId.BombingRun:
                    {
                        return bombingRunVisualizer;
                    }

                case CardId.StrafingRun:
                    {
                        return strafingRunVisualizer;
                    }

                case CardId.Paratroopers:
                    {
                        return paratroopersVisualizer;
                    }

                case CardId.BarbedWire:
                    {
                        return barbedWireVisualizer;
                    }

                case CardId.FireBomb:
                    {
                        return fireBombVisualizer;
                    }

                case CardId.ArtilleryBarage:
                    {
                        return artilleryBarrageVisualizer;
                    }

                case CardId.TankTraps:
                    {
                        return tankTrapsVisualizer;
                    }

                case CardId.AntiTankMines:
                    {
                        return antiTankMinesVisualizer;
                    }

                case CardId.RadioTower:
                    {
                        return radioTowerVisualizer;
                    }

                case CardId.Charge:
                    {
                        return chargeVisualizer;
                    }

                case CardId.Fortify:
                    {
                        return fortifyVisualizer;
                    }

                case CardId.RocketStrike:
                    {
                        return rocketStrikeVisualizer;
                    }
                case CardId.CarpetBombing:
                    {
                        return carpetBombVisualizer;
                    }

                case CardId.LastStand:
                    {
                        return lastStandVisualizer;
                    }

                case CardId.DiveBomb:
                    {
                        return diveBombVisualizer;
                    }

                case CardId.BunkerRockets:
                    {
                        return bunkerRocketsVisualizer;
                    }

                case CardId.PropagandaRaid:
                    {
                        return propagandaVisualizer;
                    }

                // An unknown id falls back to nullVisualizer, so this method never throws. It can
                // still return null if that field was left unassigned.
                default:
                    {
                        return nullVisualizer;
                    }
            }
        }
    }
}
