/*
 * Holds per-unit stat definitions and their runtime modifier wrappers. Each stat constructor reads
 * values from rule.Stats by key and takes the entry at stats.level. Keys read without a
 * ContainsKey check are required; checked keys fall back to a default. Each modifier constructor
 * wraps the matching base values in LongModifier, IntModifier, DurationModifier or
 * ObjectFlagModifier, so a stat must exist before its modifier. The side and flag bits chosen here
 * decide which objects a unit's target searches match.
 */
namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Target search stat with an extra priority radius. The three priority values are optional and
	/// stay 0 when their keys are absent.
	/// </summary>
	public class PriorityTargetSearchStat : TargetSearchStat
	{
		public readonly  long prioritySearchRadius;
		
		public readonly  int infantryPriority;
		
		public readonly  int buildingPriority;
		
		public readonly  int titanPriority;
		
		public PriorityTargetSearchStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
			: base(rule, stats)
		{
			prioritySearchRadius = rule.Stats["prioritySearchRadius"][stats.level];
			if (rule.Stats.ContainsKey("infantryPriority"))
			{
				infantryPriority = rule.Stats["infantryPriority"][stats.level];
			}
			if (rule.Stats.ContainsKey("buildingPriority"))
			{
				buildingPriority = rule.Stats["buildingPriority"][stats.level];
			}
			if (rule.Stats.ContainsKey("titanPriority"))
			{
				titanPriority = rule.Stats["titanPriority"][stats.level];
			}
		}
	}

	/// <summary>
	/// Wraps only prioritySearchRadius. The infantry, building and titan priorities have no
	/// modifier and remain on PriorityTargetSearchStat.
	/// </summary>
	public class PriorityTargetSearchStatModifier : TargetSearchStatModifier
	{
		public LongModifier prioritySearchRadius;

		public PriorityTargetSearchStatModifier(PriorityTargetSearchStat stat)
			: base(stat)
		{
			prioritySearchRadius = new LongModifier(stat.prioritySearchRadius);
		}
	}

	/// <summary>
	/// Projectile values: when the rule leaves them out, splash and offset radius default to 0 and
	/// the per-frame cap defaults to 5.
	/// </summary>
	public class ProjectileStat
	{
		public readonly  long projectileVelocity;

		public readonly  long projectileSplashRadius;

		public readonly  long projectileOffsetRadius;

		public readonly  int maxProjectilesPerFrame;

		public ProjectileStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
		{
			// projectileVelocity is the only key in this constructor that is required.
			projectileVelocity = rule.Stats["projectileVelocity"][stats.level];
			if (rule.Stats.ContainsKey("projectileSplashRadius"))
			{
				projectileSplashRadius = rule.Stats["projectileSplashRadius"][stats.level];
			}
			else
			{
				projectileSplashRadius = 0;
			}
			if (rule.Stats.ContainsKey("projectileOffsetRadius"))
			{
				projectileOffsetRadius = rule.Stats["projectileOffsetRadius"][stats.level];
			}
			else
			{
				projectileOffsetRadius = 0;
			}
			if (rule.Stats.ContainsKey("maxProjectilesPerFrame"))
			{
				maxProjectilesPerFrame = rule.Stats["maxProjectilesPerFrame"][stats.level];
			}
			else
			{
				maxProjectilesPerFrame = 5;
			}
		}
	}

	public class ProjectileStatModifier
	{
		public LongModifier projectileVelocity;

		public LongModifier projectileSplashRadius;

		public LongModifier projectileOffsetRadius;

		public IntModifier maxProjectilesPerFrame;

		public ProjectileStatModifier(ProjectileStat stat)
		{
			projectileVelocity = new LongModifier(stat.projectileVelocity);
			projectileSplashRadius = new LongModifier(stat.projectileSplashRadius);
			projectileOffsetRadius = new LongModifier(stat.projectileOffsetRadius);
			maxProjectilesPerFrame = new IntModifier(stat.maxProjectilesPerFrame);
		}
	}

	/// <summary>
	/// Every key here is required. TitanStat takes no constructor arguments, so nothing else is
	/// read from the rule.
	/// </summary>
	public class RadiomanStat : TitanStat
	{
		public readonly  long airSupportCooldown;
		public readonly  long airSupportOffsetAngle;
		public readonly  int artilleryShots;
		public readonly  int artilleryRadius;
		public readonly  int bombingRunShots;
		public readonly  int bombingRunDistance;
		public readonly  int strafingRunShots;

		public RadiomanStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
		{
			airSupportCooldown = rule.Stats["airSupportCooldown"][stats.level];
			airSupportOffsetAngle = rule.Stats["airSupportOffsetAngle"][stats.level];
			artilleryShots = rule.Stats["artilleryShots"][stats.level];
			artilleryRadius = rule.Stats["artilleryRadius"][stats.level];
			bombingRunShots = rule.Stats["bombingRunShots"][stats.level];
			bombingRunDistance = rule.Stats["bombingRunDistance"][stats.level];
			strafingRunShots = rule.Stats["strafingRunShots"][stats.level];
		}
	}

	/// <summary>
	/// Adds the duration offset and minimum health percent keys, both required, to the keys
	/// SpawnUnitStat reads.
	/// </summary>
	public class RandomSpawnUnitStat : SpawnUnitStat
	{
		public readonly  long maxDurationOffsetPerSpawn;
		public readonly  long minHealthPercentToSpawn;

		public RandomSpawnUnitStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
			: base(rule, stats)
		{
			maxDurationOffsetPerSpawn = rule.Stats["maxDurationOffsetPerSpawn"][stats.level];
			minHealthPercentToSpawn = rule.Stats["minHealthPercentToSpawn"][stats.level];
		}
	}

	public class RandomSpawnUnitStatModifier : SpawnUnitStatModifier
	{
		public LongModifier maxDurationOffsetPerSpawn;
		public LongModifier minHealthPercentToSpawn;

		public RandomSpawnUnitStatModifier(RandomSpawnUnitStat stat)
			: base(stat)
		{
			maxDurationOffsetPerSpawn = new LongModifier(stat.maxDurationOffsetPerSpawn);
			minHealthPercentToSpawn = new LongModifier(stat.minHealthPercentToSpawn);
		}
	}

	public class RangeDependentAttackStat : SingleAttackStat
	{
		public readonly  long secondaryAttackDuration;
		public readonly  long secondaryDurationUntilDamage;
		public readonly  long secondaryAttackRange;
		public RangeDependentAttackStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
			: base(rule, stats)
		{
			// The key read here is secondaryAttackSpeed, not secondaryAttackDuration, so rule data
			// must use that name.
			secondaryAttackDuration = rule.Stats["secondaryAttackSpeed"][stats.level];
			secondaryDurationUntilDamage = rule.Stats["secondaryDurationUntilDamage"][stats.level];
			secondaryAttackRange = rule.Stats["secondaryAttackRange"][stats.level];
		}
	}

	/// <summary>
	/// Wraps all three secondary attack values, including the one read from secondaryAttackSpeed.
	/// </summary>
	public class RangeDependentAttackStatModifier : SingleAttackStatModifier
	{
		public LongModifier secondaryAttackDuration;
		public LongModifier secondaryDurationUntilDamage;
		public LongModifier secondaryAttackRange;

		public RangeDependentAttackStatModifier(RangeDependentAttackStat stat)
			: base(stat)
		{
			secondaryAttackDuration = new LongModifier(stat.secondaryAttackDuration);
			secondaryDurationUntilDamage = new LongModifier(stat.secondaryDurationUntilDamage);
			secondaryAttackRange = new LongModifier(stat.secondaryAttackRange);
		}
	}

	public class RegeneratingLifeStat : LifeStat
	{
		public readonly  long millihealthRegeneratedPerSecond;

		public readonly  long regenerateDelayDuration;

		/// <summary>
		/// milliManaValue is passed through to LifeStat unchanged; only the two regeneration keys
		/// are read here.
		/// </summary>
		public RegeneratingLifeStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats, int milliManaValue)
			: base(rule, stats, milliManaValue)
		{
			millihealthRegeneratedPerSecond = rule.Stats["millihealthRegeneratedPerSecond"][stats.level];
			regenerateDelayDuration = rule.Stats["regenerateDelayDuration"][stats.level];
		}
	}

	public class RegeneratingLifeStatModifier : LifeStatModifier
	{
		public LongModifier millihealthRegeneratedPerSecond;

		public LongModifier regenerateDelayDuration;

		public RegeneratingLifeStatModifier(RegeneratingLifeStat stat)
			: base(stat)
		{
			millihealthRegeneratedPerSecond = new LongModifier(stat.millihealthRegeneratedPerSecond);
			regenerateDelayDuration = new LongModifier(stat.regenerateDelayDuration);
		}
	}

	/// <summary>
	/// Four scaling keys, all required, added to those DamageStat reads; ScalingDamageStatModifier
	/// wraps each of them.
	/// </summary>
	public class ScalingDamageStat : DamageStat
	{
		public readonly  long maxDamage;

		public readonly  long maxDamageVsTitan;

		public readonly  long maxDamageVsBuilding;

		public readonly  long damageMultiplierPerTick;

		public ScalingDamageStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
			: base(rule, stats)
		{
			maxDamage = rule.Stats["maxDamage"][stats.level];
			maxDamageVsTitan = rule.Stats["maxDamageVsTitan"][stats.level];
			maxDamageVsBuilding = rule.Stats["maxDamageVsBuilding"][stats.level];
			damageMultiplierPerTick = rule.Stats["damageMultiplierPerTick"][stats.level];
		}
	}

	public class ScalingDamageStatModifier : DamageStatModifier
	{
		public LongModifier maxDamage;

		public LongModifier maxDamageVsTitan;

		public LongModifier maxDamageVsBuilding;

		public LongModifier damageMultiplierPerTick;

		public ScalingDamageStatModifier(ScalingDamageStat stat)
			: base(stat)
		{
			maxDamage = new LongModifier(stat.maxDamage);
			maxDamageVsTitan = new LongModifier(stat.maxDamageVsTitan);
			maxDamageVsBuilding = new LongModifier(stat.maxDamageVsBuilding);
			damageMultiplierPerTick = new LongModifier(stat.damageMultiplierPerTick);
		}
	}

	/// <summary>
	/// Only the stun duration is read; TitanStat adds nothing.
	/// </summary>
	public class ShotgunnerStat : TitanStat
	{
		public readonly  long stunEffectDuration;

		public ShotgunnerStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
		{
			stunEffectDuration = rule.Stats["stunEffectDuration"][stats.level];
		}
	}

	public class SingleAttackStat : AttackStat
	{
		public readonly  int attackDuration;

		public readonly  int durationUntilDamage;

		public readonly  int firstAttackDelayDuration;

		public SingleAttackStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
			: base(rule, stats)
		{
			attackDuration = rule.Stats["attackDuration"][stats.level];
			durationUntilDamage = rule.Stats["durationUntilDamage"][stats.level];
			// Optional key: when it is absent the first attack delay is 0, while attackDuration
			// and durationUntilDamage are required.
			if (rule.Stats.ContainsKey("firstAttackDelayDuration"))
			{
				firstAttackDelayDuration = rule.Stats["firstAttackDelayDuration"][stats.level];
			}
			else
			{
				firstAttackDelayDuration = 0;
			}
		}
	}

	/// <summary>
	/// Uses DurationModifier for the three timing values, built from their int base values.
	/// </summary>
	public class SingleAttackStatModifier : AttackStatModifier
	{
		public DurationModifier attackDuration;

		public DurationModifier durationUntilDamage;

		public DurationModifier firstAttackDelayDuration;

		public SingleAttackStatModifier(SingleAttackStat stat)
			: base(stat)
		{
			attackDuration = new DurationModifier(stat.attackDuration);
			durationUntilDamage = new DurationModifier(stat.durationUntilDamage);
			firstAttackDelayDuration = new DurationModifier(stat.firstAttackDelayDuration);
		}
	}

	public class SniperStat : TitanStat
	{
		public readonly  long retreatStopDistance;
		public readonly  int capturePointDefenseMin;
		public readonly  bool prioritizeRadioOperator;

		public SniperStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
		{
			retreatStopDistance = rule.Stats["retreatStopDistance"][stats.level];
			capturePointDefenseMin = rule.Stats["capturePointDefenseMin"][stats.level];
			// Stored as a bool: any nonzero value is true.
			prioritizeRadioOperator = rule.Stats["prioritizeRadioOperator"][stats.level] != 0;
		}
	}

	/// <summary>
	/// Derives collision and targeting bit flags from the rule. Bit 1 is set for player 0 and bit 2
	/// for any other player. Bits 4 and 8 come from the flying and vehicle keys, and 16 is used for
	/// wisps and destructibles.
	/// </summary>
	public class SpatialStat
	{
		
		public readonly  long unitRadius;

		public readonly  int unitObjectFlags;
		
		public readonly  int avoidanceSearchFlags;

		public SpatialStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
		{
			unitRadius = rule.Stats["radius"][stats.level];
			// isFlying is required. Flying units start with 8, all others with 4.
			avoidanceSearchFlags = rule.Stats["isFlying"][stats.level] == 0 ? 4 : 8;
			if (rule.Stats.ContainsKey("isVehicle") && rule.Stats["isVehicle"][stats.level] != 0)
			{
				// A vehicle adds 8, so a ground vehicle ends with 4|8 = 12 while a flying vehicle
				// stays at 8.
				avoidanceSearchFlags |= 8;
			}
			if (rule.Stats.ContainsKey("isWisp") && rule.Stats["isWisp"][stats.level] != 0)
			{
				// isWisp replaces every earlier bit with 16, so a wisp ignores the flying and
				// vehicle results.
				avoidanceSearchFlags = 16;
			}
			// Player 0 gets bit 1 and any other index gets bit 2; this is the bit the opposite
			// side's TargetSearchStat puts in its search flags. Example: a ground vehicle for
			// player 1 gives 12|2 = 14.
			unitObjectFlags = ((stats.playerIndex == 0) ? (avoidanceSearchFlags | 1) : (avoidanceSearchFlags | 2));
			if (rule.Stats.ContainsKey("isNotTargetable") && rule.Stats["isNotTargetable"][stats.level] != 0)
			{
				// Clears both side bits and keeps the movement bits, so 14 becomes 12.
				unitObjectFlags = unitObjectFlags & ~(1 | 2);
			}
			if (rule.Stats.ContainsKey("isDestructible") && rule.Stats["isDestructible"][stats.level] != 0)
			{
				// Checked last, so it overrides wisp, vehicle and isNotTargetable. Avoidance
				// becomes 16 and object flags become 16|1|2 = 19, carrying both side bits.
				avoidanceSearchFlags = 16;
				unitObjectFlags = avoidanceSearchFlags | 1 | 2;
			}
		}
	}

	/// <summary>
	/// Wraps the radius and both flag sets, using the final values computed in SpatialStat.
	/// </summary>
	public class SpatialStatModifier
	{
		public LongModifier unitRadius;

		public ObjectFlagModifier unitObjectFlags;

		public ObjectFlagModifier avoidanceSearchFlags;

		public SpatialStatModifier(SpatialStat spatialStat)
		{
			unitRadius = new LongModifier(spatialStat.unitRadius);
			unitObjectFlags = new ObjectFlagModifier(spatialStat.unitObjectFlags);
			avoidanceSearchFlags = new ObjectFlagModifier(spatialStat.avoidanceSearchFlags);
		}
	}

	/// <summary>
	/// Values for spawning units. spawnUnitId comes from rule.SpawnsUnit and is not level-indexed,
	/// spawnMilliManaPerUnit defaults to 0, and spawnedUnitStats is not set by this constructor.
	/// </summary>
	public class SpawnUnitStat
	{
		public readonly  long spawnInMilliseconds;
		public readonly  long noAvoidanceForMilliseconds;
		public readonly  int unitMoveDirection;
		public readonly  int unitsPerSpawn;
		public readonly  int spawnedUnitLevel;
		public readonly  int spawnPositionOffset;
		public readonly  int spawnUnitId;
		public readonly  int spawnMilliManaPerUnit;
		public UnitStats spawnedUnitStats;

		public SpawnUnitStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
		{
			spawnInMilliseconds = rule.Stats["spawnInMilliseconds"][stats.level];
			noAvoidanceForMilliseconds = rule.Stats["noAvoidanceForMilliseconds"][stats.level];
			unitMoveDirection = rule.Stats["unitMoveDirection"][stats.level];
			// Directions outside 0 to 360000 are reset to 0: 400000 or -1 become 0, while 360000
			// is kept.
			if (unitMoveDirection > 360000 || unitMoveDirection < 0)
			{
				unitMoveDirection = 0;
			}
			unitsPerSpawn = rule.Stats["unitsPerSpawn"][stats.level];
			// Stored one lower than configured, so a rule value of 3 becomes 2.
			spawnedUnitLevel = rule.Stats["spawnedUnitLevel"][stats.level] - 1;
			spawnPositionOffset = rule.Stats["spawnPositionOffset"][stats.level];
			spawnUnitId = rule.SpawnsUnit;
			if (rule.Stats.ContainsKey("spawnMilliManaPerUnit"))
			{
				spawnMilliManaPerUnit = rule.Stats["spawnMilliManaPerUnit"][stats.level];
			}
			else
			{
				spawnMilliManaPerUnit = 0;
			}
		}
	}

	/// <summary>
	/// Wraps only spawn timing, count and level. Direction, position offset, unit id and milli-mana
	/// per unit stay on SpawnUnitStat.
	/// </summary>
	public class SpawnUnitStatModifier
	{
		public LongModifier spawnInMilliseconds;

		public LongModifier noAvoidanceForMilliseconds;
		
		public IntModifier unitsPerSpawn;
		
		public IntModifier spawnedUnitLevel;

		public SpawnUnitStatModifier(SpawnUnitStat stat)
		{
			spawnInMilliseconds = new LongModifier(stat.spawnInMilliseconds);
			noAvoidanceForMilliseconds = new LongModifier(stat.noAvoidanceForMilliseconds);
			unitsPerSpawn = new IntModifier(stat.unitsPerSpawn);
			spawnedUnitLevel = new IntModifier(stat.spawnedUnitLevel);
		}
	}

	/// <summary>
	/// Line length and width for splash damage, both required and both wrapped by
	/// SplashLineDamageStatModifier.
	/// </summary>
	public class SplashLineDamageStat : DamageStat
	{
		public readonly  long lineLength;
		public readonly  long lineWidth;

		public SplashLineDamageStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
			: base(rule, stats)
		{
			lineLength = rule.Stats["lineLength"][stats.level];
			lineWidth = rule.Stats["lineWidth"][stats.level];
		}
	}

	public class SplashLineDamageStatModifier : DamageStatModifier
	{
		public LongModifier lineLength;
		public LongModifier lineWidth;

		public SplashLineDamageStatModifier(SplashLineDamageStat stat)
			: base(stat)
		{
			lineLength = new LongModifier(stat.lineLength);
			lineWidth = new LongModifier(stat.lineWidth);
		}
	}

	public class SuperHeavyTankStat : TitanStat
	{
		public readonly  long heavyAttackCooldown;

		public SuperHeavyTankStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
		{
			heavyAttackCooldown = rule.Stats["heavyAttackCooldown"][stats.level];
		}
	}

	public class TankStat : TitanStat
	{
		public readonly  bool faceTargetOnAttack;

		public TankStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
		{
			// Optional key: absent means false, and any nonzero value means true.
			if (rule.Stats.ContainsKey("faceTargetOnAttack"))
			{
				faceTargetOnAttack = ((rule.Stats["faceTargetOnAttack"][stats.level] != 0) ? true : false);
			}
			else
			{
				faceTargetOnAttack = false;
			}
		}
	}

	/// <summary>
	/// Builds the flag sets and predicates a unit uses to pick targets and splash victims. Search
	/// flags always include 4 and the enemy side bit, plus 8 when canAttackFlying is nonzero.
	/// </summary>
	public class TargetSearchStat
	{
		public readonly  long targetSearchRadius;
		
		private int targetSearchFlags;
		
		public readonly  System.Predicate<int> targetVerificationPredicate;
		
		private int splashTargetFlags;
		
		public readonly  System.Predicate<int> splashTargetPredicate;

		public TargetSearchStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
		{
			targetSearchRadius = rule.Stats["targetSearchRadius"][stats.level];
			// Player 0 searches with bit 2 and any other player with bit 1; these are the side
			// bits SpatialStat gives the opposite players' objects.
			targetSearchFlags |= ((stats.playerIndex == 0) ? 2 : 1);
			targetSearchFlags |= 4;
			if (rule.Stats["canAttackFlying"][stats.level] != 0)
			{
				targetSearchFlags |= 8;
			}
			// The lambdas capture this, so they read targetSearchFlags and splashTargetFlags when
			// invoked; both are set only in this constructor.
			targetVerificationPredicate = ((int targetObjectFlags) => GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, targetSearchFlags));
			// Splash flags copy the search flags and add 8 and 16. Example: player 0 without
			// canAttackFlying searches with 2|4 = 6 and splashes with 6|8|16 = 30, so the splash
			// predicate gets bits 8 and 16 even when the search predicate lacks 8.
			splashTargetFlags = targetSearchFlags;
			splashTargetFlags |= 8;
			splashTargetFlags |= 16;
			splashTargetPredicate = ((int targetObjectFlags) => GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, splashTargetFlags));
		}
	}

	/// <summary>
	/// Keeps the same two predicate delegate instances as the base stat; only the radius is
	/// modifiable here.
	/// </summary>
	public class TargetSearchStatModifier
	{
		public LongModifier targetSearchRadius;
		public readonly System.Predicate<int> targetVerificationPredicate;
		public readonly System.Predicate<int> splashTargetPredicate;

		public TargetSearchStatModifier(TargetSearchStat stat)
		{
			targetSearchRadius = new LongModifier(stat.targetSearchRadius);
			targetVerificationPredicate = stat.targetVerificationPredicate;
			splashTargetPredicate = stat.splashTargetPredicate;
		}
	}

	/// <summary>
	/// Empty base for titan-specific stats and the type of UnitStats.titanStat.
	/// </summary>
	public class TitanStat
	{
	}

	/// <summary>
	/// Reads the spawn delay per level and the spawned unit id from rule.SpawnsUnit, without the
	/// other SpawnUnitStat keys.
	/// </summary>
	public class TitanUnitSpawnStat : TitanStat
	{
		public readonly  long spawnInMilliseconds;
		public readonly  int spawnUnitId;

		public TitanUnitSpawnStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
		{
			spawnInMilliseconds = rule.Stats["spawnInMilliseconds"][stats.level];
			spawnUnitId = rule.SpawnsUnit;
		}
	}

	/// <summary>
	/// Adds trigger timing, radius and four trigger filters, all required; each filter is true for
	/// any nonzero value.
	/// </summary>
	public class TriggerDeathRadiusStat : ExplosionDeathStat
	{
		public readonly  long triggerTimerDuration;
		public readonly  long triggerTickDuration;
		public readonly  long triggerCountdownMin;
		public readonly  long triggerCountdownMax;
		public readonly  long triggerRadius;
		public readonly  bool triggeredByFlying;
		public readonly  bool triggeredByBuildings;
		public readonly  bool triggeredByUnits;
		public readonly  bool triggeredByTitans;

		public TriggerDeathRadiusStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
			: base(rule, stats)
		{
			triggerTimerDuration = rule.Stats["triggerTimerDuration"][stats.level];
			triggerTickDuration = rule.Stats["triggerTickDuration"][stats.level];
			triggerCountdownMin = rule.Stats["triggerCountdownMin"][stats.level];
			triggerCountdownMax = rule.Stats["triggerCountdownMax"][stats.level];
			triggerRadius = rule.Stats["triggerRadius"][stats.level];
			triggeredByFlying = ((rule.Stats["triggeredByFlying"][stats.level] != 0) ? true : false);
			triggeredByBuildings = ((rule.Stats["triggeredByBuildings"][stats.level] != 0) ? true : false);
			triggeredByUnits = ((rule.Stats["triggeredByUnits"][stats.level] != 0) ? true : false);
			triggeredByTitans = ((rule.Stats["triggeredByTitans"][stats.level] != 0) ? true : false);
		}
	}

	/// <summary>
	/// Wraps only the five numeric trigger values. The triggeredBy flags have no modifier and stay
	/// on TriggerDeathRadiusStat.
	/// </summary>
	public class TriggerDeathRadiusStatModifier : ExplosionDeathStatModifier
	{
		public LongModifier triggerTimerDuration;
		public LongModifier triggerTickDuration;
		public LongModifier triggerCountdownMin;
		public LongModifier triggerCountdownMax;
		public LongModifier triggerRadius;

		public TriggerDeathRadiusStatModifier(TriggerDeathRadiusStat stat)
			: base(stat)
		{
			triggerTimerDuration = new LongModifier(stat.triggerTimerDuration);
			triggerTickDuration = new LongModifier(stat.triggerTickDuration);
			triggerCountdownMin = new LongModifier(stat.triggerCountdownMin);
			triggerCountdownMax = new LongModifier(stat.triggerCountdownMax);
			triggerRadius = new LongModifier(stat.triggerRadius);
		}
	}

	/// <summary>
	/// Transport values, all required; returnAfterDelivery is true for any nonzero value.
	/// </summary>
	public class TroopTransportStat : TitanStat
	{
		public readonly  long deliveryDuration;
		public readonly  long deliveryPositionBuffer;
		public readonly  long travelTimeBuffer;
		public readonly  int returnRefund;
		public readonly  bool returnAfterDelivery;

		public TroopTransportStat(Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats)
		{
			deliveryDuration = rule.Stats["deliveryDuration"][stats.level];
			deliveryPositionBuffer = rule.Stats["deliveryPositionBuffer"][stats.level];
			travelTimeBuffer = rule.Stats["travelTimeBuffer"][stats.level];
			returnRefund = rule.Stats["returnRefund"][stats.level];
			returnAfterDelivery = rule.Stats["returnAfterDelivery"][stats.level] != 0;
		}
	}

	/// <summary>
	/// Base stats of one unit. level is the index every stat constructor here uses into each
	/// rule.Stats entry, and playerIndex 0 versus any other value selects the side bits.
	/// </summary>
	public class UnitStats
	{
		public int unitId;
		public int playerIndex;
		public SpatialStat spatialStat;
		public LifeStat lifeStat;
		public TargetSearchStat targetSearchStat;
		public MovementStat movementStat;
		public AttackStat attackStat;
		public DamageStat damageStat;
		public ProjectileStat projectileStat;
		public FacingStat facingStat;
		public KnockbackStat knockbackStat;
		public TitanStat titanStat;
		public DeathStat deathStat;
		public SpawnUnitStat spawnStat;
		public int level;
	}

	/// <summary>
	/// Runtime counterpart of UnitStats. The constructor stores only the stats reference, leaving
	/// every modifier field null and playerIndex 0. There is no field for knockback or titan
	/// modifiers.
	/// </summary>
	public class UnitStatsModifier
	{
		 public int playerIndex;
		 public UnitStats unitStats;
		 public SpatialStatModifier spatialStat;
		 public LifeStatModifier lifeStat;
		 public TargetSearchStatModifier targetSearchStat;
		 public MovementStatModifier movementStat;
		 public AttackStatModifier attackStat;
		 public DamageStatModifier damageStat;
		 public ProjectileStatModifier projectileStat;
		 public FacingStatModifier facingStat;
		 public SpawnUnitStatModifier spawnStat;
		 public DeathStatModifier deathStat;

		 public UnitStatsModifier(UnitStats stats)
		{
			unitStats = stats;
		}
	}
}
