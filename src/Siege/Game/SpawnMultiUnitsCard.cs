/*
 * Spawns a group of units for a card after a delay, then removes itself. Initialize works out the
 * spawned unit stats once and stores them on the card stats. On the first update where
 * spawnInMilliseconds has passed, SimulationUpdate places the units. It uses SpawnBrambles for
 * spawnPattern 7 and SpawnUnits for all other patterns. It then waits out effectDisplayDuration.
 * Random offsets, rotations and slot choices are drawn from gameSimulationContext.randomSystem.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class SpawnMultiUnitsCard: Spell
	{
		private SpawnMultiUnitsCard.SpellState state;

		public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
		{
			SpawnMultiUnitsCardStat factoryStats = cardStats as SpawnMultiUnitsCardStat;
			base.Initialize (gameSimulationContext, playerIndex, position, cardStats);

			// The last argument spreads the mana cost over the spawned units in thousandths.
			// manaCost 4 and unitsPerSpawn 3 give 4000/3 = 1333 after truncation. A unitsPerSpawn
			// of 0 throws DivideByZeroException.
			factoryStats.spawnedUnitStats = gameSimulationContext.unitFactory.GetUnitStatForSpawn
					(
						factoryStats.unitId, 
						playerIndex,
						factoryStats.spawnedUnitLevel,
						factoryStats.manaCost * 1000 / factoryStats.unitsPerSpawn
					);
			
			visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer (factoryStats.spellId, this);
		}

		public override void CleanupReferences(IList<Dalvodor.Lockstep.Simulation.ILockstepSimulant> others)
		{
		}
		
		public override void RemovedFromSimulation()
		{
			visualization = null;
		}

		public override void SimulationUpdate (long elapsedMilliseconds)
		{
			SpawnMultiUnitsCardStat spawnMultiUnitsStats = cardStats as SpawnMultiUnitsCardStat;
			
			switch (state)
			{
				case SpellState.Running:
					// accumulatedMilliseconds is not reset when the state changes, so
					// effectDisplayDuration below is also measured from the card's start.
					if (accumulatedMilliseconds >= spawnMultiUnitsStats.spawnInMilliseconds)
					{
						if (spawnMultiUnitsStats.spawnPattern == 7)
						{
							SpawnBrambles(spawnMultiUnitsStats);
						}
						else
						{
							SpawnUnits(spawnMultiUnitsStats);
						}
						state = SpellState.EffectDelay;
					}
					break;

				case SpellState.EffectDelay:
					if (accumulatedMilliseconds > spawnMultiUnitsStats.effectDisplayDuration)
					{
						visualization.RemoveFieldEffectNow();
						gameSimulationContext.lockstepSimulation.RemoveSimulant(this);	
					}
					break;
			}
		}
		private void SpawnUnits(SpawnMultiUnitsCardStat spawnMultiUnitsStats)
		{
			// When more units are spawned than the pattern table has entries, the offsets cycle
			// through the table. Each offset is scaled by spellRadius/1000, so an entry (1000, 0)
			// with spellRadius 2500 becomes (2500, 0).
			for (int i = 0; i < spawnMultiUnitsStats.unitsPerSpawn; i++)
			{
				Vector2Fixed spawnPosition = Vector2Fixed.Zero;
				int index = i % GameConstants.spawnPointOffsets [spawnMultiUnitsStats.spawnPattern].Length;
				spawnPosition = GameConstants.spawnPointOffsets [spawnMultiUnitsStats.spawnPattern][index];

				spawnPosition = spawnPosition * spawnMultiUnitsStats.spellRadius / 1000;

				if(spawnMultiUnitsStats.spawnPositionOffset > 0)
				{
					spawnPosition = GetRandomOffset(spawnPosition, spawnMultiUnitsStats.spawnPositionOffset);
				}
				// For spell 77, the spell's own position is clamped to a Y between -53000 and
				// 53000. The change stays on the spell, so later iterations see the clamped value.
				if (spawnMultiUnitsStats.spellId == 77)
				{
					if(this.position.Y > 53000)
					{
						this.position.Y = 53000;
					}
					if(this.position.Y < -53000)
					{
						this.position.Y = -53000;
					}
				}
				Vector2Fixed spawnPosition2 = position + spawnPosition;
				// Owner 1 faces 180000 and owner 0 faces 0, unless a rotation is drawn with
				// genrand_intToN(360000).
				long spawnRot = (ownerIndex == 1 ? 180000 : 0);

				if(spawnMultiUnitsStats.spawnRandomRotation)
				{
					spawnRot = gameSimulationContext.randomSystem.genrand_intToN(360000);
				}
				if (spawnMultiUnitsStats.spellId == 77)
				{
					// Air drops are staggered by 250 ms per unit, so a base of 1000 gives 1000,
					// 1250 and 1500.
					long noAvoidanceMilliSecs = spawnMultiUnitsStats.noAvoidanceForMilliseconds + (i * 250);
					gameSimulationContext.unitFactory.AirDropUnitOnField (spawnMultiUnitsStats.playerIndex, spawnMultiUnitsStats.spawnedUnitStats, spawnPosition2, spawnRot, noAvoidanceMilliSecs);
				}
				else if(!spawnMultiUnitsStats.spawnInTerritory)
				{
					Unit unit = gameSimulationContext.unitFactory.SpawnUnitNoTerritory (spawnMultiUnitsStats.playerIndex, spawnMultiUnitsStats.spawnedUnitStats, spawnPosition2, spawnRot);
				}
				else
				{
					Unit unit = gameSimulationContext.unitFactory.SpawnUnitOnField (spawnMultiUnitsStats.playerIndex, spawnMultiUnitsStats.spawnedUnitStats, spawnPosition2, spawnRot);
                    // Territory spawns that can move get a MoveToEnemyCastleEffect lasting
                    // noAvoidanceForMilliseconds; units with NoMovement get none.
                    if (!(unit.unitMovement is NoMovement))
                    {
                        MoveToEnemyCastleEffect moveToCastleEffect = new MoveToEnemyCastleEffect();
                        moveToCastleEffect.millisecondsTillEffectExpires = spawnMultiUnitsStats.noAvoidanceForMilliseconds;
                        unit.AddIntrinsicEffect(moveToCastleEffect);
                    }
				}


			}
		}

		/// <summary>
		/// Builds clusters. The first positions come from the pattern table and are stored in eight
		/// slots by index mod 8. Each further unit picks a random slot and steps one unit diameter
		/// out from it at a random angle near the slot's direction. It then replaces that slot, so
		/// chains grow outward. At least eight units are spawned, even when unitsPerSpawn is
		/// smaller.
		/// </summary>
		private void SpawnBrambles(SpawnMultiUnitsCardStat spawnMultiUnitsStats)
		{
			int initOffsetSlots = 8;
			int numOffsetSlots = (int) IntExtensions.Max(initOffsetSlots, spawnMultiUnitsStats.unitsPerSpawn);
			Vector2Fixed[] offsetSlots;
			offsetSlots = new Vector2Fixed[initOffsetSlots];
			for (int i = 0; i < numOffsetSlots; i++)
			{
				Vector2Fixed spawnPosition = Vector2Fixed.Zero;
				if (i < GameConstants.spawnPointOffsets [spawnMultiUnitsStats.spawnPattern].Length)
				{
					int index = i % GameConstants.spawnPointOffsets [spawnMultiUnitsStats.spawnPattern].Length;
					spawnPosition = GameConstants.spawnPointOffsets [spawnMultiUnitsStats.spawnPattern][index];
					spawnPosition = spawnPosition * spawnMultiUnitsStats.spellRadius / 1000;
					if (spawnMultiUnitsStats.spawnPositionOffset > 0)
					{
						spawnPosition = GetRandomOffset (spawnPosition, spawnMultiUnitsStats.spawnPositionOffset);
					}
					offsetSlots[i % initOffsetSlots] = spawnPosition;
				}
				else
				{
					int randomOffset = gameSimulationContext.randomSystem.genrand_intToN (initOffsetSlots);
					Vector2Fixed offsetPos = offsetSlots [randomOffset];
					long width = spawnMultiUnitsStats.spawnedUnitStats.spatialStat.unitRadius * 2;
					int angle = (int)Trig.Atan2Deg (offsetPos.Y, offsetPos.X);
					angle = angle + gameSimulationContext.randomSystem.genrand_intOnInterval (-90000, 90000);
					angle = angle / 1000;
					spawnPosition = offsetPos;
					spawnPosition.X += width * Trig.Cos (angle) / 1000;
					spawnPosition.Y += width * Trig.Sin (angle) / 1000;
					offsetSlots [randomOffset] = spawnPosition;
				}
				Vector2Fixed spawnPosition2 = position + spawnPosition;
				long spawnRot = (ownerIndex == 1 ? 180000 : 0);
				if (spawnMultiUnitsStats.spawnRandomRotation)
				{
					spawnRot = gameSimulationContext.randomSystem.genrand_intToN (360000);
				}
				Unit unit = gameSimulationContext.unitFactory.SpawnUnitOnField (spawnMultiUnitsStats.playerIndex, spawnMultiUnitsStats.spawnedUnitStats, spawnPosition2, spawnRot);
                // Bramble units that carry a DamageAndDecayEffect are told how far from the spell
                // centre they stand and what the spell radius is.
                DamageAndDecayEffect damageEffect = unit.GetUnitEffect<DamageAndDecayEffect>();
                if (damageEffect != null)
                {
                    damageEffect.distanceFromCenter = spawnPosition.Length;
                    damageEffect.spellRadius = spawnMultiUnitsStats.spellRadius;
                }
			}
		}

		/// <summary>
		/// Moves pos by a distance drawn with genrand_intToN(maxOffset), at a whole-degree angle
		/// drawn with genrand_intToN(360). The Trig results are divided by 1000 to return to
		/// position units. Each call makes two draws.
		/// </summary>
		private Vector2Fixed GetRandomOffset(Vector2Fixed pos, int maxOffset)
		{
			int randomDist = gameSimulationContext.randomSystem.genrand_intToN (maxOffset);
			int randomAngle = gameSimulationContext.randomSystem.genrand_intToN (360);
			pos.X += randomDist * Trig.Cos (randomAngle) / 1000;
			pos.Y += randomDist * Trig.Sin(randomAngle) / 1000;
			return pos;
		}

		public override void CardStart ()
		{
			base.CardStart ();
			state = SpawnMultiUnitsCard.SpellState.Running;
			SpawnMultiUnitsCardStat factoryStats = cardStats as SpawnMultiUnitsCardStat;
			visualization.InitializeFieldEffect (factoryStats, position);
		}


		private enum SpellState
		{
			NotStarted,
			Running,
			EffectDelay
		}
	}
}
