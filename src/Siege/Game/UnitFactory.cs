/*
 * Builds per-player unit stats from the ruleset and creates simulation units from them on the
 * field. Initialize must run first: it stores the context, gives both players stats for the
 * destructible, castle and tower units, and sets up per-pattern spawn cycle counters. Stats come
 * from running the UnitBuilder stat steps over a unit rule, then recursing into any unit those
 * stats spawn. Unit ids met along the way are collected so LoadRequiredUnits can preload their
 * visualizers. Most spawn methods clamp the requested position to a region and step it off
 * existing unit positions before CreateUnit builds, numbers and announces the unit.
 */
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege;
using Dalvodor.Siege.SharedDataDefinitions;
using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
	public class UnitFactory
	{
		/// <summary>
		/// Unit ids whose visualizer resources LoadRequiredUnits loads; being a set, an id marked
		/// many times is loaded once.
		/// </summary>
		HashSet<int> requiredUnitVisualizers = new HashSet<int>();
		/// <summary>
		/// Pre-incremented in CreateUnit, so the first unit created gets number 1.
		/// </summary>
		int nextUnitIndexNumber;
		GameSimulationContext gameSimulationContext;

		/// <summary>
		/// Indexed by player index 0 or 1; each list holds at most one entry per unit id because
		/// AddUnitStat removes an old entry before adding.
		/// </summary>
		List<UnitStats>[] playerUnitStats;
		/// <summary>
		/// One array per player with one slot per spawn pattern, each slot holding the next offset
		/// index to use in that pattern.
		/// </summary>
		List<int[]> currentSpawnCycleIndexes;

		/// <summary>
		/// Raised by CreateUnit after the unit is initialized; left null, no notice is sent.
		/// </summary>
		public Action<Unit> OnUnitSpawned;

		/// <summary>
		/// Prepares no state; Initialize must be called before any other member, since they all
		/// read the context or the stat lists.
		/// </summary>
		public UnitFactory()
		{
		}

		public void Initialize(GameSimulationContext gameSimulationContext)
		{
			this.gameSimulationContext = gameSimulationContext;

			// The three fixed match units are marked even before their stats are generated.
			MarkUnitRequired(gameSimulationContext.ruleset.MatchRuleset.CastleUnit);
			MarkUnitRequired(gameSimulationContext.ruleset.MatchRuleset.TowerUnit);
			MarkUnitRequired(gameSimulationContext.ruleset.MatchRuleset.DestructibleObject);
			

			currentSpawnCycleIndexes = new List<int[]>();
			// Exactly two players are supported; every per-player structure is sized for indices 0
			// and 1.
			playerUnitStats = new List<UnitStats>[2];

			for (int i = 0; i < 2; i++)
			{
				playerUnitStats[i] = new List<UnitStats>();
				// Counters start at 0, so each pattern begins at its first offset.
				currentSpawnCycleIndexes.Add(new int[GameConstants.spawnPointOffsets.Length]);

				// The destructible gets level 0, while castle and tower take the player's profile
				// level; all three use zero mana.
				AddUnitStat(gameSimulationContext.ruleset.MatchRuleset.DestructibleObject, i, 0, 0);
				AddUnitStat(gameSimulationContext.ruleset.MatchRuleset.CastleUnit, i, gameSimulationContext.playerProfiles[i].Level, 0);
				AddUnitStat(gameSimulationContext.ruleset.MatchRuleset.TowerUnit, i, gameSimulationContext.playerProfiles[i].Level, 0);
			}
		}

		public void MarkUnitRequired(int unitId)
		{
			requiredUnitVisualizers.Add(unitId);
		}

		/// <summary>
		/// Call after stats have been added, because GenerateUnitStats adds the ids of spawned
		/// units to the set as it goes.
		/// </summary>
		public void LoadRequiredUnits()
		{
			foreach(int unitId in requiredUnitVisualizers)
			{
				gameSimulationContext.unitVisualizerFactory.LoadUnitResources(unitId);
			}
		}

		/// <summary>
		/// Builds fresh stats for a unit at a level and stores them as the player's entry for that
		/// id, replacing any earlier one.
		/// </summary>
		public void AddUnitStat(int unitId, int playerIndex, int level, int milliManaPerUnit)
		{
			var unitStats = new UnitStats();
			unitStats.unitId = unitId;
			unitStats.playerIndex = playerIndex;
			unitStats.level = level;

			GenerateUnitStats(unitStats, milliManaPerUnit);

			// Removing before adding keeps one entry per unit id, so GetUnitStats, which returns
			// the first match, always finds the newest stats.
			playerUnitStats[playerIndex].RemoveAll(stat => stat.unitId == unitId);
			playerUnitStats[playerIndex].Add(unitStats);

			if (unitStats.spawnStat != null)
			{
				// Stats for the spawned unit are built by GetUnitStatForSpawn and hang off the
				// spawn stat; they are not stored in the player list, so GetUnitStats cannot find
				// them.
				unitStats.spawnStat.spawnedUnitStats = GetUnitStatForSpawn(
					unitStats.spawnStat.spawnUnitId, 
					playerIndex, 
					unitStats.spawnStat.spawnedUnitLevel, 
					unitStats.spawnStat.spawnMilliManaPerUnit);
			}
		}

		/// <summary>
		/// Like AddUnitStat but only returns the stats without storing them; it recurses down the
		/// spawn chain until it reaches a rule whose stats have no spawn stat.
		/// </summary>
		public UnitStats GetUnitStatForSpawn(int unitId, int playerIndex, int unitLevel, int milliManaPerUnit = 0)
		{
			var unitStats = new UnitStats();
			unitStats.unitId = unitId;
			unitStats.playerIndex = playerIndex;
			unitStats.level = unitLevel;

			GenerateUnitStats(unitStats, milliManaPerUnit);

			if (unitStats.spawnStat != null)
			{
				unitStats.spawnStat.spawnedUnitStats = GetUnitStatForSpawn(unitStats.spawnStat.spawnUnitId, playerIndex, unitStats.spawnStat.spawnedUnitLevel, unitStats.spawnStat.spawnMilliManaPerUnit);
			}
			return unitStats;
		}

		/// <summary>
		/// Returns the stored entry, so it throws the same way GetUnitStats does when the player
		/// lacks that unit.
		/// </summary>
		public UnitStats GetUnitStatForTutorial(int unitId, int playerIndex)
		{
			return GetUnitStats(unitId, playerIndex);
		}

		/// <summary>
		/// Fills every stat group from the unit rule; the mana value reaches only the life stat
		/// step.
		/// </summary>
		void GenerateUnitStats(UnitStats unitStats, int milliManaValue)
		{
			var unitRule = gameSimulationContext.ruleset.GetUnitRule(unitStats.unitId);
			// Used to include spawn units in the asset preloader
			if (unitRule.SpawnsUnit != 0)
			{
				// A SpawnsUnit of 0 means the rule spawns nothing, so only nonzero ids are marked
				// for preloading.
				requiredUnitVisualizers.Add(unitRule.SpawnsUnit);
			}

			UnitBuilder.CreateUnitLifeStat(unitStats, unitRule, milliManaValue);
			UnitBuilder.CreateUnitTargetStat(unitStats, unitRule);
			UnitBuilder.CreateUnitMoveStat(unitStats, unitRule);
			UnitBuilder.CreateUnitAttackStat(unitStats, unitRule);
			UnitBuilder.CreateUnitDamageStat(unitStats, unitRule);
			UnitBuilder.CreateUnitFaceStat(unitStats, unitRule);
			UnitBuilder.CreateUnitDeathStat(unitStats, unitRule);
			UnitBuilder.CreateUnitSpawnStat(unitStats, unitRule);
			UnitBuilder.CreateUnitSpecialStat(unitStats, unitRule);
		}

		/// <summary>
		/// Linear scan of the player's list; a missing id is an error, not a null result.
		/// </summary>
		public UnitStats GetUnitStats(int unitIdentifier, int playerIndex)
		{
			for (int i = 0; i < playerUnitStats[playerIndex].Count; i++)
			{
				var unitStat = playerUnitStats[playerIndex][i];
				if (unitStat.unitId == unitIdentifier)
				{
					return unitStat;
				}
			}

			throw new InvalidOperationException($"Player {playerIndex} does not have stats for unit Id: {unitIdentifier}");
		}

		/// <summary>
		/// Restricts the position to the player's own spawn area using the unit's radius, which
		/// also turns on the overlap search in MovePositionOutOfTowers.
		/// </summary>
		public Unit SpawnUnitOnField(int playerIndex, int unitIdentifier, Vector2Fixed spawnPosition)
		{
			var unitStats = GetUnitStats(unitIdentifier, playerIndex);
			spawnPosition = RestrictSpawnPosition(playerIndex, spawnPosition, unitStats.spatialStat.unitRadius);
			// One pass over all simulants: each unit sitting exactly on the position moves it one
			// fixed unit along X, so it is only checked against units visited after the shift.
			gameSimulationContext.lockstepSimulation.Process((ILockstepSimulant simulant) =>
			{
				var unit = simulant as Unit;
				if (unit != null)
				{
					if (unit.Position == spawnPosition)
					{
						spawnPosition = spawnPosition + new Vector2Fixed(1, 0);
					}
				}
			});
			Unit spawnedUnit = CreateUnit(unitIdentifier, playerIndex, spawnPosition);
			// Every field spawn sets the entering-play delay; the castle spawn methods below do
			// not.
			spawnedUnit.SetEnteringPlayDelay();
			return spawnedUnit;
		}

		/// <summary>
		/// Uses the full-field restriction with no radius, so no overlap search runs.
		/// </summary>
		public Unit SpawnUnitOnField(int playerIndex, UnitStats unitStats, Vector2Fixed spawnPosition)
		{
			spawnPosition = RestrictSpawnPositionFullField(playerIndex, spawnPosition);
			gameSimulationContext.lockstepSimulation.Process((ILockstepSimulant simulant) =>
			{
				var unit = simulant as Unit;
				if (unit != null)
				{
					if (unit.Position == spawnPosition)
					{
						spawnPosition = spawnPosition + new Vector2Fixed(1, 0);
					}
				}
			});
			Unit spawnedUnit = CreateUnit(unitStats, playerIndex, spawnPosition);
			spawnedUnit.SetEnteringPlayDelay();
			return spawnedUnit;
		}

		/// <summary>
		/// Player 1 faces 180000 and player 0 faces 0, the same defaults CreateUnit uses.
		/// </summary>
		public Unit AirDropUnitOnField(int playerIndex, int unitIdentifier, Vector2Fixed spawnPosition, long descentDuration)
		{
			var unitStats = GetUnitStats(unitIdentifier, playerIndex);
			long spawnRotation = playerIndex == 1 ? 180000 : 0;
			return AirDropUnitOnField(playerIndex, unitStats, spawnPosition, spawnRotation, descentDuration);
		}

		public Unit AirDropUnitOnField(int playerIndex, UnitStats unitStats, Vector2Fixed spawnPosition, long spawnRotation, long descentDuration)
		{
			// The unit is placed through the rotation overload, then given a descent effect that
			// expires after descentDuration milliseconds.
			Unit spawnedUnit = SpawnUnitOnField(playerIndex, unitStats, spawnPosition, spawnRotation);
			ParachuteDescendEffect descendEffect = new ParachuteDescendEffect();
			descendEffect.millisecondsTillEffectExpires = descentDuration;
			spawnedUnit.AddAlwaysUpdateEffect(descendEffect);
			return spawnedUnit;
		}

		public Unit SpawnUnitOnField(int playerIndex, UnitStats unitStats, Vector2Fixed spawnPosition, long spawnRotation)
		{
			spawnPosition = RestrictSpawnPositionFullField(playerIndex, spawnPosition);
			gameSimulationContext.lockstepSimulation.Process((ILockstepSimulant simulant) =>
			{
				var unit = simulant as Unit;
				if (unit != null)
				{
					if (unit.Position == spawnPosition)
					{
						spawnPosition = spawnPosition + new Vector2Fixed(1, 0);
					}
				}
			});
			Unit spawnedUnit = CreateUnit(unitStats, playerIndex, spawnPosition, spawnRotation);
			spawnedUnit.SetEnteringPlayDelay();
			return spawnedUnit;
		}

		/// <summary>
		/// Y is clamped to the range -65000 to 65000 for both players, ignoring territory; X and
		/// tower checks are the same as the other restrictions.
		/// </summary>
		public Unit SpawnUnitNoTerritory(int playerIndex, UnitStats unitStats, Vector2Fixed spawnPosition, long spawnRotation)
		{
			spawnPosition = RestrictSpawnPositionNoTerritory(playerIndex, spawnPosition);
			gameSimulationContext.lockstepSimulation.Process((ILockstepSimulant simulant) =>
			{
				var unit = simulant as Unit;
				if (unit != null)
				{
					if (unit.Position == spawnPosition)
					{
						spawnPosition = spawnPosition + new Vector2Fixed(1, 0);
					}
				}
			});
			Unit spawnedUnit = CreateUnit(unitStats, playerIndex, spawnPosition, spawnRotation);
			spawnedUnit.SetEnteringPlayDelay();
			return spawnedUnit;
		}

		/// <summary>
		/// Spawns by unit id with the full-field restriction and no radius, so no overlap search
		/// runs.
		/// </summary>
		public Unit SpawnUnitOnFullField(int playerIndex, int unitIdentifier, Vector2Fixed spawnPosition)
		{
			spawnPosition = RestrictSpawnPositionFullField(playerIndex, spawnPosition);
			gameSimulationContext.lockstepSimulation.Process((ILockstepSimulant simulant) =>
			{
				var unit = simulant as Unit;
				if (unit != null)
				{
					if (unit.Position == spawnPosition)
					{
						spawnPosition = spawnPosition + new Vector2Fixed(1, 0);
					}
				}
			});
			Unit spawnedUnit = CreateUnit(unitIdentifier, playerIndex, spawnPosition);
			spawnedUnit.SetEnteringPlayDelay();
			return spawnedUnit;
		}

		/// <summary>
		/// Skips clamping, tower checks and the overlap shift; the unit lands exactly at the given
		/// position.
		/// </summary>
		public Unit SpawnUnitOnFieldUnrestricted(int playerIndex, int unitIdentifier, Vector2Fixed spawnPosition)
		{
			Unit spawnedUnit = CreateUnit(unitIdentifier, playerIndex, spawnPosition);
			spawnedUnit.SetEnteringPlayDelay();
			return spawnedUnit;
		}

		public Unit SpawnUnitOnFieldUnrestricted(int playerIndex, UnitStats unitStats, Vector2Fixed spawnPosition)
		{
			Unit spawnedUnit = CreateUnit(unitStats, playerIndex, spawnPosition);
			spawnedUnit.SetEnteringPlayDelay();
			return spawnedUnit;
		}

		public Unit SpawnDestructible(DestructibleRule rule)
		{
			Vector2Fixed spawnPosition = new Vector2Fixed(rule.positionX, rule.positionY);
			// Ownership follows the side of the field: Y below 0 goes to player 0, and Y of 0 or
			// more goes to player 1.
			int playerIndex = spawnPosition.Y < 0 ? 0 : 1;
			Unit destructibleUnit = SpawnUnitOnFieldUnrestricted(playerIndex, gameSimulationContext.ruleset.MatchRuleset.DestructibleObject, spawnPosition);
			destructibleUnit.isDestructibleObject = true;
			destructibleUnit.RadiusFixed = rule.radius;

			if (rule.blockUnits == true)
			{
				NavigationBlocker destructibleBlocker = new NavigationBlocker();
				destructibleBlocker.Initialize(gameSimulationContext, spawnPosition, rule.radius);
				destructibleUnit.navigationBlocker = destructibleBlocker;
				// A rule that keeps blocking after death leaves the blocker in place when the unit
				// dies.
				destructibleUnit.destroyNavBlockerOnDeath = !rule.blockUnitsAfterDeath;
				gameSimulationContext.TrackNavigationBlocker(destructibleBlocker);
			}
			// The multiplier is the rise over the base, in thousandths: a base of 2000 and a rule
			// of 5000 give 1000 * 3000 / 2000 = 1500. Healing afterwards brings current health up
			// to the new maximum.
			if (rule.maxHealth > 1000 && rule.isCapturePoint == false)
			{
				var maxHealthMult = 1000 * (rule.maxHealth - destructibleUnit.unitStatsModifier.lifeStat.maxHealth.BaseStat()) / destructibleUnit.unitStatsModifier.lifeStat.maxHealth.BaseStat();
				destructibleUnit.unitStatsModifier.lifeStat.maxHealth.AddMutiplier(maxHealthMult);
				destructibleUnit.unitLife.HealToMaxHealth(destructibleUnit);
            }

			if(rule.isCapturePoint == true)
            {
				destructibleUnit.isCapturePoint = true;
				// The higher tier of the two players selects the entry in the
				// capturePointMaxHealth list.
				var tier = Math.Max(gameSimulationContext.playerProfiles[0].Tier, gameSimulationContext.playerProfiles[1].Tier);
				var cardRule = gameSimulationContext.ruleset.GetUnitRule(gameSimulationContext.ruleset.MatchRuleset.DestructibleObject);
				var healthUpgrade = cardRule.Stats["capturePointMaxHealth"][tier];

				var maxHealthMult = 1000 * (healthUpgrade - destructibleUnit.unitStatsModifier.lifeStat.maxHealth.BaseStat()) / destructibleUnit.unitStatsModifier.lifeStat.maxHealth.BaseStat();
				destructibleUnit.unitStatsModifier.lifeStat.maxHealth.AddMutiplier(maxHealthMult);
				destructibleUnit.unitLife.HealToMaxHealth(destructibleUnit);
				CapturePointEffect capturePointEffect = new CapturePointEffect();
				// Capture settings are read from the unit's titan stat viewed as a
				// DestructibleStat.
				capturePointEffect.maxOccupants = (destructibleUnit.unitStatsModifier.unitStats.titanStat as DestructibleStat).capturePointMaxOccupants;
				capturePointEffect.damageTakenMultiplierDecreaseMin = (destructibleUnit.unitStatsModifier.unitStats.titanStat as DestructibleStat).capturePointDefenseMin;
				capturePointEffect.damageTakenMultiplierDecreaseMax = (destructibleUnit.unitStatsModifier.unitStats.titanStat as DestructibleStat).capturePointDefenseMax;
				capturePointEffect.rangeIncreaseMultplier = (destructibleUnit.unitStatsModifier.unitStats.titanStat as DestructibleStat).rangeIncreaseMultiplier;
				destructibleUnit.AddAlwaysUpdateEffect(capturePointEffect);

				// navigationBlocker is only created when blockUnits is set, so a capture point
				// without it has no blocker to mark.
				if (destructibleUnit.navigationBlocker != null)
				{
					destructibleUnit.navigationBlocker.isCapturePoint = true;
				}
            }

			return destructibleUnit;
		}

		/// <summary>
		/// Clamps X to plus or minus FieldSpawnMaximumX and Y to the player's half, then moves the
		/// point out of towers. Player 0 gets -65000 up to GetFieldSpawnMaxY(0); player 1 gets
		/// GetFieldSpawnMaxY(1) up to 65000. If GetFieldSpawnMaxY(0) returned -5000, a request at Y
		/// 10000 would become -5000.
		/// </summary>
		public Vector2Fixed RestrictSpawnPosition(int playerIndex, Vector2Fixed spawnPosition, long spawnRadius = 0)
		{
			if (spawnPosition.X > gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX)
			{
				spawnPosition.X = gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
			}
			if (spawnPosition.X < -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX)
			{
				spawnPosition.X = -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
			}
			if (playerIndex == 0)
			{
				spawnPosition.Y = Math.Min(spawnPosition.Y, gameSimulationContext.GetFieldSpawnMaxY(0));
				// Min runs before Max, so if the two bounds ever cross, the outer -65000 bound
				// wins.
				spawnPosition.Y = Math.Max(spawnPosition.Y, -65000L);
			}
			else
			{
				spawnPosition.Y = Math.Max(spawnPosition.Y, gameSimulationContext.GetFieldSpawnMaxY(1));
				spawnPosition.Y = Math.Min(spawnPosition.Y, 65000L);
			}

			spawnPosition = MovePositionOutOfTowers(playerIndex, spawnPosition, spawnRadius);

			return spawnPosition;
		}
		/// <summary>
		/// Same as RestrictSpawnPosition, but it asks GetFieldSpawnMaxY for the full-field limit
		/// and passes no radius.
		/// </summary>
		public Vector2Fixed RestrictSpawnPositionFullField(int playerIndex, Vector2Fixed spawnPosition)
		{
			if (spawnPosition.X > gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX)
			{
				spawnPosition.X = gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
			}
			if (spawnPosition.X < -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX)
			{
				spawnPosition.X = -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
			}
			if (playerIndex == 0)
			{
				spawnPosition.Y = Math.Min(spawnPosition.Y, gameSimulationContext.GetFieldSpawnMaxY(0, true));
				spawnPosition.Y = Math.Max(spawnPosition.Y, -65000L);
			}
			else
			{
				spawnPosition.Y = Math.Max(spawnPosition.Y, gameSimulationContext.GetFieldSpawnMaxY(1, true));
				spawnPosition.Y = Math.Min(spawnPosition.Y, 65000L);
			}

			spawnPosition = MovePositionOutOfTowers(playerIndex, spawnPosition);

			return spawnPosition;
		}

		public Vector2Fixed RestrictSpawnPositionNoTerritory(int playerIndex, Vector2Fixed spawnPosition)
		{
			if (spawnPosition.X > gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX)
			{
				spawnPosition.X = gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
			}
			if (spawnPosition.X < -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX)
			{
				spawnPosition.X = -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
			}
			if (playerIndex == 0)
			{
				spawnPosition.Y = Math.Min(spawnPosition.Y, 65000L);
				spawnPosition.Y = Math.Max(spawnPosition.Y, -65000L);
			}
			else
			{
				spawnPosition.Y = Math.Max(spawnPosition.Y, -65000L);
				spawnPosition.Y = Math.Min(spawnPosition.Y, 65000L);
			}

			spawnPosition = MovePositionOutOfTowers(playerIndex, spawnPosition);

			return spawnPosition;
		}

		/// <summary>
		/// Checks the four towers in order and adjusts for only the first one whose vertical band
		/// holds the point. Red back and blue fore towers push X to their right edge; red fore and
		/// blue back push it to their left edge.
		/// </summary>
		public Vector2Fixed MovePositionOutOfTowers(int playerIndex, Vector2Fixed spawnPosition, long spawnRadius = 0)
		{

			if (spawnPosition.Y > gameSimulationContext.redBackTowerUnit.Position.Y - gameSimulationContext.redBackTowerUnit.spRadius && spawnPosition.Y < gameSimulationContext.redBackTowerUnit.Position.Y + gameSimulationContext.redBackTowerUnit.spRadius && spawnPosition.X < gameSimulationContext.redBackTowerUnit.Position.X + gameSimulationContext.redBackTowerUnit.spRadius)
			{
				spawnPosition.X = gameSimulationContext.redBackTowerUnit.Position.X + gameSimulationContext.redBackTowerUnit.spRadius;
			}
			else if (spawnPosition.Y > gameSimulationContext.redForeTowerUnit.Position.Y - gameSimulationContext.redForeTowerUnit.spRadius && spawnPosition.Y < gameSimulationContext.redForeTowerUnit.Position.Y + gameSimulationContext.redForeTowerUnit.spRadius && spawnPosition.X > gameSimulationContext.redForeTowerUnit.Position.X - gameSimulationContext.redForeTowerUnit.spRadius)
			{
				spawnPosition.X = gameSimulationContext.redForeTowerUnit.Position.X - gameSimulationContext.redForeTowerUnit.spRadius;
			}
			else if (spawnPosition.Y > gameSimulationContext.blueBackTowerUnit.Position.Y - gameSimulationContext.blueBackTowerUnit.spRadius && spawnPosition.Y < gameSimulationContext.blueBackTowerUnit.Position.Y + gameSimulationContext.blueBackTowerUnit.spRadius && spawnPosition.X > gameSimulationContext.blueBackTowerUnit.Position.X - gameSimulationContext.blueBackTowerUnit.spRadius)
			{
				spawnPosition.X = gameSimulationContext.blueBackTowerUnit.Position.X - gameSimulationContext.blueBackTowerUnit.spRadius;
			}
			else if (spawnPosition.Y > gameSimulationContext.blueForeTowerUnit.Position.Y - gameSimulationContext.blueForeTowerUnit.spRadius && spawnPosition.Y < gameSimulationContext.blueForeTowerUnit.Position.Y + gameSimulationContext.blueForeTowerUnit.spRadius && spawnPosition.X < gameSimulationContext.blueForeTowerUnit.Position.X + gameSimulationContext.blueForeTowerUnit.spRadius)
			{
				spawnPosition.X = gameSimulationContext.blueForeTowerUnit.Position.X + gameSimulationContext.blueForeTowerUnit.spRadius;
			}

			// With a radius, it probes for buildings, navigation blockers and destructibles,
			// stepping one radius toward the origin per probe.
			if(spawnRadius > 0)
            {
				OverlapCircle oc = new OverlapCircle();
				oc.shapeRadius = spawnRadius;
				oc.centerPoint = spawnPosition;

				int targetSearchFlags = 7;
				bool building = false;
				// One probe per radius of distance from the origin plus a final fallback: length
				// 30000 and radius 1000 give 31 rounds, 30 probes and then zero. A length under
				// the radius gives 1 round, so it returns zero without probing.
				long checks = (spawnPosition.Length / spawnRadius) + 1;
				for (int i = 0; i < checks; i++)
				{

					if (i == checks - 1)
                    {
						spawnPosition = Vector2Fixed.Zero;
						break;
					}

					// Each overlapped object is checked as a blocking building, a navigation
					// blocker or a destructible; any one of them marks the probe as blocked.
					var overlappedObjects = gameSimulationContext.spatialPartition.ListOverlappedObjects(oc, targetObjectFlags => GameConstants.DoesTargetObjectMatchPhysicalSearchFlags(targetObjectFlags, targetSearchFlags));
					foreach (ISpatialObject spatialObject in overlappedObjects)
					{
						Unit unit = spatialObject as Unit;
						NavigationBlocker blocker = spatialObject as NavigationBlocker;
						if (unit != null && unit.unitStatsModifier != null && unit.unitStatsModifier.lifeStat != null && unit.unitStatsModifier.lifeStat.isBuilding)
						{
							building = true;
							break;
						}
						if (blocker != null)
                        {
							building = true;
							break;
						}
						if (unit != null && unit.isDestructibleObject)
						{
							building = true;
							break;
						}
					}
					if(building == false)
                    {
						// The first probe that overlaps nothing becomes the result.
						spawnPosition = oc.centerPoint;
						break;
					}

					building = false;
					// The step direction comes from the unchanged spawnPosition, so every probe
					// moves along the same line toward the origin.
					oc.centerPoint += -(spawnPosition.Normalized) * (spawnRadius);
				}
			}

			return spawnPosition;
		}

		/// <summary>
		/// Places units at successive castle offsets with no clamping, no tower checks and no
		/// entering-play delay.
		/// </summary>
		public void SpawnUnitsAtCastle(int playerIndex, UnitStats unitStats, int unitsToSpawn, int spawnPattern)
		{
			for (int i = 0; i < unitsToSpawn; i++)
			{
				Vector2Fixed spawnPosition = GetNextUnitSpawnPosition(playerIndex, spawnPattern);
				Unit spawnedUnit = CreateUnit(unitStats, playerIndex, spawnPosition);
			}
		}

		public void SpawnUnitsAtCastleWithSeekPoint(int playerIndex, UnitStats unitStats, int unitsToSpawn, int spawnPattern, Vector2Fixed seekPoint)
		{
			for (int i = 0; i < unitsToSpawn; i++)
			{
				Vector2Fixed spawnPosition = GetNextUnitSpawnPosition(playerIndex, spawnPattern);
				Unit spawnedUnit = CreateUnit(unitStats, playerIndex, spawnPosition);
				// Units carrying a delivery effect are sent toward seekPoint; other units are
				// placed the same way as SpawnUnitsAtCastle.
				DeliverUnitsEffect deliveryEffect = spawnedUnit.GetUnitEffect<DeliverUnitsEffect>();
				if (deliveryEffect != null)
				{
					deliveryEffect.StartTravel(spawnedUnit, seekPoint);
				}
			}
		}

		/// <summary>
		/// Advances this player's counter for the pattern and wraps it, so with a 3-offset pattern
		/// the indices run 0, 1, 2, 0. Player 0 adds the offset to the red castle, while player 1
		/// subtracts it from the blue castle, which mirrors the pattern.
		/// </summary>
		public Vector2Fixed GetNextUnitSpawnPosition(int playerIndex, int spawnPattern)
		{
			int currentIndexInCycle = currentSpawnCycleIndexes[playerIndex][spawnPattern];
			Vector2Fixed spawnPositionOffset = GameConstants.spawnPointOffsets[spawnPattern][currentIndexInCycle];
			currentSpawnCycleIndexes[playerIndex][spawnPattern] = (currentIndexInCycle + 1) % GameConstants.spawnPointOffsets[spawnPattern].Length;

			Vector2Fixed spawnPosition = Vector2Fixed.Zero;
			if (playerIndex == 0)
			{
				spawnPosition = GameConstants.redCastlePosition + spawnPositionOffset;
			}
			else
			{
				spawnPosition = GameConstants.blueCastlePosition - spawnPositionOffset;
			}

			return spawnPosition;
		}

		/// <summary>
		/// Throws like GetUnitStats when the player has no stats for the id.
		/// </summary>
		public long GetUnitStatRadius(int playerIndex, int unitIdentifier) { return GetUnitStats(unitIdentifier, playerIndex).spatialStat.unitRadius; }

		/// <summary>
		/// Looks up the player's stored stats, so the id must have been added through AddUnitStat
		/// or Initialize.
		/// </summary>
		Unit CreateUnit(int unitIdentifier, int playerIndex, Vector2Fixed position)
		{
			UnitStats unitStats = GetUnitStats(unitIdentifier, playerIndex);
			return CreateUnit(unitStats, playerIndex, position);
		}

		/// <summary>
		/// Player 1 faces 180000 and every other index faces 0.
		/// </summary>
		Unit CreateUnit(UnitStats unitStats, int playerIndex, Vector2Fixed position)
		{
			long spawnRotation = playerIndex == 1 ? 180000 : 0;
			return CreateUnit(unitStats, playerIndex, position, spawnRotation);
		}

		/// <summary>
		/// Builds the unit components from the rule and stats, initializes the unit, then raises
		/// OnUnitSpawned.
		/// </summary>
		Unit CreateUnit(UnitStats unitStats, int playerIndex, Vector2Fixed position, long rotation)
		{
			var unitRule = gameSimulationContext.ruleset.GetUnitRule(unitStats.unitId);

			var unit = new Unit(gameSimulationContext.avoidanceAgentParameters, ++nextUnitIndexNumber);
			unit.gameSimulationContext = gameSimulationContext;
			unit.Position = position;
			// The previous-step position and rotation are set to the starting values so they match
			// at creation.
			unit.lastSimulationPosition = unit.Position;
			unit.Rotation = rotation;
			unit.lastSimulationRotation = unit.Rotation;
			unit.unitStatsModifier = new UnitStatsModifier(unitStats);
			unit.unitStatsModifier.playerIndex = playerIndex;

			UnitBuilder.CreateUnitLife(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitTarget(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitMove(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitAttack(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitDamage(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitFace(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitDeath(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitSpawn(unit, unitRule, unitStats);
			UnitBuilder.CreateUnitSpecial(unit, unitRule, unitStats);

			// Initialize runs after all builder steps, and listeners are told about the unit only
			// after that.
			unit.Initialize();

			if (OnUnitSpawned != null)
			{
				OnUnitSpawned(unit);
			}

			return unit;
		}
	}
}
