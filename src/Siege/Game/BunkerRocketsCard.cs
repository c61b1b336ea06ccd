/*
 * Turns a played bunker-rockets card into a rocket unit held on a tower inside the spell radius.
 * Initialize sets up the base spell and its visualizer. CardStart picks the tower, spawns a
 * damage-immune unit there and attaches a tower effect that holds the unit. SimulationUpdate
 * removes the spell once its effect duration has passed.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class BunkerRocketsCard : Spell
	{
		public override void Initialize( GameSimulationContext gameSimulationContext, int playerIndex,  Vector2Fixed position, CardStat cardStats )
		{
			RadiusSpellCardStat stats = cardStats as RadiusSpellCardStat;

			base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
			// The visualizer is created after the base Initialize and is chosen by the stat's
			// spellId.
			this.visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(stats.spellId, this);
		}

		public override void CleanupReferences( IList<Dalvodor.Lockstep.Simulation.ILockstepSimulant> others )
		{

		}

		public override void RemovedFromSimulation()
		{
			visualization = null;
		}

		public override void SimulationUpdate(long elapsedMilliseconds)
		{
			RadiusSpellCardStat stats = cardStats as RadiusSpellCardStat;
			
			// Once accumulated time reaches effectDuration, the field effect is removed and the
			// spell leaves the simulation. The tower effect that holds the rocket unit gets its
			// own timer of the same length in CardStart.
			if(accumulatedMilliseconds >= stats.effectDuration)
			{
				visualization.RemoveFieldEffectNow();
				gameSimulationContext.lockstepSimulation.RemoveSimulant( this );
			}
		}

		public override void CardStart()
		{
			base.CardStart();

			RadiusSpellCardStat stats = cardStats as RadiusSpellCardStat;
			
			// Player 0 checks the red towers and player 1 the blue ones. The fore tower is tested
			// first, so it wins when both towers lie within spellRadius of the position; when
			// neither does, nothing is spawned.
			Unit target = null;
			if( cardStats.playerIndex == 0)
			{
				if( Dalvodor.Lockstep.SpatialSystem.SpatialPartition.ObjectInRadius( position, stats.spellRadius, gameSimulationContext.redForeTowerUnit) )
					target = gameSimulationContext.redForeTowerUnit;
				else if( Dalvodor.Lockstep.SpatialSystem.SpatialPartition.ObjectInRadius( position, stats.spellRadius, gameSimulationContext.redBackTowerUnit) )
					target = gameSimulationContext.redBackTowerUnit;
			}
			else
			{
				if( Dalvodor.Lockstep.SpatialSystem.SpatialPartition.ObjectInRadius( position, stats.spellRadius, gameSimulationContext.blueForeTowerUnit) )
					target = gameSimulationContext.blueForeTowerUnit;
				else if( Dalvodor.Lockstep.SpatialSystem.SpatialPartition.ObjectInRadius( position, stats.spellRadius, gameSimulationContext.blueBackTowerUnit) )
					target = gameSimulationContext.blueBackTowerUnit;
			}

			
			if( target != null && target.Alive )
			{
				// Create the rocket unit that will shoot
				SpawnUnitRadiusCardStat spawnUnitCardStat = cardStats as SpawnUnitRadiusCardStat;
				// The unit's stats are built from this card's own level and mana cost, and the
				// unit is placed at the chosen tower's position.
				UnitStats mossetStat = gameSimulationContext.unitFactory.GetUnitStatForSpawn( spawnUnitCardStat.unitId, cardStats.playerIndex, cardStats.cardLevel, cardStats.manaCost );
				Unit mosset = gameSimulationContext.unitFactory.SpawnUnitOnFieldUnrestricted( cardStats.playerIndex, mossetStat, target.Position );
				
				// If it is the fore tower the spawned unit needs to shoot the other way
				if( target == gameSimulationContext.blueForeTowerUnit ||
				    target == gameSimulationContext.redForeTowerUnit )
				{
					// Mirrors each attack offset by negating X, so (3, 5) becomes (-3, 5). The
					// cast assumes the unit's attack modifier is a MultipleAttackStatModifier.
					Vector2FixedModifier[] modifiers = (mosset.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackPositionOffsets;
					for( int i = 0; i < modifiers.Length; ++i )
					{
						modifiers[i].SetValue( new Vector2Fixed( -modifiers[i].GetValueX(), modifiers[i].GetValueY()) );
					}
				}
				
				mosset.unitLife.SetDamageImmune();
				
				// The tower gets an effect that holds the spawned unit until the effect expires.
				BunkerRocketsEffect modifier = new BunkerRocketsEffect();
					
					modifier.millisecondsTillEffectExpires = stats.effectDuration;
					modifier.rocketUnit = mosset;
				
				target.AddEffect(modifier);

				if (visualization != null)
				{
					visualization.InitializeFieldEffect(cardStats, target.Position);
				}
			}
		}
	}
}
