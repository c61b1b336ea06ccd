/*
 * Turns a unit's rule data into runtime behavior in two phases. Each CreateUnitXStat method reads
 * one component name from unitRule.Components, picks a stat class with a string switch and stores
 * it on a shared UnitStats. The matching CreateUnitX method reads the same name again, wraps that
 * stat in a per-unit modifier on unit.unitStatsModifier, and installs handler objects and
 * intrinsic effects on the Unit. Each stat method must therefore run before its counterpart, and
 * both must see the same name, because the counterparts downcast the stored stat with as.
 * CreateUnitSpecial reads and overwrites handlers set by the target, move, attack, damage and
 * spawn steps, so it only works after them.
 */
using System;
using Dalvodor;
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A static helper with no state of its own. The string arrays list the component names for
    /// each slot, and IndexOfComponent maps a name to its position in one of them. The switches key
    /// on the same literal strings, so renaming an entry here does not change which branch a rule
    /// reaches.
    /// </summary>
    public static class UnitBuilder
    {
        /// <summary>
        /// "Decay" and "RegenerateWithDelay" get their own stat, modifier and effect in the life
        /// methods. "Normal" has no case, so it reaches the default plain LifeStat and
        /// LifeStatModifier.
        /// </summary>
        public static string[] LifeComponents =
        {
            "Normal",
            "Decay",
            "RegenerateWithDelay"
        };

        /// <summary>
        /// "TriggeredExplode" is the only death name with its own case. "Normal" falls to the
        /// default DeathStat and DeathHandler pair.
        /// </summary>
        public static string[] DeathComponents =
        {
            "Normal",
            "TriggeredExplode"
        };

        /// <summary>
        /// Every name except "Nearest" has its own case in both target methods, which gives 15
        /// cases for 16 entries. "Nearest" reaches the default branch, which pairs TargetSearchStat
        /// with FindNearestEnemy.
        /// </summary>
        public static string[] TargetComponents =
        {
            "Nearest",
            "PriorityBuilding",
            "MultiRanged",
            "FarthestPriorityTroop",
            "PriorityBuildingMin",
            "HealNearestAlly",
            "NearestMin",
            "PriorityFlying",
            "PriorityHealth",
            "OnlyTitanOrBuilding",
            "PriorityTitanOrBuilding",
            "PriorityTitan",
            "PriorityTitanMin",
            "MultiCone",
            "MultiRangedPriorityTitan",
            "Prioritized"
        };

        /// <summary>
        /// The stat phase builds the same MovementStat for every move name, so these names only
        /// matter in CreateUnitMove. There, "Normal" reaches the default WalkMovement and
        /// "Infantry" also attaches a capture-point effect.
        /// </summary>
        public static string[] MoveComponents =
        {
            "Normal",
            "None",
            "Infantry",
            "Vehicle"
        };

        /// <summary>
        /// "Melee" has no case and reaches the default branch, which pairs a SingleAttackStat with
        /// MeleeAttack. "None" leaves both the attack stat and its modifier null.
        /// </summary>
        public static string[] AttackComponents =
        {
            "Melee",
            "None",
            "MeleeAndRanged",
            "Projectile",
            "MultiRanged",
            "NonTrackingProjectile",
            "MinRangeProjectile",
            "MultiLine",
            "Continuous"
        };

        /// <summary>
        /// "Normal" has no case and reaches the default DamageStat with SimpleDamage. "None" leaves
        /// the damage stat and modifier null and installs NoDamage.
        /// </summary>
        public static string[] DamageComponents =
        {
            "Normal",
            "None",
            "ArcSplash",
            "SplashLine",
            "Multi",
            "Line",
            "ExtraSplash",
            "LineMulti",
            "Decay",
            "Heal",
            "MultiSourceLine",
            "Scaling"
        };

        /// <summary>
        /// "None" nulls the facing stat and modifier and installs NoFacing. Any other name,
        /// including null, gets a FacingStat and SimpleFacing.
        /// </summary>
        public static string[] FaceComponents =
        {
            "Normal",
            "None"
        };

        /// <summary>
        /// "None" and any unlisted name leave the spawn stat and modifier null. "Normal" and
        /// "Random" also attach a spawning effect, while "Triggered" only sets the stat and
        /// modifier.
        /// </summary>
        public static string[] SpawnComponents =
        {
            "None",
            "Normal",
            "Random",
            "Triggered"
        };

        /// <summary>
        /// Most entries have a case in both special methods. "None" has no case, so the stat method
        /// sets titanStat to null and CreateUnitSpecial changes nothing. "Howitzer" has no stat
        /// case, so its titanStat is null, and its install case only adjusts the target finder.
        /// "Destructible" gets a DestructibleStat but has no install case. Both switches also carry
        /// a "Normal" case that is not in this array; in the stat phase it leaves titanStat as it
        /// was instead of nulling it.
        /// </summary>
        public static string[] SpecialComponents =
        {
            "None",
            "Sniper",
            "Mortar",
            "Flamethrower",
            "Tank",
            "Shotgunner",
            "Destructible",
            "CombatEngineer",
            "TroopTransport",
            "AmmoDrop",
            "HalfTrack",
            "Medic",
            "ArmorPiercing",
            "Commando",
            "TankDestroyer",
            "Howitzer",
            "Grenadier",
            "Radioman",
            "PillBox",
            "SuperHeavyTank",
            "FlameTank",
            "Mechanic"
        };

        /// <summary>
        /// Linear search using C# string ==, which is an ordinal, case-sensitive comparison, and
        /// returns the first matching position. Example: IndexOfComponent(MoveComponents,
        /// "Vehicle") gives 3, while "vehicle", "Hover" or null all give 0, the same as "Normal".
        /// The result is a position, so reordering an array shifts the index a caller gets for
        /// every entry after the change. A null array throws when .Length is read.
        /// </summary>
        public static int IndexOfComponent(string[] componentArray, string component)
        {
            for (int i = 0; i < componentArray.Length; i++)
                if (componentArray[i] == component)
                    return i;

            // An unrecognized name resolves to the first entry of the array. A caller cannot tell
            // a miss from a real match at index 0.
            return 0;
        }

        /// <summary>
        /// First step of the life pair. It fills both the spatial stat and the life stat, and it is
        /// the only one of these methods that receives milliManaValue, which it forwards to
        /// whichever life stat constructor is chosen. CreateUnitLife wraps both results, so this
        /// method must run before it.
        /// </summary>
        public static void CreateUnitLifeStat(UnitStats unitStats, UnitRule unitRule, int milliManaValue)
        {
            // Created here no matter which life name is set. CreateUnitLife wraps it
            // unconditionally, so the spatial stat has to exist before any life variant is
            // installed.
            unitStats.spatialStat = new SpatialStat(unitRule, unitStats);

            // A switch on a null string in C# takes the default branch, so a rule with no life
            // name gets a plain LifeStat.
            switch (unitRule.Components.Life)
            {
                case "Decay":
                    unitStats.lifeStat = new DecayingLifeStat(unitRule, unitStats, milliManaValue);
                    break;
                case "RegenerateWithDelay":
                    unitStats.lifeStat = new RegeneratingLifeStat(unitRule, unitStats, milliManaValue);
                    break;
                default:
                    unitStats.lifeStat = new LifeStat(unitRule, unitStats, milliManaValue);
                    break;
            }
        }
        
        /// <summary>
        /// Every branch installs the same LifeHandler. The variants differ only in the modifier
        /// class and in which intrinsic effects are attached. The as casts return null if unitStats
        /// was built for a different life name, so both calls must use the same rule.
        /// </summary>
        public static void CreateUnitLife(Unit unit, UnitRule unitRule, UnitStats unitStats)
        {
            // Wraps the stat that CreateUnitLifeStat created. If that step was skipped,
            // spatialStat is null when it is passed here.
            unit.unitStatsModifier.spatialStat = new SpatialStatModifier(unitStats.spatialStat);

            switch (unitRule.Components.Life)
            {
                case "Decay":
                    // The DecayingLifeStat comes from the matching stat step. The unit also
                    // receives a DecayEffect as an intrinsic effect.
                    unit.unitStatsModifier.lifeStat = new DecayingLifeStatModifier(unitStats.lifeStat as DecayingLifeStat);
                    unit.unitLife = new LifeHandler();
                    var decayEffect = new DecayEffect();
                    unit.AddIntrinsicEffect(decayEffect);
                    break;
                case "RegenerateWithDelay":
                    unit.unitStatsModifier.lifeStat = new RegeneratingLifeStatModifier(unitStats.lifeStat as RegeneratingLifeStat);
                    unit.unitLife = new LifeHandler();
                    // The rate and delay are read from the modifier that was just assigned, not
                    // from the base stat. The expiry is set to long.MaxValue, so this timer
                    // effectively never runs out and regeneration stays attached for the unit's
                    // life.
                    var regenerateEffect = new RegenerateAfterDelayEffect
                    {
                        millihealthPerSecond = ((RegeneratingLifeStatModifier)unit.unitStatsModifier.lifeStat).millihealthRegeneratedPerSecond,
                        millisecondsTillEffectExpires = long.MaxValue,
                        regenerateDelayDuration = ((RegeneratingLifeStatModifier)unit.unitStatsModifier.lifeStat).regenerateDelayDuration
                    };
                    unit.AddIntrinsicEffect(regenerateEffect);
                    break;
                default:
                    unit.unitStatsModifier.lifeStat = new LifeStatModifier(unitStats.lifeStat);
                    unit.unitLife = new LifeHandler();
                    break;
            }

            // Runs after the switch and for every life variant, reading the flag from the base
            // stat. A decaying or regenerating unit that is also a mana tower therefore gets both
            // effects.
            if (unitStats.lifeStat.isManaTower)
            {
                var manaTowerEffect = new ManaTowerEffect();
                unit.AddIntrinsicEffect(manaTowerEffect);
            }
        }

        /// <summary>
        /// TriggeredExplode needs the TriggerDeathRadiusStat subclass because CreateUnitDeath
        /// downcasts to it. Every other name gets the base DeathStat.
        /// </summary>
        public static void CreateUnitDeathStat(UnitStats unitStats, UnitRule unitRule)
        {
            switch (unitRule.Components.Death)
            {
                case "TriggeredExplode":
                    unitStats.deathStat = new TriggerDeathRadiusStat(unitRule, unitStats);
                    break;
                default:
                    unitStats.deathStat = new DeathStat(unitRule, unitStats);
                    break;
            }
        }

        /// <summary>
        /// Installs the death modifier and handler. For "TriggeredExplode" it also builds a
        /// TriggerDeathRadiusEffect: the timer, tick, countdown and radius come from the modifier,
        /// while the four triggeredBy flags are read from the base stat through
        /// unit.unitStatsModifier.unitStats with direct casts. Those direct casts throw if that
        /// stat is not a TriggerDeathRadiusStat.
        /// </summary>
        public static void CreateUnitDeath(Unit unit, UnitRule unitRule, UnitStats unitStats)
        {
            switch (unitRule.Components.Death)
            {
                case "TriggeredExplode":
                    unit.unitStatsModifier.deathStat = new TriggerDeathRadiusStatModifier(unitStats.deathStat as TriggerDeathRadiusStat);
                    unit.unitDeath = new ExplosionDeathHandler();
                    // The countdown minimum and maximum are narrowed with explicit (int) casts
                    // before they are stored on the effect.
                    var effect = new TriggerDeathRadiusEffect
                    {
                        timerDuration = ((TriggerDeathRadiusStatModifier)unit.unitStatsModifier.deathStat).triggerTimerDuration,
                        tickDuration = ((TriggerDeathRadiusStatModifier)unit.unitStatsModifier.deathStat).triggerTickDuration,
                        countdownDurationMin = (int)((TriggerDeathRadiusStatModifier)unit.unitStatsModifier.deathStat).triggerCountdownMin,
                        countdownDurationMax = (int)((TriggerDeathRadiusStatModifier)unit.unitStatsModifier.deathStat).triggerCountdownMax,
                        triggerRadius = ((TriggerDeathRadiusStatModifier) unit.unitStatsModifier.deathStat).triggerRadius,
                        triggeredByBuildings = ((TriggerDeathRadiusStat) unit.unitStatsModifier.unitStats.deathStat).triggeredByBuildings,
                        triggeredByFlying = ((TriggerDeathRadiusStat) unit.unitStatsModifier.unitStats.deathStat).triggeredByFlying,
                        triggeredByUnits = ((TriggerDeathRadiusStat) unit.unitStatsModifier.unitStats.deathStat).triggeredByUnits,
                        triggeredByTitans = ((TriggerDeathRadiusStat) unit.unitStatsModifier.unitStats.deathStat).triggeredByTitans
                    };
                    unit.AddIntrinsicEffect(effect);
                    break;
                default:
                    // The default covers "Normal", null and any unlisted death name.
                    unit.unitStatsModifier.deathStat = new DeathStatModifier(unitStats.deathStat);
                    unit.unitDeath = new DeathHandler();
                    break;
            }
        }

        /// <summary>
        /// Several names share a stat class. PriorityTargetSearchStat serves PriorityBuilding,
        /// MultiRangedPriorityTitan, FarthestPriorityTroop, PriorityFlying, PriorityHealth,
        /// PriorityTitanOrBuilding and PriorityTitan. PriorityMinimumSearchStat serves
        /// PriorityBuildingMin, PriorityTitanMin and Prioritized. Plain TargetSearchStat serves
        /// MultiRanged, OnlyTitanOrBuilding and the default. Any change here must match the
        /// modifier class CreateUnitTarget downcasts to, or its as cast yields null.
        /// </summary>
        public static void CreateUnitTargetStat(UnitStats unitStats, UnitRule unitRule)
        {
            switch (unitRule.Components.Target)
            {
                case "PriorityBuilding":
                    unitStats.targetSearchStat = new PriorityTargetSearchStat(unitRule, unitStats);
                    break;
                case "MultiRanged":
                    unitStats.targetSearchStat = new TargetSearchStat(unitRule, unitStats);
                    break;
                case "MultiRangedPriorityTitan":
                    unitStats.targetSearchStat = new PriorityTargetSearchStat(unitRule, unitStats);
                    break;
                case "FarthestPriorityTroop":
                    unitStats.targetSearchStat = new PriorityTargetSearchStat(unitRule, unitStats);
                    break;
                case "PriorityBuildingMin":
                    unitStats.targetSearchStat = new PriorityMinimumSearchStat(unitRule, unitStats);
                    break;
                case "HealNearestAlly":
                    unitStats.targetSearchStat = new HealerSearchStat(unitRule, unitStats);
                    break;
                case "NearestMin":
                    unitStats.targetSearchStat = new MinRangeSearchStat(unitRule, unitStats);
                    break;
                case "PriorityFlying":
                    unitStats.targetSearchStat = new PriorityTargetSearchStat(unitRule, unitStats);
                    break;
                case "PriorityHealth":
                    unitStats.targetSearchStat = new PriorityTargetSearchStat(unitRule, unitStats);
                    break;
                case "OnlyTitanOrBuilding":
                    unitStats.targetSearchStat = new TargetSearchStat(unitRule, unitStats);
                    break;
                case "PriorityTitanOrBuilding":
                    unitStats.targetSearchStat = new PriorityTargetSearchStat(unitRule, unitStats);
                    break;
                case "PriorityTitan":
                    unitStats.targetSearchStat = new PriorityTargetSearchStat(unitRule, unitStats);
                    break;
                case "PriorityTitanMin":
                    unitStats.targetSearchStat = new PriorityMinimumSearchStat(unitRule, unitStats);
                    break;
                case "MultiCone":
                    unitStats.targetSearchStat = new MultiConeSearchStat(unitRule, unitStats);
                    break;
                case "Prioritized":
                    unitStats.targetSearchStat = new PriorityMinimumSearchStat(unitRule, unitStats);
                    break;
                default:
                    unitStats.targetSearchStat = new TargetSearchStat(unitRule, unitStats);
                    break;
            }
        }

        /// <summary>
        /// Pairs each target name with a modifier and a target-finder object. CreateUnitSpecial
        /// later depends on the finder chosen here: Commando casts to
        /// FindNearestEnemyOnlyTitanOrBuilding ("OnlyTitanOrBuilding"), Howitzer to
        /// FindNearestEnemyPrioritizeBuildingMin ("PriorityBuildingMin"), and TankDestroyer and
        /// FlameTank to FindNearestEnemyPriority ("Prioritized").
        /// </summary>
        public static void CreateUnitTarget(Unit unit, UnitRule unitRule, UnitStats unitStats)
        {
            switch (unitRule.Components.Target)
            {
                case "PriorityBuilding":
                    unit.unitStatsModifier.targetSearchStat = new PriorityTargetSearchStatModifier(unitStats.targetSearchStat as PriorityTargetSearchStat);
                    unit.unitTarget = new FindNearestEnemyPrioritizeBuilding();
                    break;
                case "MultiRanged":
                    unit.unitStatsModifier.targetSearchStat = new TargetSearchStatModifier(unitStats.targetSearchStat);
                    unit.unitTarget = new MultipleRangedAttacksFindNearestEnemy();
                    break;
                case "MultiRangedPriorityTitan":
                    unit.unitStatsModifier.targetSearchStat = new PriorityTargetSearchStatModifier(unitStats.targetSearchStat as PriorityTargetSearchStat);
                    unit.unitTarget = new MultipleRangedAttacksPrioritizeTitan();
                    break;
                case "FarthestPriorityTroop":
                    unit.unitStatsModifier.targetSearchStat = new PriorityTargetSearchStatModifier(unitStats.targetSearchStat as PriorityTargetSearchStat);
                    unit.unitTarget = new FindFarthestEnemyPrioritizeTroops();
                    break;
                case "PriorityBuildingMin":
                    unit.unitStatsModifier.targetSearchStat = new PriorityMinimumSearchStatModifier(unitStats.targetSearchStat as PriorityMinimumSearchStat);
                    unit.unitTarget = new FindNearestEnemyPrioritizeBuildingMin();
                    break;
                case "HealNearestAlly":
                    unit.unitStatsModifier.targetSearchStat = new HealerSearchStatModifier(unitStats.targetSearchStat as HealerSearchStat);
                    unit.unitTarget = new MedicFindNearestAlly();
                    break;
                case "NearestMin":
                    unit.unitStatsModifier.targetSearchStat = new MinRangeSearchStatModifier(unitStats.targetSearchStat as MinRangeSearchStat);
                    unit.unitTarget = new FindNearestEnemyMin();
                    break;
                case "PriorityFlying":
                    unit.unitStatsModifier.targetSearchStat = new PriorityTargetSearchStatModifier(unitStats.targetSearchStat as PriorityTargetSearchStat);
                    unit.unitTarget = new FindNearestEnemyPrioritizeFlying();
                    break;
                // Installs the same finder class as "PriorityBuilding", and both build the same
                // modifier class. The two names therefore differ only in the values the rule data
                // puts into PriorityTargetSearchStat.
                case "PriorityHealth":
                    unit.unitStatsModifier.targetSearchStat = new PriorityTargetSearchStatModifier(unitStats.targetSearchStat as PriorityTargetSearchStat);
                    unit.unitTarget = new FindNearestEnemyPrioritizeBuilding();
                    break;
                case "OnlyTitanOrBuilding":
                    unit.unitStatsModifier.targetSearchStat = new TargetSearchStatModifier(unitStats.targetSearchStat);
                    unit.unitTarget = new FindNearestEnemyOnlyTitanOrBuilding();
                    break;
                case "PriorityTitanOrBuilding":
                    unit.unitStatsModifier.targetSearchStat = new PriorityTargetSearchStatModifier(unitStats.targetSearchStat as PriorityTargetSearchStat);
                    unit.unitTarget = new FindNearestEnemyPrioritizeTitanAndBuilding();
                    break;
                case "PriorityTitan":
                    unit.unitStatsModifier.targetSearchStat = new PriorityTargetSearchStatModifier(unitStats.targetSearchStat as PriorityTargetSearchStat);
                    unit.unitTarget = new FindNearestEnemyPrioritizeTitan();
                    break;
                case "PriorityTitanMin":
                    unit.unitStatsModifier.targetSearchStat = new PriorityMinimumSearchStatModifier(unitStats.targetSearchStat as PriorityMinimumSearchStat);
                    unit.unitTarget = new FindNearestEnemyPrioritizeTitanMin();
                    break;
                case "MultiCone":
                    unit.unitStatsModifier.targetSearchStat = new MultiConeSearchStatModifier(unitStats.targetSearchStat as MultiConeSearchStat);
                    unit.unitTarget = new MultipleConeAttacksFindNearestEnemy();
                    break;
                case "Prioritized":
                    unit.unitStatsModifier.targetSearchStat = new PriorityMinimumSearchStatModifier(unitStats.targetSearchStat as PriorityMinimumSearchStat);
                    unit.unitTarget = new FindNearestEnemyPriority();
                    break;
                // Covers "Nearest", null and any unlisted target name.
                default:
                    unit.unitStatsModifier.targetSearchStat = new TargetSearchStatModifier(unitStats.targetSearchStat);
                    unit.unitTarget = new FindNearestEnemy();
                    break;
            }
        }

        /// <summary>
        /// Both branches construct the same MovementStat, so the move name has no effect on the
        /// stat phase.
        /// </summary>
        public static void CreateUnitMoveStat(UnitStats unitStats, UnitRule unitRule)
        {
            switch (unitRule.Components.Move)
            {
                case "None":
                    unitStats.movementStat = new MovementStat(unitRule, unitStats);
                    break;
                default:
                    unitStats.movementStat = new MovementStat(unitRule, unitStats);
                    break;
            }
        }

        /// <summary>
        /// Chooses the movement handler: NoMovement for "None", InfantryWalkMovement for
        /// "Infantry", VehicleMovement for "Vehicle", and WalkMovement otherwise. Every branch
        /// builds the same MovementStatModifier.
        /// </summary>
        public static void CreateUnitMove(Unit unit, UnitRule unitRule, UnitStats unitStats)
        {
            switch (unitRule.Components.Move)
            {
                case "None":
                    unit.unitStatsModifier.movementStat = new MovementStatModifier(unitStats.movementStat);
                    unit.unitMovement = new NoMovement();
                    break;
                case "Infantry":
                    unit.unitStatsModifier.movementStat = new MovementStatModifier(unitStats.movementStat);
                    unit.unitMovement = new InfantryWalkMovement();

                    // Only infantry get this effect here. CreateUnitSpecial fetches it for
                    // "Sniper", and the TankDestroyer validity check looks for it on candidate
                    // targets.
                    var effect = new CapturePointUnitEffect();
                    unit.AddIntrinsicEffect(effect);
                    break;
                case "Vehicle":
                    unit.unitStatsModifier.movementStat = new MovementStatModifier(unitStats.movementStat);
                    unit.unitMovement = new VehicleMovement();
                    break;
                default:
                    unit.unitStatsModifier.movementStat = new MovementStatModifier(unitStats.movementStat);
                    unit.unitMovement = new WalkMovement();
                    break;
            }
        }

        /// <summary>
        /// The projectile and knockback stats depend only on keys in the rule's Stats dictionary,
        /// not on the attack name. A "Melee" rule that carries projectileVelocity still gets a
        /// ProjectileStat. MeleeAndRanged, MultiRanged and MultiLine share MultipleAttackStat,
        /// Continuous gets ContinuousAttackStat, "None" stores null, and every other name gets
        /// SingleAttackStat.
        /// </summary>
        public static void CreateUnitAttackStat(UnitStats unitStats, UnitRule unitRule)
        {
            // add stat if has it. some melee attackers dont need it
            if (unitRule.Stats.ContainsKey("projectileVelocity"))
                unitStats.projectileStat = new ProjectileStat(unitRule, unitStats);
            
            // add stat if has it.
            if (unitRule.Stats.ContainsKey("knockbackVelocity"))
                unitStats.knockbackStat = new KnockbackStat(unitRule, unitStats);

            switch (unitRule.Components.Attack)
            {
                case "None":
                    unitStats.attackStat = null;
                    break;
                case "MeleeAndRanged":
                    unitStats.attackStat = new MultipleAttackStat(unitRule, unitStats);
                    break;
                case "Projectile":
                    unitStats.attackStat = new SingleAttackStat(unitRule, unitStats);
                    break;
                case "MultiRanged":
                    unitStats.attackStat = new MultipleAttackStat(unitRule, unitStats);
                    break;
                case "NonTrackingProjectile":
                    unitStats.attackStat = new SingleAttackStat(unitRule, unitStats);
                    break;
                case "MinRangeProjectile":
                    unitStats.attackStat = new SingleAttackStat(unitRule, unitStats);
                    break;
                case "MultiLine":
                    unitStats.attackStat = new MultipleAttackStat(unitRule, unitStats);
                    break;
                case "Continuous":
                    unitStats.attackStat = new ContinuousAttackStat(unitRule, unitStats);
                    break;
                default:
                    unitStats.attackStat = new SingleAttackStat(unitRule, unitStats);
                    break;
            }
        }

        /// <summary>
        /// Builds the projectile modifier only when the stat step found projectileVelocity. The
        /// attack modifier class in each branch must match the stat class CreateUnitAttackStat
        /// chose for the same name, because the as casts otherwise pass null into the modifier
        /// constructor.
        /// </summary>
        public static void CreateUnitAttack(Unit unit, UnitRule unitRule, UnitStats unitStats)
        {
            if (unitStats.projectileStat != null)
                unit.unitStatsModifier.projectileStat = new ProjectileStatModifier(unitStats.projectileStat);

            switch (unitRule.Components.Attack)
            {
                // Leaves the attack modifier null. Specials such as Sniper can later replace
                // unitAttack, but they never recreate this modifier.
                case "None":
                    unit.unitStatsModifier.attackStat = null;
                    unit.unitAttack = new NoAttack();
                    break;
                case "MeleeAndRanged":
                    unit.unitStatsModifier.attackStat = new MultipleAttackStatModifier(unitStats.attackStat as MultipleAttackStat);
                    unit.unitAttack = new MeleeAndRangedAttack();
                    break;
                case "Projectile":
                    unit.unitStatsModifier.attackStat = new SingleAttackStatModifier(unitStats.attackStat as SingleAttackStat);
                    unit.unitAttack = new ProjectileAttack();
                    break;
                case "MultiRanged":
                    unit.unitStatsModifier.attackStat = new MultipleAttackStatModifier(unitStats.attackStat as MultipleAttackStat);
                    unit.unitAttack = new MultipleRangedAttacks();
                    break;
                case "NonTrackingProjectile":
                    unit.unitStatsModifier.attackStat = new SingleAttackStatModifier(unitStats.attackStat as SingleAttackStat);
                    unit.unitAttack = new NonTrackingProjectileAttack();
                    break;
                case "MinRangeProjectile":
                    unit.unitStatsModifier.attackStat = new SingleAttackStatModifier(unitStats.attackStat as SingleAttackStat);
                    unit.unitAttack = new MinRangeProjectileAttack();
                    break;
                case "MultiLine":
                    unit.unitStatsModifier.attackStat = new MultipleAttackStatModifier(unitStats.attackStat as MultipleAttackStat);
                    unit.unitAttack = new MultipleLineAttacks();
                    break;
                case "Continuous":
                    unit.unitStatsModifier.attackStat = new ContinuousAttackStatModifier(unitStats.attackStat as ContinuousAttackStat);
                    unit.unitAttack = new ContinuousAttack();
                    break;
                default:
                    unit.unitStatsModifier.attackStat = new SingleAttackStatModifier(unitStats.attackStat as SingleAttackStat);
                    unit.unitAttack = new MeleeAttack();
                    break;
            }
        }
        
        /// <summary>
        /// "MultiSourceLine" reuses LineDamageStat, the same stat class as "Line". The two names
        /// differ only in the handler that CreateUnitDamage installs.
        /// </summary>
        public static void CreateUnitDamageStat(UnitStats unitStats, UnitRule unitRule)
        {
            switch (unitRule.Components.Damage)
            {
                case "None":
                    unitStats.damageStat = null;
                    break;
                case "ArcSplash":
                    unitStats.damageStat = new ArcSplashDamageStat(unitRule, unitStats);
                    break;
                case "SplashLine":
                    unitStats.damageStat = new SplashLineDamageStat(unitRule, unitStats);
                    break;
                case "Multi":
                    unitStats.damageStat = new MultiDamageStat(unitRule, unitStats);
                    break;
                case "Line":
                    unitStats.damageStat = new LineDamageStat(unitRule, unitStats);
                    break;
                case "ExtraSplash":
                    unitStats.damageStat = new ExtraSplashDamageStat(unitRule, unitStats);
                    break;
                case "LineMulti":
                    unitStats.damageStat = new LineMultiDamageStat(unitRule, unitStats);
                    break;
                case "Decay":
                    unitStats.damageStat = new DamageAndDecayStat(unitRule, unitStats);
                    break;
                case "Heal":
                    unitStats.damageStat = new HealDamageStat(unitRule, unitStats);
                    break;
                case "MultiSourceLine":
                    unitStats.damageStat = new LineDamageStat(unitRule, unitStats);
                    break;
                case "Scaling":
                    unitStats.damageStat = new ScalingDamageStat(unitRule, unitStats);
                    break;
                default:
                    unitStats.damageStat = new DamageStat(unitRule, unitStats);
                    break;
            }
        }

        /// <summary>
        /// MultipleDamage composes sub-handlers in constructor order; for example, "ExtraSplash"
        /// gets SimpleDamage, then SecondaryDamage, then ExtraSplashDamage. Shotgunner, Medic and
        /// Mechanic later call SetDamageEffect(0, …) on whatever handler this method installs, so
        /// their damage name decides what receives that effect.
        /// </summary>
        public static void CreateUnitDamage(Unit unit, UnitRule unitRule, UnitStats unitStats)
        {
            switch (unitRule.Components.Damage)
            {
                case "None":
                    unit.unitStatsModifier.damageStat = null;
                    unit.unitDamage = new NoDamage();
                    break;
                case "ArcSplash":
                    unit.unitStatsModifier.damageStat = new ArcSplashDamageStatModifier(unitStats.damageStat as ArcSplashDamageStat);
                    unit.unitDamage = new ArcSplashDamage();
                    break;
                case "SplashLine":
                    unit.unitStatsModifier.damageStat = new SplashLineDamageStatModifier(unitStats.damageStat as SplashLineDamageStat);
                    unit.unitDamage = new SplashLineDamage();
                    break;
                case "Multi":
                    unit.unitStatsModifier.damageStat = new MultiDamageStatModifier(unitStats.damageStat as MultiDamageStat);
                    unit.unitDamage = new MultipleDamage(new SimpleDamage(), new SecondaryDamage());
                    break;
                case "Line":
                    unit.unitStatsModifier.damageStat = new LineDamageStatModifier(unitStats.damageStat as LineDamageStat);
                    unit.unitDamage = new LineDamage();
                    break;
                case "ExtraSplash":
                    unit.unitStatsModifier.damageStat = new ExtraSplashDamageStatModifier(unitStats.damageStat as ExtraSplashDamageStat);
                    unit.unitDamage = new MultipleDamage(new SimpleDamage(), new SecondaryDamage(), new ExtraSplashDamage());
                    break;
                case "LineMulti":
                    unit.unitStatsModifier.damageStat = new LineMultiDamageStatModifier(unitStats.damageStat as LineMultiDamageStat);
                    unit.unitDamage = new MultipleDamage(new LineDamage(), new SecondaryDamage());
                    break;
                // The unit gets a plain SimpleDamage handler plus two intrinsic effects: a
                // DecayEffect of the same class the "Decay" life name adds, and a
                // DamageAndDecayEffect. A unit whose life and damage are both "Decay" therefore
                // receives two DecayEffect instances.
                case "Decay":
                    unit.unitStatsModifier.damageStat = new DamageAndDecayStatModifier(unitStats.damageStat as DamageAndDecayStat);
                    unit.unitDamage = new SimpleDamage();

                    var decayEffect = new DecayEffect();
                    unit.AddIntrinsicEffect(decayEffect);

                    // All six settings are read from the base DamageAndDecayStat through
                    // unit.unitStatsModifier.unitStats with direct casts, not from the modifier
                    // created above.
                    var damageEffect = new DamageAndDecayEffect
                    {
                        tickDuration = ((DamageAndDecayStat) unit.unitStatsModifier.unitStats.damageStat).tickDuration,
                        decayPerTick = ((DamageAndDecayStat) unit.unitStatsModifier.unitStats.damageStat).decayPerTick,
                        decayPerTickTitan = ((DamageAndDecayStat) unit.unitStatsModifier.unitStats.damageStat).decayPerTickTitan,
                        slowDuration = ((DamageAndDecayStat) unit.unitStatsModifier.unitStats.damageStat).slowDuration,
                        moveSpeedMultiplierDecrease = ((DamageAndDecayStat) unit.unitStatsModifier.unitStats.damageStat).moveSpeedMultiplierDecrease,
                        moveSpeedDecreaseTitan = ((DamageAndDecayStat) unit.unitStatsModifier.unitStats.damageStat).moveSpeedDecreaseTitan
                    };
                    unit.AddIntrinsicEffect(damageEffect);
                    break;
                // The heal handler is composed first and the SimpleDamage handler second.
                case "Heal":
                    unit.unitStatsModifier.damageStat = new HealDamageStatModifier(unitStats.damageStat as HealDamageStat);
                    unit.unitDamage = new MultipleDamage(new HealDamage(), new SimpleDamage());
                    break;
                // Shares the LineDamageStatModifier with "Line" but installs
                // MultiSourceLineDamage.
                case "MultiSourceLine":
                    unit.unitStatsModifier.damageStat = new LineDamageStatModifier(unitStats.damageStat as LineDamageStat);
                    unit.unitDamage = new MultiSourceLineDamage();
                    break;
                case "Scaling":
                    unit.unitStatsModifier.damageStat = new ScalingDamageStatModifier(unitStats.damageStat as ScalingDamageStat);
                    unit.unitDamage = new ScalingDamage();
                    break;
                default:
                    unit.unitStatsModifier.damageStat = new DamageStatModifier(unitStats.damageStat);
                    unit.unitDamage = new SimpleDamage();
                    break;
            }
        }

        /// <summary>
        /// A unit built with "None" has no facing stat at all. The counterpart call must see the
        /// same name, or it will wrap a null stat.
        /// </summary>
        public static void CreateUnitFaceStat(UnitStats unitStats, UnitRule unitRule)
        {
            switch (unitRule.Components.Face)
            {
                case "None":
                    unitStats.facingStat = null;
                    break;
                default:
                    unitStats.facingStat = new FacingStat(unitRule, unitStats);
                    break;
            }
        }

        /// <summary>
        /// Keeps facing in step with the stat phase: a null modifier with NoFacing, or a
        /// FacingStatModifier with SimpleFacing.
        /// </summary>
        public static void CreateUnitFace(Unit unit, UnitRule unitRule, UnitStats unitStats)
        {
            switch (unitRule.Components.Face)
            {
                case "None":
                    unit.unitStatsModifier.facingStat = null;
                    unit.unitFacing = new NoFacing();
                    break;
                default:
                    unit.unitStatsModifier.facingStat = new FacingStatModifier(unitStats.facingStat);
                    unit.unitFacing = new SimpleFacing();
                    break;
            }
        }

        /// <summary>
        /// "Normal" and "Triggered" share SpawnUnitStat, and "Random" uses RandomSpawnUnitStat. The
        /// TroopTransport and HalfTrack specials later read this spawnStat into their delivery
        /// effect, so it is null there whenever the spawn name is "None".
        /// </summary>
        public static void CreateUnitSpawnStat(UnitStats unitStats, UnitRule unitRule)
        {
            switch (unitRule.Components.Spawn)
            {
                case "Normal":
                    unitStats.spawnStat = new SpawnUnitStat(unitRule, unitStats);
                    break;
                case "Random":
                    unitStats.spawnStat = new RandomSpawnUnitStat(unitRule, unitStats);
                    break;
                case "Triggered":
                    unitStats.spawnStat = new SpawnUnitStat(unitRule, unitStats);
                    break;
                default:
                    unitStats.spawnStat = null;
                    break;
            }
        }

        /// <summary>
        /// Each spawning effect gets the base spawn stat read back through
        /// unit.unitStatsModifier.unitStats. The random variant also copies its offset and health
        /// threshold from the modifier just assigned.
        /// </summary>
        public static void CreateUnitSpawn(Unit unit, UnitRule unitRule, UnitStats unitStats)
        {
            switch (unitRule.Components.Spawn)
            {
                case "Normal":
                    unit.unitStatsModifier.spawnStat = new SpawnUnitStatModifier(unitStats.spawnStat);
                    var effect = new SpawnUnitEffect
                    {
                        stat = unit.unitStatsModifier.unitStats.spawnStat
                    };
                    unit.AddIntrinsicEffect(effect);
                    break;
                case "Random":
                    unit.unitStatsModifier.spawnStat = new RandomSpawnUnitStatModifier(unitStats.spawnStat as RandomSpawnUnitStat);
                    var secondEffect = new RandomTimeSpawnUnitEffect
                    {
                        stat = unit.unitStatsModifier.unitStats.spawnStat,
                        maxDurationOffsetPerSpawn = ((RandomSpawnUnitStatModifier)unit.unitStatsModifier.spawnStat).maxDurationOffsetPerSpawn,
                        minHealthPercentToSpawn = ((RandomSpawnUnitStatModifier)unit.unitStatsModifier.spawnStat).minHealthPercentToSpawn
                    };
                    unit.AddIntrinsicEffect(secondEffect);
                    break;
                // Sets only the modifier. No intrinsic spawning effect is added in this method for
                // "Triggered".
                case "Triggered":
                    unit.unitStatsModifier.spawnStat = new SpawnUnitStatModifier(unitStats.spawnStat);
                    break;
                default:
                    unit.unitStatsModifier.spawnStat = null;
                    break;
            }
        }

        /// <summary>
        /// Stores every special's data on titanStat. Some specials share a class: TankStat for Tank
        /// and TankDestroyer, TroopTransportStat for TroopTransport and HalfTrack,
        /// DamageIncreaseAuraStat for AmmoDrop and ArmorPiercing, and HealerStat for Medic and
        /// Mechanic.
        /// </summary>
        public static void CreateUnitSpecialStat(UnitStats unitStats, UnitRule unitRule)
        {
            switch (unitRule.Components.Special)
            {
                case "Normal":
                    break;
                case "Sniper":
                    unitStats.titanStat = new SniperStat(unitRule, unitStats);
                    break;
                case "Mortar":
                    unitStats.titanStat = new MortarStat(unitRule, unitStats);
                    break;
                case "Tank":
                    unitStats.titanStat = new TankStat(unitRule, unitStats);
                    break;
                case "Flamethrower":
                    unitStats.titanStat = new FlamethrowerStat(unitRule, unitStats);
                    break;
                case "Shotgunner":
                    unitStats.titanStat = new ShotgunnerStat(unitRule, unitStats);
                    break;
                case "Destructible":
                    unitStats.titanStat = new DestructibleStat(unitRule, unitStats);
                    break;
                case "CombatEngineer":
                    unitStats.titanStat = new CombatEngineerStat(unitRule, unitStats);
                    break;
                case "TroopTransport":
                    unitStats.titanStat = new TroopTransportStat(unitRule, unitStats);
                    break;
                case "AmmoDrop":
                    unitStats.titanStat = new DamageIncreaseAuraStat(unitRule, unitStats);
                    break;
                case "HalfTrack":
                    unitStats.titanStat = new TroopTransportStat(unitRule, unitStats);
                    break;
                case "Medic":
                    unitStats.titanStat = new HealerStat(unitRule, unitStats);
                    break;
                case "ArmorPiercing":
                    unitStats.titanStat = new DamageIncreaseAuraStat(unitRule, unitStats);
                    break;
                case "Commando":
                    unitStats.titanStat = new CommandoStat(unitRule, unitStats);
                    break;
                case "TankDestroyer":
                    unitStats.titanStat = new TankStat(unitRule, unitStats);
                    break;
                case "Grenadier":
                    unitStats.titanStat = new GrenadierStat(unitRule, unitStats);
                    break;
                case "Radioman":
                    unitStats.titanStat = new RadiomanStat(unitRule, unitStats);
                    break;
                case "PillBox":
                    unitStats.titanStat = new PillBoxStat(unitRule, unitStats);
                    break;
                case "SuperHeavyTank":
                    unitStats.titanStat = new SuperHeavyTankStat(unitRule, unitStats);
                    break;
                case "FlameTank":
                    unitStats.titanStat = new FlameTankStat(unitRule, unitStats);
                    break;
                case "Mechanic":
                    unitStats.titanStat = new HealerStat(unitRule, unitStats);
                    break;
                default:
                    unitStats.titanStat = null;
                    break;
            }
        }

        /// <summary>
        /// Must run after the other CreateUnitX methods, because it overwrites unitAttack,
        /// unitDamage or unitTarget and reads handlers and effects they installed. No modifier is
        /// created for titanStat; each case reads it directly. Most casts are direct casts, or as
        /// casts that are dereferenced right away, so the unit's other component names must produce
        /// the types each case expects.
        /// </summary>
        public static void CreateUnitSpecial(Unit unit, UnitRule unitRule, UnitStats unitStats)
        {
            switch (unitRule.Components.Special)
            {
                case "Normal":
                    break;
                // Swaps in SniperAttack, then copies capturePointDefenseMin onto the
                // CapturePointUnitEffect. That effect is the one CreateUnitMove attaches for
                // "Infantry", so it is only present if that step has already run with the Infantry
                // move.
                case "Sniper":
                    unit.unitAttack = new SniperAttack();
                    var sniperCapPoint = unit.GetUnitEffect<CapturePointUnitEffect>();
                    sniperCapPoint.capturePointDefenseMin = ((SniperStat) unitStats.titanStat).capturePointDefenseMin;
                    break;
                case "Mortar":
                    unit.unitAttack = new MortarAttack();
                    break;
                case "Tank":
                    unit.unitAttack = new TankProjectileAttack();
                    // The flag is copied only when it is true. Otherwise TankProjectileAttack
                    // keeps its own default.
                    if (((TankStat)unit.unitStatsModifier.unitStats.titanStat).faceTargetOnAttack)
                    {
                        ((TankProjectileAttack)unit.unitAttack).faceTargetOnAttack = true;
                    }
                    break;
                // Replaces the handler from CreateUnitDamage, so the rule's damage name no longer
                // decides the handler here. The burn settings come from FlamethrowerStat, and the
                // burn effect is placed in slot 0 of the new handler.
                case "Flamethrower":
                    unit.unitDamage = new FlamethrowerDamage();
                    var secondUnitDamage = unit.unitDamage as FlamethrowerDamage;

                    var flameStat = unit.unitStatsModifier.unitStats.titanStat as FlamethrowerStat;
                    var burnEffect = new BurningDamageEffect
                    {
                        effectDuration = flameStat.burnEffectDuration,
                        tickDuration = flameStat.burnTickDuration,
                        damagePerTick = flameStat.burnDamagePerTick,
                        damagePerTickVsTitans = flameStat.burnDamagePerTickVsTitans,
                        damagePerTickVsBuildings = flameStat.burnDamagePerTickVsBuildings
                    };
                    secondUnitDamage.SetDamageEffect(0, burnEffect);
                    break;
                case "Shotgunner":
                    // Keeps the handler CreateUnitDamage installed and puts a stun effect in its
                    // slot 0. Only the duration comes from ShotgunnerStat.
                    var unitDamage = unit.unitDamage;

                    var shotgunStat = unit.unitStatsModifier.unitStats.titanStat as ShotgunnerStat;
                    var stunEffect = new StunDamageEffect
                    {
                        effectDuration = shotgunStat.stunEffectDuration
                    };
                    unitDamage.SetDamageEffect(0, stunEffect);
                    break;
                case "CombatEngineer":
                    unit.unitAttack = new CombatEngineerAttack();
                    break;
                case "TroopTransport":
                    // The delivery effect takes the spawn stat, which is null when the spawn name
                    // is "None", plus five delivery settings from TroopTransportStat.
                    var deliverEffect = new DeliverUnitsEffect
                    {
                        stat = unit.unitStatsModifier.unitStats.spawnStat,
                        returnAfterDelivery = ((TroopTransportStat)unit.unitStatsModifier.unitStats.titanStat).returnAfterDelivery,
                        returnRefund = ((TroopTransportStat)unit.unitStatsModifier.unitStats.titanStat).returnRefund,
                        deliveryDuration = ((TroopTransportStat)unit.unitStatsModifier.unitStats.titanStat).deliveryDuration,
                        deliveryPositionBuffer = ((TroopTransportStat)unit.unitStatsModifier.unitStats.titanStat).deliveryPositionBuffer,
                        travelTimeBuffer = ((TroopTransportStat)unit.unitStatsModifier.unitStats.titanStat).travelTimeBuffer
                    };
                    unit.AddIntrinsicEffect(deliverEffect);
                    break;
                // Builds an aura with the DamageIncreaseAura id, copying every setting from
                // DamageIncreaseAuraStat, including its two validity-check members. It differs
                // from ArmorPiercing only in leaving damageMultiplierType at its default.
                case "AmmoDrop":
                    var damageEffect = new DamageIncreaseAuraEffect
                    {
                        effectId = GameConstants.UnitEffectId.DamageIncreaseAura,
                        FlagValidityCheck = ((DamageIncreaseAuraStat)unit.unitStatsModifier.unitStats.titanStat).FlagValidityCheck,
                        UnitValidityCheck = ((DamageIncreaseAuraStat)unit.unitStatsModifier.unitStats.titanStat).UnitValidityCheck,
                        effectRadius = ((DamageIncreaseAuraStat)unit.unitStatsModifier.unitStats.titanStat).auraEffectRadius,
                        tickDuration = ((DamageIncreaseAuraStat)unit.unitStatsModifier.unitStats.titanStat).auraTickDuration,
                        damageMultiplierIncrease = ((DamageIncreaseAuraStat)unit.unitStatsModifier.unitStats.titanStat).damageMultiplierIncrease,
                        damageTakenMultiplierDecrease = ((DamageIncreaseAuraStat)unit.unitStatsModifier.unitStats.titanStat).damageTakenMultiplierDecrease,
                        effectDuration = ((DamageIncreaseAuraStat)unit.unitStatsModifier.unitStats.titanStat).damageIncreaseEffectDuration
                    };
                    unit.AddIntrinsicEffect(damageEffect);
                    break;
                // Builds the same delivery effect as TroopTransport, from the same stat class.
                case "HalfTrack":
                    var deliverUnitEffect = new DeliverUnitsEffect
                    {
                        stat = unit.unitStatsModifier.unitStats.spawnStat,
                        returnAfterDelivery = ((TroopTransportStat)unit.unitStatsModifier.unitStats.titanStat).returnAfterDelivery,
                        returnRefund = ((TroopTransportStat)unit.unitStatsModifier.unitStats.titanStat).returnRefund,
                        deliveryDuration = ((TroopTransportStat)unit.unitStatsModifier.unitStats.titanStat).deliveryDuration,
                        deliveryPositionBuffer = ((TroopTransportStat)unit.unitStatsModifier.unitStats.titanStat).deliveryPositionBuffer,
                        travelTimeBuffer = ((TroopTransportStat)unit.unitStatsModifier.unitStats.titanStat).travelTimeBuffer
                    };
                    unit.AddIntrinsicEffect(deliverUnitEffect);

                    // The DeliverUnitsEffect added above is handed to HalfTrackAttack, so the
                    // attack and the intrinsic effect share one instance. The direct cast that
                    // follows expects the LineDamage handler that the "Line" damage name installs,
                    // and sets useUnitRotation to false on it.
                    unit.unitAttack = new HalfTrackAttack();
                    ((HalfTrackAttack)unit.unitAttack).deliveryEffect = deliverUnitEffect;

                    ((LineDamage)unit.unitDamage).useUnitRotation = false;
                    break;
                // Swaps in MedicAttack and puts a HealDamageEffect with a fixed duration of 1000
                // into slot 0 of the handler CreateUnitDamage installed.
                case "Medic":
                    unit.unitAttack = new MedicAttack();

                    var healUnitDamage = unit.unitDamage;

                    var healDamageEffect = new HealDamageEffect
                    {
                        effectDuration = 1000  
                    };
                    healUnitDamage.SetDamageEffect(0, healDamageEffect);
                    break;
                // Identical to the AmmoDrop aura except that damageMultiplierType is set to
                // ANTI_ARMOR.
                case "ArmorPiercing":
                    var damageBuffEffect = new DamageIncreaseAuraEffect
                    {
                        effectId = GameConstants.UnitEffectId.DamageIncreaseAura,
                        FlagValidityCheck = ((DamageIncreaseAuraStat)unit.unitStatsModifier.unitStats.titanStat).FlagValidityCheck,
                        UnitValidityCheck = ((DamageIncreaseAuraStat)unit.unitStatsModifier.unitStats.titanStat).UnitValidityCheck,
                        effectRadius = ((DamageIncreaseAuraStat)unit.unitStatsModifier.unitStats.titanStat).auraEffectRadius,
                        tickDuration = ((DamageIncreaseAuraStat)unit.unitStatsModifier.unitStats.titanStat).auraTickDuration,
                        damageMultiplierIncrease = ((DamageIncreaseAuraStat)unit.unitStatsModifier.unitStats.titanStat).damageMultiplierIncrease,
                        damageTakenMultiplierDecrease = ((DamageIncreaseAuraStat)unit.unitStatsModifier.unitStats.titanStat).damageTakenMultiplierDecrease,
                        damageMultiplierType = GameConstants.DamageMultiplierType.ANTI_ARMOR,
                        effectDuration = ((DamageIncreaseAuraStat)unit.unitStatsModifier.unitStats.titanStat).damageIncreaseEffectDuration
                    };
                    unit.AddIntrinsicEffect(damageBuffEffect);
                    break;
                // The direct cast that follows expects the finder installed for
                // "OnlyTitanOrBuilding". It then sets includeCapPoints to true on that finder.
                case "Commando":
                    unit.unitAttack = new CommandoAttack();

                    ((FindNearestEnemyOnlyTitanOrBuilding)unit.unitTarget).includeCapPoints = true;
                    break;
                // Applies the same facing rule as Tank, then replaces the finder's validity
                // predicate. The as cast gives null for any finder other than the one
                // "Prioritized" installs, and the assignment then throws.
                case "TankDestroyer":
                    unit.unitAttack = new TankProjectileAttack();
                    if (((TankStat)unit.unitStatsModifier.unitStats.titanStat).faceTargetOnAttack)
                    {
                        ((TankProjectileAttack)unit.unitAttack).faceTargetOnAttack = true;
                    }

                    var TDTargetSystem = unit.unitTarget as FindNearestEnemyPriority;
                    // Checks run in order: titan, then building, then a capture-point effect with
                    // occupyingPoint set. For example, a non-titan infantry unit standing on a
                    // point passes, while the same unit off the point is rejected, as is any
                    // spatial object that is not a Unit. The target's lifeStat modifier is read at
                    // call time, so the check follows that target's current flags.
                    TDTargetSystem.objectIsValid = spatialObject =>
                    {
                        var tempSpatialObject = spatialObject as Unit;

                        if (tempSpatialObject != null)
                        {
                            if (tempSpatialObject.unitStatsModifier.lifeStat.isTitan)
                                return true;

                            if (tempSpatialObject.unitStatsModifier.lifeStat.isBuilding)
                                return true;

                            // The null check covers units without the effect. CreateUnitMove only
                            // attaches it for the "Infantry" move.
                            var capPoint = (spatialObject as Unit).GetUnitEffect<CapturePointUnitEffect>();
                            if (capPoint != null && capPoint.occupyingPoint)
                                return true;
                        }

                        return false;
                    };
                    break;
                // This special has no stat case, so titanStat is null. The case only enables
                // includeCapPoints on the finder that "PriorityBuildingMin" installs; any other
                // finder leaves the variable null before it is dereferenced.
                case "Howitzer":
                    var findNearestPrioritizeBuildingMin = unit.unitTarget as FindNearestEnemyPrioritizeBuildingMin;
                    findNearestPrioritizeBuildingMin.includeCapPoints = true;
                    break;
                case "Grenadier":
                    unit.unitAttack = new GrenadierAttack();
                    break;
                case "Radioman":
                    // Replaces the finder and the attack. The targetSearchStat modifier chosen by
                    // CreateUnitTarget stays in place.
                    unit.unitTarget = new FindNearestEnemyPrioritizeTitanAndBuildingAlt();
                    unit.unitAttack = new RadiomanAttack();
                    break;
                // Passes percentArmorOnSpawn from PillBoxStat into an intrinsic
                // ArmorOnSpawnEffect.
                case "PillBox":
                    var pillBoxUnit = (PillBoxStat) unit.unitStatsModifier.unitStats.titanStat;
                    var health = new ArmorOnSpawnEffect
                    {
                        armorAddPercent = pillBoxUnit.percentArmorOnSpawn
                    };

                    unit.AddIntrinsicEffect(health);
                    break;
                case "SuperHeavyTank":
                    unit.unitAttack = new SuperHeavyTankAttack();
                    break;
                case "FlameTank":
                    unit.unitAttack = new FlameTankAttack();
                    // Replaces both the attack and the damage handler. As with Flamethrower, a
                    // burn effect goes into slot 0, but its settings are read from FlameTankStat.
                    unit.unitDamage = new FlameTankDamage();

                    var unitFlamethrowerDamage = unit.unitDamage as FlameTankDamage;

                    var stat = unit.unitStatsModifier.unitStats.titanStat as FlameTankStat;
                    var burnDamageEffect = new BurningDamageEffect
                    {
                        effectDuration = stat.burnEffectDuration,
                        tickDuration = stat.burnTickDuration,
                        damagePerTick = stat.burnDamagePerTick,
                        damagePerTickVsTitans = stat.burnDamagePerTickVsTitans,
                        damagePerTickVsBuildings = stat.burnDamagePerTickVsBuildings
                    };
                    unitFlamethrowerDamage.SetDamageEffect(0, burnDamageEffect);

                    // set priority systems
                    var priorityTarget = unit.unitTarget as FindNearestEnemyPriority;
                    // Burning units get priority 0. Every other candidate falls back to the
                    // finder's own GetObjectPriority. The lambda captures unit and priorityTarget,
                    // so the target stat is read again and cast to PriorityTargetSearchStat on
                    // each call rather than once here.
                    priorityTarget.objectPriority = spatialObject =>
                    {
                        if ((spatialObject as Unit).GetUnitEffect<BurningUnitEffect>() != null)
                        {
                            return 0;
                        }

                        var targetStat = unit.unitStatsModifier.unitStats.targetSearchStat as PriorityTargetSearchStat;
                        return priorityTarget.GetObjectPriority(spatialObject, targetStat);
                    };
                    break;
                // set medic like attack
                case "Mechanic":
                    // Replaces the finder with MechanicFindNearestAlly and reuses MedicAttack with
                    // isMechanic set. Like Medic, it then places a HealDamageEffect with duration
                    // 1000 in slot 0 of the existing damage handler.
                    unit.unitTarget =  new MechanicFindNearestAlly();
                    unit.unitAttack = new MedicAttack();
                    ((MedicAttack) unit.unitAttack).isMechanic = true;

                    var healTahnksUnitDamage = unit.unitDamage;
                    var healThanksDamageEffect = new HealDamageEffect
                    {
                        effectDuration = 1000
                    };
                    healTahnksUnitDamage.SetDamageEffect(0, healThanksDamageEffect);
                    break;

                default:
                    break;
            }
        }
    }
}
