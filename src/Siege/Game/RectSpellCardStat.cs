/*
 * Rectangle-shaped counterpart of the radius spell stats. Initialize reads the per-level rectangle
 * size and targeting stats and builds the same flag and unit predicates. RectSpellTargetingHandler
 * copies the rectangle onto its overlap shape and lists the units that pass both.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class RectSpellCardStat : CardStat 
	{
		public int spellId = 0;
		private int targetSearchFlags;
		public int effectDuration;
		public bool affectsFlyingUnits;
		public bool canTargetBuildings;
		public bool canTargetTroops;
		public bool canTargetTitans;
		public Predicate<int> FlagValidityCheck;
		public Predicate<Unit> UnitValidityCheck;
		public int height;
		public int width;
		public int shapeRadius;
		
		public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
		{
			base.Initialize (rule, playerIndex, cardLevel);

			height = rule.Stats ["rectHeight"] [cardLevel];
			width = rule.Stats ["rectWidth"] [cardLevel];
			// The bounding radius comes from half the height and half the width. Height 4000 and
			// width 3000 give 16000000/4/1000 = 4000 plus 9000000/4/1000 = 2250, so 6250 is passed
			// to ISqrtFixed.
			shapeRadius = (int)IntExtensions.ISqrtFixed(height * height / 4 / 1000L + width * width / 4 / 1000L);

			spellId = rule.CardId;
			effectDuration = rule.Stats ["effectDuration"] [cardLevel];
			canTargetBuildings = rule.Stats ["canTargetBuildings"] [cardLevel] != 0 ? true : false;
			canTargetTroops = rule.Stats ["canTargetTroops"] [cardLevel] != 0 ? true : false;
			canTargetTitans = rule.Stats ["canTargetTitans"] [cardLevel] != 0 ? true : false;

			// As for radius spells, bit 1 marks player 0's side and bit 2 marks player 1's side.
			// Which bit is set depends on whether the rule allows allies or enemies.
			if (rule.Stats ["canTargetAllies"] [cardLevel] != 0)
			{
				if (playerIndex == 0)
				{
					targetSearchFlags = targetSearchFlags | 1;
				}
				else if (playerIndex == 1)
				{
					targetSearchFlags = targetSearchFlags | 2;
				}
			}
			if (rule.Stats ["canTargetEnemies"] [cardLevel] != 0)
			{
				if (playerIndex == 0)
				{
					targetSearchFlags = targetSearchFlags | 2;
				}
				else if (playerIndex == 1)
				{
					targetSearchFlags = targetSearchFlags | 1;
				}
			}
			targetSearchFlags |= 4;
			if (rule.Stats ["affectsFlyingUnits"] [cardLevel] != 0)
			{
				targetSearchFlags |= 8;
			}
			if (rule.Stats.ContainsKey ("affectsWispUnits") && rule.Stats ["affectsWispUnits"] [cardLevel] != 0)
			{
				targetSearchFlags |= 16;
			}
			FlagValidityCheck = new Predicate<int> (delegate(int targetObjectFlags)
			{
				return GameConstants.DoesTargetObjectMatchSearchFlags (targetObjectFlags, targetSearchFlags);
			});
			UnitValidityCheck = new Predicate<Unit> (IsTargetUnitValid);
		}

		/// <summary>
		/// Unlike the radius version, this has no alive check and no spawning-unit exception. It
		/// rejects buildings, titans or non-building troops when the rule does not allow them, and
		/// it rejects any spell-immune unit.
		/// </summary>
		public virtual bool IsTargetUnitValid(Unit targetUnit)
		{
			if (!canTargetBuildings && targetUnit.unitStatsModifier.lifeStat.isBuilding)
			{
				return false;
			}
			if (!canTargetTitans && targetUnit.unitStatsModifier.lifeStat.isTitan)
			{
				return false;
			}
			if (!canTargetTroops && !targetUnit.unitStatsModifier.lifeStat.isBuilding)
			{
				return false;
			}
			if (targetUnit.unitStatsModifier.lifeStat.isSpellImmune)
			{
				return false;
			}
			return true;
		}
	}

	public class RectSpellTargetingHandler : Dalvodor.Lockstep.SpatialSystem.OverlapRect
	{
		/// <summary>
		/// Runs lazily as an iterator: the rectangle and the precomputed shapeRadius are copied
		/// onto this handler only when enumeration starts.
		/// </summary>
		public IEnumerable<Unit> GetInitialTargets(GameSimulationContext gameSimulationContext, Vector2Fixed origin, CardStat cardStats)
		{
			RectSpellCardStat rectSpellStats = (RectSpellCardStat)cardStats;

			this.centerPoint = origin;
			this.height = rectSpellStats.height;
			this.width = rectSpellStats.width;
			this.shapeRadius = rectSpellStats.shapeRadius;


			IEnumerable<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> hits = gameSimulationContext.spatialPartition.ListOverlappedObjects (this, rectSpellStats.FlagValidityCheck);
			foreach (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject in hits)
			{
				Unit unit = spatialObject as Unit;
				if (unit != null && rectSpellStats.UnitValidityCheck(unit))
				{
					yield return unit;
				}
			}
		}
	}
}
