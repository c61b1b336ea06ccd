/*
 * Turns a card rule's per-level stats into targeting filters for circle-shaped spells, then uses
 * them to list the units a spell hits. Initialize reads the stats for one card level and packs
 * side and unit-kind bits into targetSearchFlags. It then builds two predicates. FlagValidityCheck
 * goes to the spatial partition as a first filter, and UnitValidityCheck is applied to each unit
 * afterwards. RadiusSpellTargetingHandler sets its own circle from those stats and yields only
 * units that pass both filters.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class RadiusSpellCardStat : CardStat 
	{
		public int spellId = 0;
		public int effectDuration;
		public int spellRadius;
		public bool requireUnitCenter = false;
		public bool affectsFlyingUnits;
		public bool canTargetBuildings;
		public bool canTargetTroops;
		public bool canTargetTitans;
		public bool canTargetSpawningUnits;
		public Predicate<int> FlagValidityCheck;
		public Predicate<Unit> UnitValidityCheck;
		int targetSearchFlags;
		public int effectDisplayDuration = 0;
		
		public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
		{
			base.Initialize (rule, playerIndex, cardLevel);

			spellId = rule.CardId;
			effectDuration = rule.Stats ["effectDuration"] [cardLevel];
			spellRadius = rule.Stats ["spellRadius"] [cardLevel];
			if (rule.Stats.ContainsKey("requireUnitCenter"))
			{
				requireUnitCenter = rule.Stats ["requireUnitCenter"] [cardLevel] != 0;
			}
			canTargetBuildings = rule.Stats ["canTargetBuildings"] [cardLevel] != 0 ? true : false;
			canTargetTroops = rule.Stats ["canTargetTroops"] [cardLevel] != 0 ? true : false;
			canTargetTitans = rule.Stats ["canTargetTitans"] [cardLevel] != 0 ? true : false;

			// The side bits depend on the caster: bit 1 marks player 0's side and bit 2 marks
			// player 1's side. So allies of player 0 and enemies of player 1 both set bit 1. A
			// player index other than 0 or 1 adds no side bit.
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
			// Bit 4 is set for every spell; bits 8 and 16 are set only when the rule enables them.
			targetSearchFlags |= 4;
			if (rule.Stats ["affectsFlyingUnits"] [cardLevel] != 0)
			{
				targetSearchFlags |= 8;
			}
			if (rule.Stats.ContainsKey ("affectsWispUnits") && rule.Stats ["affectsWispUnits"] [cardLevel] != 0)
			{
				targetSearchFlags |= 16;
			}
            FlagValidityCheck = new Predicate<int>(delegate(int targetObjectFlags)
            {
                return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, targetSearchFlags);
            });
            if (rule.Stats.ContainsKey("canTargetSpawningUnits") && rule.Stats["canTargetSpawningUnits"][cardLevel] != 0)
            {
                canTargetSpawningUnits = true;
                // When spawning units can be targeted, the flag filter is replaced by one that
                // passes everything. Side and unit-kind bits then no longer narrow the search, and
                // only IsTargetUnitValid filters.
                FlagValidityCheck = new Predicate<int>(delegate(int targetObjectFlags)
                {
                    return true;
                });
            }

			UnitValidityCheck = new Predicate<Unit>(IsTargetUnitValid);

			if (rule.Stats.ContainsKey ("effectDisplayDuration"))
			{
				effectDisplayDuration = rule.Stats["effectDisplayDuration"] [cardLevel];
			}		
		}

		/// <summary>
		/// Checks run in order, and the first failing check rejects the unit. A dead unit gets past
		/// the first check only when spawning units are allowed and its currentLife is not zero.
		/// Troops are any non-building, so a titan that is not a building also needs
		/// canTargetTroops. Spell-immune units are always rejected.
		/// </summary>
		public virtual bool IsTargetUnitValid(Unit targetUnit)
		{
			if (!targetUnit.Alive)
			{
                if (!canTargetSpawningUnits || targetUnit.unitLife.currentLife == 0)
                {
                    return false;
                }
            }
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

	public class RadiusSpellTargetingHandler : Dalvodor.Lockstep.SpatialSystem.OverlapCircle
	{
		/// <summary>
		/// Because this is an iterator, its body runs only when the result is first enumerated, so
		/// the cast and the shape fields are applied then. The circle is state on the handler, and
		/// a second query on the same handler overwrites it.
		/// </summary>
		public IEnumerable<Unit> GetInitialTargets(GameSimulationContext gameSimulationContext, Vector2Fixed origin, CardStat cardStats)
		{
			RadiusSpellCardStat radiusSpellStats = (RadiusSpellCardStat)cardStats;

			this.centerPoint = origin;
			this.shapeRadius = radiusSpellStats.spellRadius;
			this.requireCenterOverlap = radiusSpellStats.requireUnitCenter;

			IEnumerable<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> hits = gameSimulationContext.spatialPartition.ListOverlappedObjects (this, radiusSpellStats.FlagValidityCheck);
			foreach (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject in hits)
			{
				Unit unit = spatialObject as Unit;
				if (unit != null && radiusSpellStats.UnitValidityCheck(unit))
				{
					yield return unit;
				}
			}
		}

		/// <summary>
		/// Works like GetInitialTargets, but the caller gives the circle radius in place of
		/// spellRadius. The flag and unit filters still come from the card stats.
		/// </summary>
		public IEnumerable<Unit> GetTargetsOverrideRadius(GameSimulationContext gameSimulationContext, Vector2Fixed origin, long radius, CardStat cardStats)
		{
			RadiusSpellCardStat radiusSpellStats = (RadiusSpellCardStat)cardStats;

			this.centerPoint = origin;
			this.shapeRadius = radius;
			this.requireCenterOverlap = radiusSpellStats.requireUnitCenter;

			IEnumerable<Dalvodor.Lockstep.SpatialSystem.ISpatialObject> hits = gameSimulationContext.spatialPartition.ListOverlappedObjects (this, radiusSpellStats.FlagValidityCheck);
			foreach (Dalvodor.Lockstep.SpatialSystem.ISpatialObject spatialObject in hits)
			{
				Unit unit = spatialObject as Unit;
				if (unit != null && radiusSpellStats.UnitValidityCheck(unit))
				{
					yield return unit;
				}
			}
		}
	}
}
