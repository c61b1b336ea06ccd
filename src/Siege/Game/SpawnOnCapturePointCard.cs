/*
 * Lets a card place a helper unit either beside a capture point or beside the caster's castle,
 * replacing the unit recorded there before. A previous unit that is still alive is destroyed with
 * unresistable maximum damage before the new one is spawned and recorded. Both paths read the unit
 * to spawn from SpawnUnitRadiusCardStat.
 */
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class SpawnOnCapturePointCard : EnhanceCapturePointCard
	{
		public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
		{
			base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
		}

		public override void EnhanceCapturePoint(Unit capturePointUnit)
		{
			CapturePointEffect effect = capturePointUnit.GetAlwaysUpdateEffect<CapturePointEffect>();
			if (effect.enhancementUnit != null && effect.enhancementUnit.Alive)
			{
				effect.enhancementUnit.unitLife.TakeUnresistableDamage (effect.enhancementUnit, long.MaxValue);
			}
			SpawnUnitRadiusCardStat cardFactoryStats = cardStats as SpawnUnitRadiusCardStat;
			UnitStats spawnStats = gameSimulationContext.unitFactory.GetUnitStatForSpawn(cardFactoryStats.unitId, cardStats.playerIndex, cardStats.cardLevel, cardStats.manaCost);
			// The unit is placed along +X just outside the capture point, at the capture point's
			// radius plus the unit's own radius.
			long radius = capturePointUnit.spRadius + spawnStats.spatialStat.unitRadius;
			Vector2Fixed pos = capturePointUnit.Position + new Vector2Fixed(radius, 0);
			Unit enhancementUnit = gameSimulationContext.unitFactory.SpawnUnitOnFieldUnrestricted (cardStats.playerIndex, spawnStats, pos);
			effect.enhancementUnit = enhancementUnit;
			if (visualization != null)
			{
				visualization.InitializeFieldEffect (cardStats, pos);
			}

		}


		public override void EnhanceBaseInstead()
		{
			// Player 0 uses redCastleUnit, and any other index uses blueCastleUnit.
			Unit castleUnit = cardStats.playerIndex == 0 ? gameSimulationContext.redCastleUnit : gameSimulationContext.blueCastleUnit;
			if (gameSimulationContext.baseEnhancementUnits [cardStats.playerIndex] != null && gameSimulationContext.baseEnhancementUnits [cardStats.playerIndex].Alive)
			{
				gameSimulationContext.baseEnhancementUnits [cardStats.playerIndex].unitLife.TakeUnresistableDamage (gameSimulationContext.baseEnhancementUnits [cardStats.playerIndex], long.MaxValue);
			}

			SpawnUnitRadiusCardStat cardFactoryStats = cardStats as SpawnUnitRadiusCardStat;
			UnitStats spawnStats = gameSimulationContext.unitFactory.GetUnitStatForSpawn(cardFactoryStats.unitId, cardStats.playerIndex, cardStats.cardLevel, cardStats.manaCost);
			// The offset is 4000 along X and, along Y, the castle radius plus the unit radius plus
			// 2000. It points toward +Y for player 0 and -Y otherwise, so radii 3000 and 500 give
			// (4000, 5500) or (4000, -5500).
			long radius = castleUnit.spRadius + spawnStats.spatialStat.unitRadius + 2000;
			radius = cardStats.playerIndex == 0 ? radius : -radius;
			Vector2Fixed pos = castleUnit.Position + new Vector2Fixed(4000, radius);
			Unit enhancementUnit = gameSimulationContext.unitFactory.SpawnUnitOnFieldUnrestricted (cardStats.playerIndex, spawnStats, pos);
			gameSimulationContext.baseEnhancementUnits [cardStats.playerIndex] = enhancementUnit;
			if (visualization != null)
			{
				visualization.InitializeFieldEffect (cardStats, pos);
			}
		}

		/// <summary>
		/// Adds nothing to the base check.
		/// </summary>
		protected override bool CapturePointIsValid(CapturePointEffect capturePoint)
		{
			if(base.CapturePointIsValid(capturePoint))
			{
				return true;
			}
			return false;
		}

	}
}
