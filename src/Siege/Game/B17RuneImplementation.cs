/*
 * Implements the in-match effects and the display text for sixteen rune types, chosen by runeId.
 * InitializeForRune marks unit ids as required on the unit factory for the three runes whose
 * activation later spawns units; every other id does nothing there. ActivateRune reads per-level
 * stats from the rune's RuneRule and either applies an effect at once or changes state now and
 * schedules follow-ups through ApplyActionAfterDuration: reverts, repeated ticks or delayed casts.
 * Stats are per mille where they are multipliers (1000 = 1.0) and milliseconds where they are
 * durations. ActivateRune indexes stat tables by runeLevel directly, while GetRuneDescription and
 * GetRuneUpgradeStat clamp the level into each table and fill localized format strings with the
 * scaled values.
 */
using I2.Loc;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege;
using Dalvodor.Siege.SharedDataDefinitions;
using System;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Stateless: every method works only on its arguments, the simulation context passed in, or
	/// the global battle ruleset, so one instance can serve every player.
	/// </summary>
	public class B17RuneImplementation : IGameRuneImplementation
	{
		public B17RuneImplementation ()
		{

		}

		/// <summary>
		/// Only runes 10, 11 and 15 do any work here; every other id, including ids outside 1–16,
		/// falls through without effect.
		/// </summary>
		public void InitializeForRune (GameSimulationContext context, int playerIndex, int runeId, int runeLevel)
		{
			switch (runeId)
			{
				case 1:
					break;

				case 2:
					break;

				case 3:
					break;

				case 4:
					break;

				case 5:
					break;

				case 6:
					break;

				case 7:
					break;

				case 8:
					break;

				case 9:
					break;

				case 10:
					// 54 is the unitId that ActivateRune case 10 puts into its barbed-wire card
					// stats.
					context.unitFactory.MarkUnitRequired (54);
					break;

				case 11:
					// 61 is the unit whose spawn stats ActivateRune case 11 fetches.
					context.unitFactory.MarkUnitRequired (61);
					context.unitFactory.MarkUnitRequired (49);
					break;

				case 12: // Confusion
					break;

				case 13: // Reverse Damage
					break;

				case 14: // Russian Winter
					break;

				case 15:
					// 49 is the unitId that the skirmisher card stats in ActivateRune case 15
					// spawn.
					context.unitFactory.MarkUnitRequired (49);
					break;

				case 16: // Dive Bomb
					break;
			}
		}

		/// <summary>
		/// Returns true after applying runes 1–16 and false, with nothing done, for any other id.
		/// Stat tables are indexed by runeLevel without clamping, so the level must lie inside
		/// every table a case reads. Timed cases change state now and pass a restore or repeat
		/// action to ApplyActionAfterDuration with a delay in milliseconds.
		/// </summary>
		public bool ActivateRune (GameSimulationContext context, int playerIndex, int runeId, int runeLevel)
		{
			// Fetched once and captured by the closures below, so scheduled actions read the same
			// rule.
			RuneRule runeRule = context.ruleset.GetRuneRule (runeId);

			switch (runeId)
			{
				case 1:
					// Raises every troop card's level by levelAdjustment for the duration and
					// grants one mana per bonus interval during it.
					int levelAdjustment = runeRule.Stats ["levelAdjustment"] [runeLevel];
					PlayerProfile playerProfile = context.playerProfiles [playerIndex];

					for (int i = 0; i < playerProfile.ActiveDeck.TroopCards.Length; i++)
					{
						playerProfile.ActiveDeck.TroopCards [i].Level += levelAdjustment;
						playerProfile.ActiveDeck.TroopsBoosted = true;
					}

					// Troop stats are rebuilt from the new levels before the deck dealer is told,
					// so the dealer sees stats that match the raised levels.
					context.cardFactory.GenerateTroopStats (playerIndex);
					context.deckDealer.CardLevelsChanged ();

					int duration = runeRule.Stats ["duration"] [runeLevel];
					// The revert subtracts the same captured levelAdjustment, so levels return to
					// their earlier values as long as nothing else changed them in between.
					ApplyActionAfterDuration.ScheduleAction (context, duration, () =>
					{
						for (int i = 0; i < playerProfile.ActiveDeck.TroopCards.Length; i++)
						{
							playerProfile.ActiveDeck.TroopCards [i].Level -= levelAdjustment;
							playerProfile.ActiveDeck.TroopsBoosted = false;
						}

						context.cardFactory.GenerateTroopStats (playerIndex);
						context.deckDealer.CardLevelsChanged ();
					});
					int bonusManaInterval = runeRule.Stats ["bonusManaInterval"] [runeLevel];
					// One mana grant is scheduled per interval up to and including the duration:
					// interval 2000 and duration 10000 give grants at 2000, 4000, 6000, 8000 and
					// 10000, five mana in all. bonusManaInterval must be above zero for this loop
					// to end.
					for (int i = bonusManaInterval; i <= duration; i += bonusManaInterval)
					{
						ApplyActionAfterDuration.ScheduleAction (context, i, () =>
						{
							context.manaManager.AddMana (playerIndex, 1);
						});
					}
					break;

				case 2:
					// Same pattern as rune 1, applied to spell cards and spell stats instead of
					// troops.
					int spellLevelAdjustment = runeRule.Stats ["levelAdjustment"] [runeLevel];
					PlayerProfile spellPlayerProfile = context.playerProfiles [playerIndex];

					for (int i = 0; i < spellPlayerProfile.ActiveDeck.SpellCards.Length; i++)
					{
						spellPlayerProfile.ActiveDeck.SpellCards [i].Level += spellLevelAdjustment;
						spellPlayerProfile.ActiveDeck.SpellsBoosted = true;
					}

					context.cardFactory.GenerateSpellStats (playerIndex);
					context.deckDealer.CardLevelsChanged ();

					int duratione = runeRule.Stats ["duration"] [runeLevel];
					ApplyActionAfterDuration.ScheduleAction (context, duratione, () =>
					{
						for (int i = 0; i < spellPlayerProfile.ActiveDeck.SpellCards.Length; i++)
						{
							spellPlayerProfile.ActiveDeck.SpellCards [i].Level -= spellLevelAdjustment;
							spellPlayerProfile.ActiveDeck.SpellsBoosted = false;
						}

						context.cardFactory.GenerateSpellStats (playerIndex);
						context.deckDealer.CardLevelsChanged ();
					});
					int bonusManaIntervale = runeRule.Stats ["bonusManaInterval"] [runeLevel];
					for (int i = bonusManaIntervale; i <= duratione; i += bonusManaIntervale)
					{
						ApplyActionAfterDuration.ScheduleAction (context, i, () =>
						{
							context.manaManager.AddMana (playerIndex, 1);
						});
					}
					break;

				case 3:
					// Visits every simulant once at activation. Only this player's living
					// buildings get the effect, excluding the match's destructible object. The
					// effect reduces only damage that comes from buildings; the titan and general
					// decreases are set to zero.
					context.lockstepSimulation.Process (simulant =>
					{
						Unit unit = simulant as Unit;
						if (unit != null && unit.playerIndex == playerIndex && unit.unitStatsModifier.unitStats.lifeStat.isBuilding && unit.unitStatsModifier.unitStats.unitId != context.ruleset.MatchRuleset.DestructibleObject && unit.Alive)
						{
							ProtectionUnitEffect unitEffect = new ProtectionUnitEffect ();
							unitEffect.millisecondsTillEffectExpires = runeRule.Stats ["effectDuration"] [runeLevel];
							unitEffect.damageTakenByBuildingsMultiplierDecrease = runeRule.Stats ["damageTakenMultiplierDecrease"] [runeLevel];
							unitEffect.damageTakenByTitansMultiplierDecrease = 0;
							unitEffect.damageTakenMultiplierDecrease = 0;
							unitEffect.effectId = GameConstants.UnitEffectId.Protection;
							unit.AddIntrinsicEffect (unitEffect);
						}
					});
					break;

				case 4:
					// Scales each troop card's spawnCount by (1000 + multiplier) per mille,
					// rounded up by adding 999 before dividing. For example, 3 troops with
					// multiplier 500 give (3 × 1500 + 999) / 1000 = 5499 / 1000 = 5.
					for (int i = 0; i < context.playerProfiles [playerIndex].ActiveDeck.TroopCards.Length; i++)
					{
						int cardId = context.playerProfiles [playerIndex].ActiveDeck.TroopCards [i].CardId;
						SpawnUnitAtCastleCardStat cardStat = context.cardFactory.GetCardStat (playerIndex, cardId) as SpawnUnitAtCastleCardStat;
						int oldTroopCount = cardStat.spawnCount;
						cardStat.spawnCount = (int)(((oldTroopCount * (1000 + runeRule.Stats ["spawnCountMultiplier"] [runeLevel])) + (1000 - 1)) / 1000);
						
						// Each iteration schedules its own restore, capturing that card's stat
						// object and its saved count, so every card returns to its own earlier
						// value.
						ApplyActionAfterDuration.ScheduleAction (context, runeRule.Stats ["duration"] [runeLevel], () =>
						{
							cardStat.spawnCount = oldTroopCount;
						});
					}

				    break;

				case 5:
					// For the duration, titan cards cost one less mana, and titans this player
					// spawns in that window move faster.
					for (int i = 0; i < context.playerProfiles [playerIndex].ActiveDeck.TroopCards.Length; i++)
					{
						int cardId = context.playerProfiles [playerIndex].ActiveDeck.TroopCards [i].CardId;
						SpawnUnitCardStat cardStat = context.cardFactory.GetCardStat (playerIndex, cardId) as SpawnUnitCardStat;

						if (cardStat != null)
						{
							UnitRule ruleUnit = context.ruleset.GetUnitRule (cardStat.unitId);

							// A unit counts as a titan when the first entry of its isTitan stat is
							// non-zero.
							if (ruleUnit.Stats ["isTitan"] [0] != 0)
							{
								// The saved cost, not cost + 1, is restored, so a card already at
								// cost 1 (kept at 1 by Math.Max) goes back to exactly 1.
								int oldManaCost = cardStat.manaCost;
								cardStat.manaCost = Math.Max (1, cardStat.manaCost - 1);
								context.deckDealer.CardLevelsChanged ();

								ApplyActionAfterDuration.ScheduleAction (context, runeRule.Stats ["duration"] [runeLevel], () =>
								{
									cardStat.manaCost = oldManaCost;
									context.deckDealer.CardLevelsChanged ();
								});
							}
						}
					}

					int moveSpeedMultiplierIncrease = runeRule.Stats ["moveSpeedMultiplierIncrease"] [runeLevel];
					// Only units spawned while this handler is subscribed are sped up; titans
					// already on the field are untouched. The same delegate instance must be
					// passed to -= later for the unsubscribe to remove it.
					Action<Unit> addMovementSpeed = delegate (Unit unit)
					{
						if (unit.playerIndex != playerIndex)
						{
							return;
						}

						if ((bool)unit.unitStatsModifier.lifeStat.isTitan)
						{
							unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier (moveSpeedMultiplierIncrease);
						}
					};

					context.unitFactory.OnUnitSpawned += addMovementSpeed;
					ApplyActionAfterDuration.ScheduleAction (context, runeRule.Stats ["duration"] [runeLevel],  () =>
					{
						context.unitFactory.OnUnitSpawned -= addMovementSpeed;
					});

					break;

				case 6:
					// Applied once, to this player's living non-building units present at
					// activation: each gets an armor effect and a damage divisor. No expiry or
					// revert is scheduled here.
					context.lockstepSimulation.Process (simulant =>
					{
						Unit unit = simulant as Unit;
						if (unit != null && unit.playerIndex == playerIndex && unit.Alive && !(bool)unit.unitStatsModifier.lifeStat.isBuilding)
						{
							ArmorEffect armorEffect = new ArmorEffect ();
							armorEffect.armorAddPercent = runeRule.Stats ["armorPercentAdd"] [runeLevel];
							unit.AddIntrinsicEffect (armorEffect);
							unit.unitLife.AddDamageDivisor (runeRule.Stats ["damageTakenMultiplierDecrease"] [runeLevel]);
						}
					});
					break;

				case 7:
					// The stat values are read before subscribing, so the spawn handler captures
					// plain ints. Each unit this player spawns during the duration gets its own
					// berserk effect, lasting effectDuration from its spawn, and has damage
					// immunity removed.
					int damageMultiplierIncrease = runeRule.Stats ["damageMultiplierIncrease"] [runeLevel];
					int berserkMoveSpeedMultiplierIncrease = runeRule.Stats ["moveSpeedMultiplierIncrease"] [runeLevel];
					int effectDuration = runeRule.Stats ["effectDuration"] [runeLevel];
					Action<Unit> addBerserkBuff = delegate (Unit u)
					{
						if (u.playerIndex != playerIndex)
						{
							return;
						}

						BerserkUnitEffect berserkUnitEffect = new BerserkUnitEffect ();
						berserkUnitEffect.damageMultiplierIncrease = damageMultiplierIncrease;
						berserkUnitEffect.moveSpeedMultiplierIncrease = berserkMoveSpeedMultiplierIncrease;
						berserkUnitEffect.millisecondsTillEffectExpires = effectDuration;
						u.AddIntrinsicEffect (berserkUnitEffect);
						u.unitLife.RemoveDamageImmune ();
					};
					
					context.unitFactory.OnUnitSpawned += addBerserkBuff;
					ApplyActionAfterDuration.ScheduleAction (context, runeRule.Stats ["duration"] [runeLevel],  () =>
					{
						context.unitFactory.OnUnitSpawned -= addBerserkBuff;
					});

					break;

				case 8:
					// Bomb level is the player's level plus the rune's adjustment, plus the
					// card-of-the-day boost when the boosted card is 82, the card rule used below.
					int levelOfFireBomb = context.playerProfiles [playerIndex].Level + runeRule.Stats ["levelAdjustment"] [runeLevel] + (context.boostedCard == 82 ? context.ruleset.MatchRuleset.CardOfTheDayLevelBoost : 0);
					int maxTimeToCast = runeRule.Stats ["duration"][runeLevel];
					// Casts land within ±FieldSpawnMaximumX on x and ±(65000 − FieldSpawnMaximumX)
					// on y, centred on the field origin.
					int yRange = 65000 - context.ruleset.MatchRuleset.FieldSpawnMaximumX;
					int xRange = context.ruleset.MatchRuleset.FieldSpawnMaximumX;
					
					CardRule fireBombRule = context.ruleset.GetCardRule (82);
					// A single stat object is built once and shared by every scheduled cast.
					FireBombCardStat fireBombStats = new FireBombCardStat ();
					fireBombStats.Initialize(fireBombRule, playerIndex, levelOfFireBomb);

					// Positions are drawn from the simulation's random system when each cast runs,
					// not when it is scheduled.
					Action castFirebomb = delegate {
						long xPosition = context.randomSystem.genrand_intToN (xRange * 2) - xRange;
						long yPosition = context.randomSystem.genrand_intToN (yRange * 2) - yRange;
						FireBombCard firebombCard = new FireBombCard ();
						firebombCard.Initialize(context, playerIndex, new Vector2Fixed(xPosition, yPosition), fireBombStats);
					};
					
					int firebombCastInterval = runeRule.Stats ["castInterval"] [runeLevel];
					
					// Casts happen at interval × j for j from 1 up to but not including duration /
					// interval. Duration 10000 and interval 2000 give i = 5, so four casts at
					// 2000, 4000, 6000 and 8000. castInterval must not be zero, because it is a
					// divisor.
					for (int i = (maxTimeToCast / firebombCastInterval), j = 1; j < i; j++)
					{
						ApplyActionAfterDuration.ScheduleAction (context, firebombCastInterval * j, castFirebomb);
					}

					break;

				case 9:
					// Immediately spawns one wave of every troop card at the castle. The boosted
					// card adds a fixed 2 levels here rather than CardOfTheDayLevelBoost, and
					// spawnCount and spawnPattern are indexed by troopLevel, so those card tables
					// must cover that level.
					for (int i = 0; i < context.playerProfiles [playerIndex].ActiveDeck.TroopCards.Length; i++)
					{
						int cardId = context.playerProfiles [playerIndex].ActiveDeck.TroopCards [i].CardId;
						CardRule ruleCard = context.ruleset.GetCardRule (cardId);
						int troopLevel = context.playerProfiles [playerIndex].Level + runeRule.Stats ["levelAdjustment"] [runeLevel] + (context.boostedCard == ruleCard.CardId ? 2 : 0);

						UnitStats unitStatForSpawn = context.unitFactory.GetUnitStatForSpawn (ruleCard.SpawnsUnit, playerIndex, troopLevel);
						context.unitFactory.SpawnUnitsAtCastle (playerIndex, unitStatForSpawn, ruleCard.Stats ["spawnCount"][troopLevel], ruleCard.Stats ["spawnPattern"][troopLevel]);
					}

					break;

				case 10:
					// Lays barbed wire at a fixed point: y = 45000 for player 0 and −45000
					// otherwise. cardLevel takes the plain player level, while spawnedUnitLevel
					// takes the adjusted and boosted level.
					int barbedWireLevel = context.playerProfiles [playerIndex].Level + runeRule.Stats ["levelAdjustment"] [runeLevel] + (context.boostedCard == 78 ? context.ruleset.MatchRuleset.CardOfTheDayLevelBoost : 0);

					SpawnMultiUnitsCardStat barbedWireCardStats = new SpawnMultiUnitsCardStat {
						playerIndex = playerIndex,
						cardLevel = context.playerProfiles [playerIndex].Level,
						manaCost = 0,
						unitId = 54,
						spellId = 78,
						spawnInMilliseconds = 0,
						noAvoidanceForMilliseconds = 250,
						unitsPerSpawn = runeRule.Stats["barbedWireCount"][runeLevel],
						spellRadius = 12500,
						spawnPattern = 9,
						spawnPositionOffset = 3500,
						spawnedUnitLevel = barbedWireLevel,
						effectDisplayDuration = 3000,
						spawnRandomRotation = false,
						spawnInTerritory = false
					};

					SpawnMultiUnitsCard barbedWireCards = new SpawnMultiUnitsCard();
					barbedWireCards.Initialize(context, playerIndex, playerIndex == 0 ? new Vector2Fixed(0, 45000) : new Vector2Fixed(0, -45000), barbedWireCardStats);
					break;

				case 11:
					// Spawns two cannons at x = ±4000, mirrored in y by side: −15000 for player 0,
					// +15000 for the other.
					int armedLevel = context.playerProfiles [playerIndex].Level + runeRule.Stats ["levelAdjustment"] [runeLevel] + (context.boostedCard == 86 ? context.ruleset.MatchRuleset.CardOfTheDayLevelBoost : 0);
					int currentHealthMultiplier = runeRule.Stats ["currentHealthMultiplier"] [runeLevel];
					UnitStats cannonStat = context.unitFactory.GetUnitStatForSpawn (61, playerIndex, armedLevel);

					// The stats are scaled before spawning: for example, maxHealth 2000 with
					// multiplier 600 gives 2000 × 600 / 1000 = 1200. After both spawns, each
					// unit's maxHealth modifier is set back to the original, and cannonStat is
					// restored so later uses of it are not left scaled.
					long crosshairOriginalHealth = cannonStat.lifeStat.maxHealth;
					cannonStat.lifeStat.maxHealth = cannonStat.lifeStat.maxHealth * currentHealthMultiplier / 1000;

					long offsetMultiplier = playerIndex == 0 ? -1 : 1;

					Unit crossheadUnit = context.unitFactory.SpawnUnitOnField (playerIndex, cannonStat, new Vector2Fixed (4000, offsetMultiplier * 15000));
					Unit crossheadUnit2 = context.unitFactory.SpawnUnitOnField(playerIndex, cannonStat, new Vector2Fixed(-4000, offsetMultiplier * 15000));
					crossheadUnit.unitStatsModifier.lifeStat.maxHealth = new LongModifier(crosshairOriginalHealth);
					crossheadUnit2.unitStatsModifier.lifeStat.maxHealth = new LongModifier(crosshairOriginalHealth);
					cannonStat.lifeStat.maxHealth = crosshairOriginalHealth;

					break;

				case 12: // Confusion
					// Applied once, to enemy living non-building units present at activation. Each
					// gets a confusion effect for the effect duration and a lower damage
					// multiplier; no restore of the multiplier is scheduled here.
					int confusionEffectDuration = runeRule.Stats ["effectDuration"] [runeLevel];
					int damageMultiplierDecrease = runeRule.Stats ["damageMultiplierDecrease"] [runeLevel];

					context.lockstepSimulation.Process (simulant =>
					{
						Unit unit = simulant as Unit;
						if (unit != null && unit.playerIndex != playerIndex && !unit.unitStatsModifier.unitStats.lifeStat.isBuilding && unit.Alive)
						{
							ConfusionUnitEffect confusionUnitEffect = new ConfusionUnitEffect ();
							confusionUnitEffect.millisecondsTillEffectExpires = confusionEffectDuration;
							unit.AddIntrinsicEffect (confusionUnitEffect);
							unit.SubtractDamageMultiplier (damageMultiplierDecrease);
						}
					});
					break;

				case 13: // Reverse Damage
					// Only this player's living castle and tower units receive the reverse-damage
					// effect; the early returns skip everything else.
					context.lockstepSimulation.Process (simulant =>
					{
						Unit unit = simulant as Unit;
						if (unit == null)
						{
							return;
						}

						if (!unit.Alive)
						{
							return;
						}

						if (unit.playerIndex != playerIndex)
						{
							return;
						}

						if (unit.unitStatsModifier.unitStats.unitId != context.ruleset.MatchRuleset.CastleUnit && unit.unitStatsModifier.unitStats.unitId != context.ruleset.MatchRuleset.TowerUnit)
						{
							return;
						}

						ReverseDamageEffect reverseDamageUnitEffect = new ReverseDamageEffect ();
						reverseDamageUnitEffect.millisecondsTillEffectExpires = runeRule.Stats ["effectDuration"] [runeLevel];
						reverseDamageUnitEffect.reverseDamageMultiplier = runeRule.Stats ["reverseDamageMultiplier"] [runeLevel];
						reverseDamageUnitEffect.unitEffectId = GameConstants.UnitEffectId.ReverseDamage;
						unit.AddIntrinsicEffect (reverseDamageUnitEffect);
					});

					break;

				case 14: // Russian Winter
					// Damage per tick is the base value scaled by the player's level multiplier
					// and then by (1000 + damageIncrease) per mille, truncating after each
					// division. Level 2 gives 1210; base 100 with increase 200 gives 100 × 1210 /
					// 1000 = 121, then 121 × 1200 / 1000 = 145.
					long levelMultiplier = CalculateLevelDamageMultiplier (context.playerProfiles [playerIndex].Level);
					long vehicleDamagePerTick = runeRule.Stats ["vehicleDamagePerTick"] [runeLevel] * levelMultiplier / 1000 * (1000 + runeRule.Stats ["damageIncrease"] [runeLevel]) / 1000;
					long damagePerTick = runeRule.Stats ["damagePerTick"] [runeLevel] * levelMultiplier / 1000 * (1000 + runeRule.Stats ["damageIncrease"] [runeLevel]) / 1000;
					int tickDuration = runeRule.Stats ["tickDuration"] [runeLevel];
					int winterDuration = runeRule.Stats ["duration"] [runeLevel];
					int moveSpeedMultiplierDecrease = runeRule.Stats ["moveSpeedMultiplierDecrease"] [runeLevel];
					int moveSpeedDecreaseTitan = runeRule.Stats ["moveSpeedDecreaseTitan"] [runeLevel];
					
					// Each tick visits enemy living non-buildings. The slow effect is added on the
					// first tick a unit is hit and refreshed to two ticks on later ones, so it
					// carries across the gap between ticks and lapses about two ticks after the
					// last. Titans take the titan slow and vehicleDamagePerTick. The unit is
					// passed as its own damage source.
					Action russianWinterDamage = delegate {
						context.lockstepSimulation.Process (simulant =>
						{
							Unit unit = simulant as Unit;
							if (unit != null && unit.playerIndex != playerIndex && !unit.unitStatsModifier.unitStats.lifeStat.isBuilding && unit.Alive)
							{
								RussianWinterUnitEffect unitEffect = unit.GetUnitEffect<RussianWinterUnitEffect>();
								if (unitEffect == null)
								{
									int currentMoveSpeedMultiplierDecrease = (bool)unit.unitStatsModifier.lifeStat.isTitan ? moveSpeedDecreaseTitan : moveSpeedMultiplierDecrease;
									unitEffect = new RussianWinterUnitEffect{moveSpeedMultiplierDecrease = currentMoveSpeedMultiplierDecrease};
									unitEffect.millisecondsTillEffectExpires = tickDuration * 2;
									unit.AddEffect (unitEffect);
								}
								else
								{
									unitEffect.millisecondsTillEffectExpires = tickDuration * 2;
								}

								long currentDamagePerTick = (bool)unit.unitStatsModifier.lifeStat.isTitan ? vehicleDamagePerTick : damagePerTick;
								unit.unitLife.TakeDamage (unit, currentDamagePerTick);
							}
						});
					};

					// Ticks fall at tickDuration, 2 × tickDuration, and so on up to winterDuration
					// inclusive: 1000 and 5000 give five ticks. tickDuration must be above zero
					// for the loop to end.
					for (int i = tickDuration; i <= winterDuration; i += tickDuration)
					{
						ApplyActionAfterDuration.ScheduleAction (context, i, russianWinterDamage);
					}

					break;

				case 15:
					// Drops troopSpawns skirmisher squads at once, each at its own random
					// position. Unlike the bomb runes, the random draws happen at activation.
					int levelOfSkirmishers = context.playerProfiles [playerIndex].Level + runeRule.Stats ["levelAdjustment"] [runeLevel] + (context.boostedCard == 77 ? context.ruleset.MatchRuleset.CardOfTheDayLevelBoost : 0);
					int skirmishYRange = 65000 - context.ruleset.MatchRuleset.FieldSpawnMaximumX;
					int skirmishXRange = context.ruleset.MatchRuleset.FieldSpawnMaximumX;
					
					for (int i = runeRule.Stats ["troopSpawns"] [runeLevel], j = 0; j < i; j++)
					{
						long xPosition = context.randomSystem.genrand_intToN (skirmishXRange * 2) - skirmishXRange;
						long yPosition = context.randomSystem.genrand_intToN (skirmishYRange * 2) - skirmishYRange;

						SpawnMultiUnitsCardStat matchDayCardStats = new SpawnMultiUnitsCardStat {
							playerIndex = playerIndex,
							cardLevel = levelOfSkirmishers,
							manaCost = 0,
							unitId = 49,
							spellId = 77,
							spawnInMilliseconds = 0,
							noAvoidanceForMilliseconds = 4000,
							unitsPerSpawn = runeRule.Stats["unitsPerSpawn"][runeLevel],
							spellRadius = 4000,
							spawnPattern = 6,
							spawnPositionOffset = 2000,
							spawnedUnitLevel = levelOfSkirmishers,
							effectDisplayDuration = 2400,
							spawnRandomRotation = false,
							spawnInTerritory = false
						};

						SpawnMultiUnitsCard skirmisherCards = new SpawnMultiUnitsCard();
						skirmisherCards.Initialize(context, playerIndex, new Vector2Fixed(xPosition, yPosition), matchDayCardStats);
					}

					break;

				case 16: // Dive Bomb
					// Same scheduling as rune 8, using card 110's bomb stats and DiveBombCard
					// casts; diveBombIntervals must not be zero.
					int diveBombingLevel = context.playerProfiles [playerIndex].Level + runeRule.Stats ["levelAdjustment"] [runeLevel] + (context.boostedCard == 110 ? context.ruleset.MatchRuleset.CardOfTheDayLevelBoost : 0);
					int maxTimeToBomb = runeRule.Stats ["duration"][runeLevel];
					int yDiveBombRange = 65000 - context.ruleset.MatchRuleset.FieldSpawnMaximumX;
					int xDiveBombRange = context.ruleset.MatchRuleset.FieldSpawnMaximumX;

					CardRule bombCardRule = context.ruleset.GetCardRule (110);
					BombCardStat bombStat = new BombCardStat ();
					bombStat.Initialize(bombCardRule, playerIndex, diveBombingLevel);

					Action castDiveBomb = delegate {
						long xPosition = context.randomSystem.genrand_intToN (xDiveBombRange * 2) - xDiveBombRange;
						long yPosition = context.randomSystem.genrand_intToN (yDiveBombRange * 2) - yDiveBombRange;
						DiveBombCard bombCard = new DiveBombCard ();
						bombCard.Initialize (context, playerIndex, new Vector2Fixed(xPosition, yPosition), bombStat);
					};
					
					int diveBombIntervals = runeRule.Stats ["castInterval"] [runeLevel];
					
					// Cast count follows the rule of rune 8: duration / interval − 1 casts, at
					// whole multiples of the interval.
					for (int i = (maxTimeToBomb / diveBombIntervals), j = 1; j < i; j++)
					{
						ApplyActionAfterDuration.ScheduleAction (context, diveBombIntervals * j, castDiveBomb);
					}
				    break;
			    // Unknown rune ids leave the simulation untouched and report failure to the
			    // caller.
			    default:
				    return false;
			}

			return true;
		}

		/// <summary>
		/// Compounds a 10% increase per level in per mille, truncating at each step: level 0 or
		/// below gives 1000, level 1 gives 1100, level 2 gives 1210, level 3 gives 1331.
		/// </summary>
		public static long CalculateLevelDamageMultiplier (int level)
		{
			long levelMultiplier = 1000;
			for (int i = 0; i < level; i++)
			{
				levelMultiplier = levelMultiplier * 1100 / 1000;
			}

			return levelMultiplier;
		}

		/// <summary>
		/// 78 matches the spellId of rune 10's barbed-wire stats, and 86 matches the boosted-card
		/// check in rune 11; every other rune returns 0.
		/// </summary>
		public int GetCardStatId (int runeId)
		{
			switch (runeId)
			{
				case 10: return 78;
				case 11: return 86;
				default: return 0;
			}
		}

		/// <summary>
		/// Clamps the level to the last entry of the table, then writes a sign, a space and the
		/// magnitude with group separators: −2 gives "- 2", and 0 gives "+ 0".
		/// </summary>
		private string GetLevelAdjustmentString (RuneRule runeRule, int runeLevel)
		{
			int levelAdjustment = runeRule.Stats ["levelAdjustment"] [Math.Min (runeRule.Stats ["levelAdjustment"].Count - 1, runeLevel)];
			return (levelAdjustment < 0 ? "- " : "+ ") + Math.Abs (levelAdjustment).ToString ("N0");
		}

		/// <summary>
		/// Negative levels become 0, and levels past the end of a table use its last entry.
		/// Durations are divided by 1000 in integers, so 2500 shows as 2. bonusManaInterval is
		/// divided by 1000f, so 1500 shows as 1.5. Per-mille stats are divided by 10 to show
		/// percent, so 250 shows as 25. Unknown ids give an empty string.
		/// </summary>
		public string GetRuneDescription (int runeId, int runeLevel)
		{
			runeLevel = Math.Max (0, runeLevel);
			// The localization key is built from the rune id, for example "RuneDescription_7" for
			// rune 7.
			string description = ScriptLocalization.Get (string.Format ("RuneDescription_{0}", runeId));
			RuneRule runeRule = GameMaster.instance.BattleRuleset.GetRuneRule (runeId);

			switch (runeId)
			{
				case 1:
					// The argument order has to match the placeholders in the localized string for
					// each rune id.
					return string.Format (description, runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000,
						runeRule.Stats ["bonusManaInterval"] [Math.Min (runeRule.Stats ["bonusManaInterval"].Count - 1, runeLevel)]/1000f,
						GetLevelAdjustmentString (runeRule, runeLevel));
				case 2:
					return string.Format (description, runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000,
						runeRule.Stats ["bonusManaInterval"] [Math.Min (runeRule.Stats ["bonusManaInterval"].Count - 1, runeLevel)]/1000f,
						GetLevelAdjustmentString (runeRule, runeLevel));
				case 3:
					return string.Format (description, runeRule.Stats ["damageTakenMultiplierDecrease"] [Math.Min (runeRule.Stats ["damageTakenMultiplierDecrease"].Count - 1, runeLevel)] / 10,
						runeRule.Stats ["effectDuration"] [Math.Min (runeRule.Stats ["effectDuration"].Count - 1, runeLevel)] / 1000);
				case 4:
					return string.Format (description, runeRule.Stats ["spawnCountMultiplier"] [Math.Min (runeRule.Stats ["spawnCountMultiplier"].Count - 1, runeLevel)] / 10,
						runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000);
				case 5:
					return string.Format (description, runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000,
						runeRule.Stats ["moveSpeedMultiplierIncrease"] [Math.Min (runeRule.Stats ["moveSpeedMultiplierIncrease"].Count - 1, runeLevel)] / 10);
				case 6:
					return string.Format (description, runeRule.Stats ["armorPercentAdd"] [Math.Min (runeRule.Stats ["armorPercentAdd"].Count - 1, runeLevel)] / 10,
						runeRule.Stats ["damageTakenMultiplierDecrease"] [Math.Min (runeRule.Stats ["damageTakenMultiplierDecrease"].Count - 1, runeLevel)] / 10);
				case 7:
					return string.Format (description, runeRule.Stats ["damageMultiplierIncrease"] [Math.Min (runeRule.Stats ["damageMultiplierIncrease"].Count - 1, runeLevel)] / 10,
						runeRule.Stats ["moveSpeedMultiplierIncrease"] [Math.Min (runeRule.Stats ["moveSpeedMultiplierIncrease"].Count - 1, runeLevel)] / 10,
						runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000);
				case 8:
					return string.Format (description, runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000,
						GetLevelAdjustmentString (runeRule, runeLevel));
				case 9:
					return string.Format (description, GetLevelAdjustmentString (runeRule, runeLevel));
				case 10:
					return string.Format (description, runeRule.Stats ["barbedWireCount"] [Math.Min (runeRule.Stats ["barbedWireCount"].Count - 1, runeLevel)], GetLevelAdjustmentString (runeRule, runeLevel));
				case 11:
					// Here the level string is argument 0 and the health percent argument 1;
					// GetRuneUpgradeStat passes them in the opposite order.
					return string.Format (description, GetLevelAdjustmentString (runeRule, runeLevel), runeRule.Stats ["currentHealthMultiplier"] [Math.Min (runeRule.Stats ["currentHealthMultiplier"].Count - 1, runeLevel)] / 10);
				case 12: // Confusion
					return string.Format (description, runeRule.Stats ["effectDuration"] [Math.Min (runeRule.Stats ["effectDuration"].Count - 1, runeLevel)] / 1000,
						runeRule.Stats ["damageMultiplierDecrease"] [Math.Min (runeRule.Stats ["damageMultiplierDecrease"].Count - 1, runeLevel)] / 10);
				case 13: // Reverse Damage
					return string.Format (description, runeRule.Stats ["reverseDamageMultiplier"] [Math.Min (runeRule.Stats ["reverseDamageMultiplier"].Count - 1, runeLevel)] / 10,
						runeRule.Stats ["effectDuration"] [Math.Min (runeRule.Stats ["effectDuration"].Count - 1, runeLevel)] / 1000);
				case 14: // Russian Winter
					return string.Format (description, runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000,
						runeRule.Stats ["damageIncrease"] [Math.Min (runeRule.Stats ["damageIncrease"].Count - 1, runeLevel)] / 10);
				case 15:
					return string.Format (description, runeRule.Stats ["troopSpawns"] [Math.Min (runeRule.Stats ["troopSpawns"].Count - 1, runeLevel)],
						GetLevelAdjustmentString (runeRule, runeLevel));
				case 16: // Dive Bomb
					return string.Format (description, runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000,
						GetLevelAdjustmentString (runeRule, runeLevel));
				default:
				    return string.Empty;
			}
		}

		/// <summary>
		/// Uses the same clamping and scaling as GetRuneDescription, with keys
		/// "RuneStatUpgrade_{id}". Some cases pass fewer arguments: runes 1 and 2 omit the level
		/// string, and rune 7 omits the duration. Unknown ids give an empty string.
		/// </summary>
		public string GetRuneUpgradeStat (int runeId, int runeLevel)
		{
			runeLevel = Math.Max (0, runeLevel);
			RuneRule runeRule = GameMaster.instance.BattleRuleset.GetRuneRule (runeId);
			string description = ScriptLocalization.Get (string.Format ("RuneStatUpgrade_{0}", runeId));

			switch (runeId)
			{
				case 1:
					return string.Format (description, runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000,
						runeRule.Stats ["bonusManaInterval"] [Math.Min (runeRule.Stats ["bonusManaInterval"].Count - 1, runeLevel)]/1000f);
				case 2:
					return string.Format (description, runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000,
						runeRule.Stats ["bonusManaInterval"] [Math.Min (runeRule.Stats ["bonusManaInterval"].Count - 1, runeLevel)]/1000f);
				case 3:
					return string.Format (description, runeRule.Stats ["damageTakenMultiplierDecrease"] [Math.Min (runeRule.Stats ["damageTakenMultiplierDecrease"].Count - 1, runeLevel)] / 10,
						runeRule.Stats ["effectDuration"] [Math.Min (runeRule.Stats ["effectDuration"].Count - 1, runeLevel)] / 1000);
				case 4:
					return string.Format (description, runeRule.Stats ["spawnCountMultiplier"] [Math.Min (runeRule.Stats ["spawnCountMultiplier"].Count - 1, runeLevel)] / 10,
						runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000);
				case 5:
					return string.Format (description, runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000,
						runeRule.Stats ["moveSpeedMultiplierIncrease"] [Math.Min (runeRule.Stats ["moveSpeedMultiplierIncrease"].Count - 1, runeLevel)] / 10);
				case 6:
					return string.Format (description, runeRule.Stats ["armorPercentAdd"] [Math.Min (runeRule.Stats ["armorPercentAdd"].Count - 1, runeLevel)] / 10,
						runeRule.Stats ["damageTakenMultiplierDecrease"] [Math.Min (runeRule.Stats ["damageTakenMultiplierDecrease"].Count - 1, runeLevel)] / 10);
				case 7:
					return string.Format (description, runeRule.Stats ["damageMultiplierIncrease"] [Math.Min (runeRule.Stats ["damageMultiplierIncrease"].Count - 1, runeLevel)] / 10,
						runeRule.Stats ["moveSpeedMultiplierIncrease"] [Math.Min (runeRule.Stats ["moveSpeedMultiplierIncrease"].Count - 1, runeLevel)] / 10);
				case 8:
					return string.Format (description, runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000, GetLevelAdjustmentString (runeRule, runeLevel));
				case 9:
					return string.Format (description, GetLevelAdjustmentString (runeRule, runeLevel));
				case 10:
					return string.Format (description, runeRule.Stats ["barbedWireCount"] [Math.Min (runeRule.Stats ["barbedWireCount"].Count - 1, runeLevel)], GetLevelAdjustmentString (runeRule, runeLevel));
				case 11:
					// The health percent comes first here, the reverse of the order
					// GetRuneDescription uses for rune 11.
					return string.Format (description, runeRule.Stats ["currentHealthMultiplier"] [Math.Min (runeRule.Stats ["currentHealthMultiplier"].Count - 1, runeLevel)] / 10, GetLevelAdjustmentString (runeRule, runeLevel));
				case 12: // Confusion
					return string.Format (description, runeRule.Stats ["effectDuration"] [Math.Min (runeRule.Stats ["effectDuration"].Count - 1, runeLevel)] / 1000,
						runeRule.Stats ["damageMultiplierDecrease"] [Math.Min (runeRule.Stats ["damageMultiplierDecrease"].Count - 1, runeLevel)] / 10);
				case 13: // Reverse Damage
					return string.Format (description, runeRule.Stats ["reverseDamageMultiplier"] [Math.Min (runeRule.Stats ["reverseDamageMultiplier"].Count - 1, runeLevel)] / 10,
						runeRule.Stats ["effectDuration"] [Math.Min (runeRule.Stats ["effectDuration"].Count - 1, runeLevel)] / 1000);
				case 14: // Russian Winter
					return string.Format (description, runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000, runeRule.Stats ["damageIncrease"] [Math.Min (runeRule.Stats ["damageIncrease"].Count - 1, runeLevel)] / 10);
				case 15:
					return string.Format (description, runeRule.Stats ["troopSpawns"] [Math.Min (runeRule.Stats ["troopSpawns"].Count - 1, runeLevel)], GetLevelAdjustmentString (runeRule, runeLevel));
				case 16: // Dive Bomb
					return string.Format (description, runeRule.Stats ["duration"] [Math.Min (runeRule.Stats ["duration"].Count - 1, runeLevel)] / 1000, GetLevelAdjustmentString (runeRule, runeLevel));
				default:
					return string.Empty;
			    }
		}
    }
}
