/*
 * Holds the shared state of one deterministic battle, plus the manager that paces the two-player
 * simulation. InitializeSimulationContext chooses a simulation manager by player count. It then
 * builds the spatial partition and the game subsystems, registers hash contributors and kingdom
 * bonus handlers, and sets each player's starting play zone. CreateCastlesAndTowers and
 * CreateDestructibles set up the field, and StartGame lets the manager begin. During play the
 * context tracks towers, destruction points, capture points and each player's play zone, which
 * bounds the spawn Y; EndGameSimulation then turns destruction points into a winner.
 * GameSimulationManager turns elapsed time into 50 ms frames and only starts each new lockstep
 * turn after dequeuing a network command.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Avoidance;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    /// <summary>
    /// The subsystems below are handed this object in their Initialize calls and stay null until
    /// InitializeSimulationContext runs. ruleset and playerProfiles must be set before that call,
    /// because initialization reads both.
    /// </summary>
    public class GameSimulationContext : SimulationContext, IHashContributor {
        // Shared resources
        public AvoidanceAgentParameters avoidanceAgentParameters;
        public ManaManager manaManager;
        public UnitBounds unitBounds;
        public RandomSystem randomSystem;
        public DeckDealer deckDealer;
        public GameActionExecutor gameActionExecutor;
        public UnitTracker unitTracker;
        public UnitFactory unitFactory;
        public IUnitVisualizerFactory unitVisualizerFactory;
        public ProjectileFactory projectileFactory;
        public IProjectileVisualizerFactory projectileVisualizerFactory;
        public CardFactory cardFactory;
        public ISpellVisualizerFactory spellVisualizerFactory;
        public RuneFactory runeFactory;

        public BattleRuleset ruleset;

        // card we want all players to see in the "boosted" state
        public int boostedCard = 0;

        /// <summary>
        /// Filled by CreateCastlesAndTowers from GameConstants and by TrackNavigationBlocker; the
        /// NavigationBlockers property hands out copies of this list.
        /// </summary>
        private List<NavigationBlocker> navigationBlockers = new List<NavigationBlocker>();
        public TargetSearchLimiter targetSearchLimiter;

        public WinningPlayer winner;
        public GameTimeFrameHandler gameTimeFrameHandler;

        public KingdomBonusFrameHandler[] kingdomBonusFrameHandlers;

        /// <summary>
        /// Indexed by player index 0 and 1. Both entries must be filled before
        /// InitializeSimulationContext, which reads each profile's CurrentKingdom, and before
        /// CreateDestructibles and the card boost checks.
        /// </summary>
        public PlayerProfile[] playerProfiles = new PlayerProfile[2];

        /// <summary>
        /// Number of whole game frames covered by the ruleset's ClientCommandFutureTarget, found by
        /// integer division by the 50 ms frame length. For example, a target of 230 gives 4 frames,
        /// because the remainder is dropped.
        /// </summary>
        public long gameActionFrameOffset {
            get;
            private set;
        }

        public bool gameComplete {
            get;
            private set;
        }

        public BattleCompletedReason gameCompletedReason {
            get;
            private set;
        }

        public bool gameRunning {
            get;
            private set;
        }

        public IDebugGraph debugGraph;

        // castle, tower, and zone management
        public Unit redCastleUnit;
        public Unit blueCastleUnit;
        public Unit redForeTowerUnit;
        public Unit redBackTowerUnit;
        public Unit blueForeTowerUnit;
        public Unit blueBackTowerUnit;
        /// <summary>
        /// Set to 2 per side by CreateCastlesAndTowers and lowered by TowerDestroyed, which uses
        /// the remaining count to index TowerDestroyedManaBoost.
        /// </summary>
        public int blueTowerCount {
            get;
            private set;
        }
        public int redTowerCount {
            get;
            private set;
        }
        /// <summary>
        /// Indexed by the player who earns the points, which is the opponent of whoever lost a
        /// structure. Each entry is capped at 3, and EndGameSimulation compares them to pick the
        /// winner.
        /// </summary>
        public int[] playerDestructionPoints = new int[2];
        public List<Unit> destructibleObjects = new List<Unit>();

        public bool player0CapturePointChanged;
        public bool player1CapturePointChanged;

        /// <summary>
        /// Per-player spawn Y limits, all starting at -45000 for player 0 and 45000 for player 1.
        /// UpdateTargetPlayZone sets targetPlayZones, UpdateCurrentPlayZones moves currentPlayZones
        /// toward it, prevPlayZones holds the value from before the latest update, and
        /// playZoneChangeDelays counts the wait before movement starts.
        /// </summary>
        public long[] prevPlayZones;
        public long[] currentPlayZones;
        public long[] targetPlayZones;
        public long[] playZoneChangeDelays;

        /// <summary>
        /// Destructibles flagged as capture points, sorted by ascending Y in CreateDestructibles.
        /// The strict comparisons in the lookup methods below keep the earlier entry on ties.
        /// </summary>
        public List<Unit> capturePoints = new List<Unit>();
        public Unit[] baseEnhancementUnits;        // base unit triggered by each hidden base unit dependant spell
    
        /// <summary>
        /// ToArray builds a new array on every access, so callers cannot add to or remove from the
        /// tracked list through it.
        /// </summary>
        public NavigationBlocker[] NavigationBlockers {
            get {
                return navigationBlockers.ToArray();
            }
        }

        /// <summary>
        /// Order matters here. lockstepSimulation must exist before the manager and the spatial
        /// partition are built, and unitFactory must exist before CreateKingdomBonusHandler
        /// subscribes to its spawn event. The play-zone arrays are filled last with each player's
        /// starting line.
        /// </summary>
        public void InitializeSimulationContext(INetworkMessenger networkMessenger, int playerCount, int playerIndex, uint randomSeed, Action battleCompletedAction, Action<int, int> showPlayerEmoteAction) {
            // A null graph is substituted so debugGraph is never null after this call.
            if (debugGraph == null) {
                debugGraph = new NullDebugGraph();
            }
            OnBattleCompleted = battleCompletedAction;
            OnShowPlayerEmote = showPlayerEmoteAction;
            lockstepSimulation = new LockstepSimulation();
            this.networkMessenger = networkMessenger;
            // Two players get GameSimulationManager, which runs 8 frames of 50 ms (400 ms of game
            // time) per lockstep turn. Any other count gets SideBySideSimulationManager, with 4
            // frames per 200 ms turn and five turns a second.
            if (playerCount == 2) {
                SimulationManagerParameters managerParameters = new SimulationManagerParameters();
                managerParameters.LockstepTurnLength = 0;
                managerParameters.GameFrameTurnLength = 50;
                managerParameters.GameFramesPerLockstepTurn = 8;
                managerParameters.LockstepsPerSecond = 0;
                managerParameters.GameFramesPerSecond = 20;
                managerParameters.adjustFrameRate = false;
                gameActionFrameOffset = ruleset.MatchRuleset.ClientCommandFutureTarget/managerParameters.GameFrameTurnLength;
                simulationManager = new GameSimulationManager();
                simulationManager.InitializeSimulationManager(managerParameters, this, playerCount, playerIndex);
            }
            else {
                SimulationManagerParameters managerParameters = new SimulationManagerParameters();
                managerParameters.LockstepTurnLength = 200;
                managerParameters.GameFrameTurnLength = 50;
                managerParameters.GameFramesPerLockstepTurn = 4;
                managerParameters.LockstepsPerSecond = 5;
                managerParameters.GameFramesPerSecond = 20;
                managerParameters.adjustFrameRate = false;
                gameActionFrameOffset = ruleset.MatchRuleset.ClientCommandFutureTarget / managerParameters.GameFrameTurnLength;
                simulationManager = new SideBySideSimulationManager();
                simulationManager.InitializeSimulationManager(managerParameters, this, playerCount, playerIndex);
            }
            
            // 10 boxes of 2000 make the grid 20000 wide, and 80 boxes make it 160000 tall; the x
            // and y offsets are half of each.
            SpatialPartitionParameters partitionParameters = new SpatialPartitionParameters();
            partitionParameters.boxDimension = 2*1000;
            partitionParameters.boxesPerRow = 10;
            partitionParameters.boxesPerColumn = 80;
            partitionParameters.xCoordinateOffset = 10*1000;
            partitionParameters.yCoordinateOffset = 80*1000;
            partitionParameters.maximumSmallObjectRadius = 1000;
            partitionParameters.minimumHugeObjectRadius = 4000;
            partitionParameters.doDistanceCheckForNeighbors = true;
            spatialPartition = new SpatialPartition();
            spatialPartition.InitializePartition(partitionParameters, lockstepSimulation);
            
            avoidanceAgentParameters = new AvoidanceAgentParameters();
            avoidanceAgentParameters.neighborList = new List<KeyValuePair<long,AvoidanceAgent>>();
            avoidanceAgentParameters.orcaLines = new List<Line>();
            avoidanceAgentParameters.program3Lines = new List<Line>();
            avoidanceAgentParameters.maxNeighbors = 10;
            avoidanceAgentParameters.timeHorizonFixed = 10000;
            avoidanceAgentParameters.neighborDistSquaredFixed = 1000;
            avoidanceAgentParameters.lowerPriorityContribution = 900;
            avoidanceAgentParameters.higherPriorityContribution = 100;
            manaManager = new ManaManager();
            manaManager.Initialize(this);
            unitBounds = new UnitBounds();
            unitBounds.Initialize(this);
            // init_genrand seeds the generator from randomSeed, so peers given the same seed draw
            // the same sequence. Its state is also fed into the simulation hash through
            // FrameHashAddition.
            randomSystem = new RandomSystem();
            randomSystem.init_genrand(randomSeed);
            deckDealer = new DeckDealer();
            deckDealer.Initialize(this);
            gameActionExecutor= new GameActionExecutor();
            gameActionExecutor.Initialize(this);
            unitTracker = new UnitTracker();
            unitTracker.Initialize(this);
            unitFactory = new UnitFactory();
            unitFactory.Initialize(this);
            projectileFactory = new ProjectileFactory();
            projectileFactory.Initialize(this);
            cardFactory = new CardFactory();
            cardFactory.Initialize(this, new B17CardImplementation());
            runeFactory = new RuneFactory();
            runeFactory.Initialize(this, new B17RuneImplementation());
            targetSearchLimiter = new TargetSearchLimiter();
            targetSearchLimiter.Initialize(this);
            gameTimeFrameHandler = new GameTimeFrameHandler();
            gameTimeFrameHandler.Initialize(this);

            lockstepSimulation.ApplyHashContribution(this);             // adds the game objects to the hash contribution
            lockstepSimulation.ApplyHashContribution(deckDealer);       // adds the deck dealer to the hash contribution
            // FrameHashAddition reads context.randomSystem, so it can only be registered after
            // randomSystem has been created above.
            frameHashAddition = new FrameHashAddition();
            frameHashAddition.context = this;
            lockstepSimulation.AddHashContributor(frameHashAddition);   // adds the random value to the update hash contribution

            // Both slots start null. CreateKingdomBonusHandler leaves a slot null when that
            // player's kingdom has none of the known bonus stats.
            kingdomBonusFrameHandlers = new KingdomBonusFrameHandler[2];
            CreateKingdomBonusHandler(0);
            CreateKingdomBonusHandler(1);
            unitFactory.LoadRequiredUnits();
            
            prevPlayZones = new long[2];
            currentPlayZones = new long[2];
            targetPlayZones = new long[2];
            playZoneChangeDelays = new long[2];
            baseEnhancementUnits = new Unit[2];

            // Player 0 starts at Y -45000 and player 1 at 45000. GetFieldSpawnMaxY and
            // GetPreviousSpawnMaxY compare against these same constants to tell whether a zone has
            // moved.
            for (int i = 0; i < 2; i++) {
                long playZone = i == 0 ? -45000L : 45000L;
                prevPlayZones[i] = playZone;
                currentPlayZones[i] = playZone;
                targetPlayZones[i] = playZone;
                playZoneChangeDelays[i] = 0;
                baseEnhancementUnits[i] = null;
            }
        }

        /// <summary>
        /// The first matching stat key, in the order listed, chooses the handler. A kingdom with
        /// both manaIncreasePerTick and speedMultiplierIncrease therefore only gets the mana bonus.
        /// </summary>
        void CreateKingdomBonusHandler(int playerIndex) {
            KingdomId kingdomId = (KingdomId)playerProfiles[playerIndex].CurrentKingdom;
            Dictionary<string, int> stats = ruleset.GetKingdomRule(kingdomId).Stats;
            KingdomBonusFrameHandler handler;
            if (stats.ContainsKey("manaIncreasePerTick")) {
                handler = new ExtraManaKingdomBonus();
            }
            else if (stats.ContainsKey("healthMultiplierIncrease")) {
                handler = new HealthBoostKingdomBonus();
            }
            else if (stats.ContainsKey("speedMultiplierIncrease")) {
                handler = new SpeedBoostKingdomBonus();
            }
            else if (stats.ContainsKey("damageMultiplierIncrease")) {
                handler = new TowerAttackBoostKingdomBonus();
            }
            else {
                // When no stat is recognised, no handler is stored and no spawn listener is added.
                return;
            }
            handler.Initialize(this, kingdomId, playerIndex);
            kingdomBonusFrameHandlers[playerIndex] = handler;
            // The lambda captures this playerIndex and handler. Each later spawn raised by
            // unitFactory is offered to the handler only when the unit belongs to this player.
            unitFactory.OnUnitSpawned += unit => {
                if (unit.playerIndex == playerIndex) {
                    handler.TryAddBonusToUnit(unit);
                }
            };
        }

        /// <summary>
        /// Player 0 owns the red structures and player 1 the blue ones. Call only after
        /// InitializeSimulationContext, since this uses unitFactory and ruleset.
        /// </summary>
        public void CreateCastlesAndTowers() {
            redCastleUnit = unitFactory.SpawnUnitOnFieldUnrestricted(0, ruleset.MatchRuleset.CastleUnit, GameConstants.redCastlePosition);
            redBackTowerUnit = unitFactory.SpawnUnitOnFieldUnrestricted(0, ruleset.MatchRuleset.TowerUnit, GameConstants.redBackTowerPosition);
            redForeTowerUnit = unitFactory.SpawnUnitOnFieldUnrestricted(0, ruleset.MatchRuleset.TowerUnit, GameConstants.redFrontTowerPosition);
            redTowerCount = 2;
            blueCastleUnit = unitFactory.SpawnUnitOnFieldUnrestricted(1, ruleset.MatchRuleset.CastleUnit, GameConstants.blueCastlePosition);
            blueBackTowerUnit = unitFactory.SpawnUnitOnFieldUnrestricted(1, ruleset.MatchRuleset.TowerUnit, GameConstants.blueBackTowerPosition);
            blueForeTowerUnit = unitFactory.SpawnUnitOnFieldUnrestricted(1, ruleset.MatchRuleset.TowerUnit, GameConstants.blueFrontTowerPosition);
            blueTowerCount = 2;

            // The front towers' attack position offsets are flipped in place by negating X and
            // keeping Y. Each front tower's attack stat must be a MultipleAttackStatModifier for
            // the cast to give a usable value.
            Vector2FixedModifier[] positionOffsets = (redForeTowerUnit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackPositionOffsets;
            for (int i = 0; i < positionOffsets.Length; i++) {
                positionOffsets[i].SetValue( new Vector2Fixed(-positionOffsets[i].GetValueX(), positionOffsets[i].GetValueY()) );
            }
            Vector2FixedModifier[] positionOffsets2 = (blueForeTowerUnit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackPositionOffsets;
            for (int i = 0; i < positionOffsets2.Length; i++) {
                positionOffsets2[i].SetValue(new Vector2Fixed(-positionOffsets2[i].GetValueX(), positionOffsets2[i].GetValueY()));
            }

            // The static blockers from GameConstants are appended after any blockers already added
            // through TrackNavigationBlocker.
            for (int i = 0; i < GameConstants.navigationBlockerDetails.Length; i++) {
                NavigationBlocker blocker = new NavigationBlocker();
                blocker.Initialize(this, GameConstants.navigationBlockerDetails[i].position, GameConstants.navigationBlockerDetails[i].radius);
                navigationBlockers.Add(blocker);
            }
        }

        public void TrackNavigationBlocker(NavigationBlocker navBlocker) {
            navigationBlockers.Add(navBlocker);
        }

        /// <summary>
        /// The destructible set comes from a single kingdom that
        /// KingdomLogic.GetKingdomForProfilePair chooses from both players' profiles. Each spawned
        /// unit is linked to an existing visualizer by the rule's objectId. Capture points are also
        /// collected and then sorted by Y, so later scans visit them from lowest to highest Y.
        /// </summary>
        public void CreateDestructibles() {
            int kingdomIndex = KingdomLogic.GetKingdomForProfilePair(playerProfiles[0], playerProfiles[1]);
            List<DestructibleRule> destructibleList = ruleset.GetKingdomRule((KingdomId) kingdomIndex).Destructibles;
            for (int i = 0; i < destructibleList.Count; i++) {
                Unit u = unitFactory.SpawnDestructible(destructibleList[i]);
                if (u.isCapturePoint) {
                    capturePoints.Add(u);
                }
                u.unitVisualizer.EstablishExistingVisualizerConnection(destructibleList[i].objectId);
                destructibleObjects.Add(u);
            }
            capturePoints.Sort((Unit a, Unit b) => {
                return a.Position.Y.CompareTo(b.Position.Y);
            });
        }
        
        /// <summary>
        /// Marks the context as running and moves the manager from waiting to running. For
        /// GameSimulationManager, a second call puts the manager in its bad state.
        /// </summary>
        public void StartGame() {
            gameRunning = true;
            simulationManager.PlayersAreReady();
        }

        /// <summary>
        /// playerIndex is the tower's owner. The opponent gains one destruction point, capped at 3.
        /// The owner receives mana from TowerDestroyedManaBoost, indexed by towers left: losing the
        /// first of two towers reads index 1, and losing the second reads index 0.
        /// </summary>
        public void TowerDestroyed(int playerIndex) {
            playerDestructionPoints[1 - playerIndex] = Math.Min(3, playerDestructionPoints[1-playerIndex]+1);
            if (playerIndex == 0) {
                redTowerCount--;
                manaManager.AddMana(playerIndex, ruleset.MatchRuleset.TowerDestroyedManaBoost[redTowerCount]);
            }
            else {
                blueTowerCount--;
                manaManager.AddMana(playerIndex, ruleset.MatchRuleset.TowerDestroyedManaBoost[blueTowerCount]);
            }
        }

        /// <summary>
        /// Losing the castle sets the opponent straight to the 3-point maximum, whatever the tower
        /// count.
        /// </summary>
        public void CastleDestroyed(int playerIndex) {
            playerDestructionPoints[1 - playerIndex] = 3;
        }

        public long GetFieldSpawnMaxY(int playerIndex) {
            return GetFieldSpawnMaxY(playerIndex, false);
        }

        /// <summary>
        /// Before the play zone has moved, each player spawns up to its starting line. Once it has
        /// moved, the limit is the current zone pushed 7000 toward the enemy (up for player 0, down
        /// for player 1), clamped to ±65000; player 0 at -20000 gets -13000. The extended zone uses
        /// 55000 instead, even at the starting line, so player 0 gets -45000 + 55000 = 10000.
        /// </summary>
        public long GetFieldSpawnMaxY(int playerIndex, bool extendedZone) {
            // return the maximum y position units can spawn at
            long initialPlayZone = playerIndex == 0 ? -45000L : 45000L;
            long playZone = initialPlayZone;
            if (extendedZone || currentPlayZones[playerIndex] != initialPlayZone) {
                long changeFactor = playerIndex == 0 ? 7000L : -7000L; 
                if (extendedZone) {
                    changeFactor = playerIndex == 0 ? 55000L : -55000L; // extended zone bypassed the 1-2 unit difference
                }
                playZone = Math.Max(Math.Min(currentPlayZones[playerIndex] + changeFactor, 65000L), -65000L);
            }
            return playZone;
        }

        /// <summary>
        /// Applies the same rule as the non-extended GetFieldSpawnMaxY, but to prevPlayZones. The
        /// result is the limit as it stood before the most recent UpdateCurrentPlayZones call.
        /// </summary>
        public long GetPreviousSpawnMaxY(int playerIndex) {
            // return the maximum y position units can spawn at
            long initialPlayZone = playerIndex == 0 ? -45000L : 45000L;
            long playZone = initialPlayZone;
            if (prevPlayZones[playerIndex] != initialPlayZone) {
                long changeFactor = playerIndex == 0 ? 7000L : -7000L;
                playZone = Math.Max(Math.Min(prevPlayZones[playerIndex] + changeFactor, 65000L), -65000L);
            }
            return playZone;
        }

        /// <summary>
        /// The target becomes the Y of the owned capture point farthest from the player's own
        /// castle, measured only along Y and clamped to ±65000. With no owned capture point it
        /// falls back to the starting line. This reads the castle units, so CreateCastlesAndTowers
        /// must have run first.
        /// </summary>
        public void UpdateTargetPlayZone(int playerIndex) {
            long playZone = playerIndex == 0 ? -45000L : 45000L;
            long distanceFromCastle = 0;
            for (int i = 0; i < capturePoints.Count; i++) {
                CapturePointEffect capturePoint = capturePoints[i].GetAlwaysUpdateEffect<CapturePointEffect>();
                if (capturePoint.teamIndex == playerIndex) {
                    Unit castleUnit = playerIndex == 0 ? redCastleUnit : blueCastleUnit;
                    long capturePointDistance = Math.Abs(castleUnit.Position.Y - capturePoints[i].Position.Y);
                    if (capturePointDistance > distanceFromCastle) {
                        playZone = Math.Max(Math.Min( capturePoints[i].Position.Y, 65000L), -65000L);
                        distanceFromCastle = capturePointDistance;
                    }
                }
            }
            targetPlayZones[playerIndex] = playZone;
        }

        /// <summary>
        /// Each call first saves every current zone in prevPlayZones. A zone away from its target
        /// first waits, adding 50 to its delay per call until PlayZoneChangeDelay is reached. It
        /// then moves each call by the per-second rate scaled to one frame; a rate of 10000 with 50
        /// ms frames moves 500. On reaching or passing the target it snaps to it and the delay
        /// resets, so the next change waits again.
        /// </summary>
        public void UpdateCurrentPlayZones() {
            for (int i = 0; i < 2; i++) {
                prevPlayZones[i] = currentPlayZones[i];
                if (currentPlayZones[i] != targetPlayZones[i]) {
                    if (playZoneChangeDelays[i] < ruleset.MatchRuleset.PlayZoneChangeDelay) {
                        playZoneChangeDelays[i] += 50;
                    }
                    else {
                        // For player 0, increasing means moving toward higher Y and uses
                        // PlayZoneIncreasePerSecond; moving back toward lower Y uses
                        // PlayZoneDecreasePerSecond.
                        if (i == 0) { // player 1
                            if (currentPlayZones[i] < targetPlayZones[i]) { // increasing faster
                                currentPlayZones[i] += (ruleset.MatchRuleset.PlayZoneIncreasePerSecond * GameConstants.millisecondsOfSimulationTimePerFrame / 1000);
                                if (currentPlayZones[i] >= targetPlayZones[i]) {
                                    currentPlayZones[i] = targetPlayZones[i];
                                    playZoneChangeDelays[i] = 0;
                                }
                            }
                            else if (currentPlayZones[i] > targetPlayZones[i]) { // decreasing slower
                                currentPlayZones[i] -= (ruleset.MatchRuleset.PlayZoneDecreasePerSecond * GameConstants.millisecondsOfSimulationTimePerFrame / 1000);
                                if (currentPlayZones[i] <= targetPlayZones[i]) {
                                    currentPlayZones[i] = targetPlayZones[i];
                                    playZoneChangeDelays[i] = 0;
                                }
                            }
                        }
                        else {
                            // Player 1 is mirrored: its zone increases toward lower Y, so the
                            // increase rate is subtracted and the decrease rate is added.
                            if (currentPlayZones[i] > targetPlayZones[i]) { // increasing faster
                                currentPlayZones[i] -= (ruleset.MatchRuleset.PlayZoneIncreasePerSecond * GameConstants.millisecondsOfSimulationTimePerFrame / 1000);
                                if (currentPlayZones[i] <= targetPlayZones[i]) {
                                    currentPlayZones[i] = targetPlayZones[i];
                                    playZoneChangeDelays[i] = 0;
                                }
                            }
                            else if (currentPlayZones[i] < targetPlayZones[i]) { // decreasing slower
                                currentPlayZones[i] += (ruleset.MatchRuleset.PlayZoneDecreasePerSecond * GameConstants.millisecondsOfSimulationTimePerFrame / 1000);
                                if (currentPlayZones[i] >= targetPlayZones[i]) {
                                    currentPlayZones[i] = targetPlayZones[i];
                                    playZoneChangeDelays[i] = 0;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True while the zone still differs from its target. It is also true for the update in
        /// which the zone just arrived, because prevPlayZones then still differs from
        /// currentPlayZones.
        /// </summary>
        public bool PlayZoneChanging(int playerIndex) {
            return currentPlayZones[playerIndex] != targetPlayZones[playerIndex] || !(currentPlayZones[playerIndex] == prevPlayZones[playerIndex]);
        }

        /// <summary>
        /// Increasing means moving toward the enemy: up for player 0 and down for player 1. Any
        /// other player index returns false.
        /// </summary>
        public bool PlayZoneIncreasing(int playerIndex) {
            if (currentPlayZones[playerIndex] == targetPlayZones[playerIndex]) {
                return false;
            }

            if (playerIndex == 0 && currentPlayZones[playerIndex] < targetPlayZones[playerIndex]) {
                return true;
            }
            else if (playerIndex == 1 && currentPlayZones[playerIndex] > targetPlayZones[playerIndex]) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Mirror of PlayZoneIncreasing: true when the zone is pulling back toward the player's own
        /// side.
        /// </summary>
        public bool PlayZoneDecreasing(int playerIndex) {
            if(currentPlayZones[playerIndex] == targetPlayZones[playerIndex]) {
                return false;
            }

            if (playerIndex == 0 && currentPlayZones[playerIndex] > targetPlayZones[playerIndex]) {
                return true;
            }
            else if (playerIndex == 1 && currentPlayZones[playerIndex] < targetPlayZones[playerIndex]) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scans the capture points owned by playerIndex and returns true at the first one that
        /// ObjectInRadius reports within radius of position.
        /// </summary>
        public bool IsCapturePointInRange(int playerIndex, Vector2Fixed position, long radius) {
            for (int i = 0; i < capturePoints.Count; i++) {
                CapturePointEffect capturePoint = capturePoints[i].GetAlwaysUpdateEffect<CapturePointEffect>();
                if (capturePoint.teamIndex == playerIndex) {
                    if (SpatialPartition.ObjectInRadius(position, radius, capturePoints[i])) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Works like IsCapturePointInRange, but only for the owned point that
        /// GetFarthestCapturePoint returns; it is false when there is no such point.
        /// </summary>
        public bool IsFarthestCapturePointInRange(int playerIndex, Vector2Fixed position, long radius) {
            Unit farthestCapturePoint = GetFarthestCapturePoint( playerIndex );
            if (farthestCapturePoint != null) {
                if (SpatialPartition.ObjectInRadius(position, radius, farthestCapturePoint)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Multiplying Y by 1 for player 0 and -1 for player 1 lets one greater-than test find the
        /// point deepest toward the enemy for either side. The search starts at
        /// -GameConstants.unitBounds.Y, so only owned points whose scaled Y exceeds it count, and
        /// null is returned when none qualifies.
        /// </summary>
        public Unit GetFarthestCapturePoint(int playerIndex) {
            int multiplier = playerIndex == 0 ? 1 : -1;
            long farthestPosition = -GameConstants.unitBounds.Y;
            Unit farthestUnit = null;
            for (int i = 0; i < capturePoints.Count; i++) {
                CapturePointEffect capturePoint = capturePoints[i].GetAlwaysUpdateEffect<CapturePointEffect>();
                if (capturePoint.teamIndex == playerIndex) {
                    if (capturePoints[i].Position.Y * multiplier > farthestPosition) {
                        farthestPosition = capturePoints[i].Position.Y * multiplier;
                        farthestUnit = capturePoints[i];
                    }
                }
            }
            return farthestUnit;
        }

        /// <summary>
        /// Reads the tower unit fields, so CreateCastlesAndTowers must have run first; the castle
        /// is not checked.
        /// </summary>
        public bool IsBunkerInRange( int playerIndex, Vector2Fixed position, long radius ) {
            // only used for unit spawning, so only works with towers
            if (playerIndex == 0) {
                if (SpatialPartition.ObjectInRadius(position, radius, redForeTowerUnit)) {
                    return true;
                }
                if (SpatialPartition.ObjectInRadius(position, radius, redBackTowerUnit)) {
                    return true;
                }
            }
            else {
                if (SpatialPartition.ObjectInRadius(position, radius, blueForeTowerUnit)) {
                    return true;
                }
                if (SpatialPartition.ObjectInRadius(position, radius, blueBackTowerUnit)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Neutral points (teamIndex -1) count as friendly. HasAvailableSpace is evaluated before
        /// the team check and is given the best distance found so far. Among points that pass both,
        /// the one with the smallest GetDnDStyleDistance wins, keeping the earlier point on ties;
        /// null is returned if none pass.
        /// </summary>
        public Unit GetNearestFriendlyCapturePoint(Unit unit, bool canReplace) {
            Unit retVal = null;
            long leastDistance = long.MaxValue;
            for (int i = 0; i < capturePoints.Count; i++) {
                CapturePointEffect capturePoint = capturePoints[i].GetAlwaysUpdateEffect<CapturePointEffect>();
                bool check = capturePoint.teamIndex == -1 || capturePoint.teamIndex == unit.playerIndex;
                if (capturePoint.HasAvailableSpace(unit, canReplace, leastDistance) && check) {
                    long distance = SpatialPartition.GetDnDStyleDistance(unit.Position - capturePoints[i].Position);
                    if (distance < leastDistance) {
                        retVal = capturePoints[i];
                        leastDistance = distance;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Only points owned by the other team qualify. Neutral and own points are skipped, and
        /// null is returned when no enemy point exists.
        /// </summary>
        public Unit GetNearestEnemyCapturePoint(Unit unit) {
            Unit retVal = null;
            long leastDistance = long.MaxValue;
            for (int i = 0; i < capturePoints.Count; i++) {
                CapturePointEffect capturePoint = capturePoints[i].GetAlwaysUpdateEffect<CapturePointEffect>();
                bool check = capturePoint.teamIndex != -1 && capturePoint.teamIndex != unit.playerIndex;
                if (check) {
                    long distance = SpatialPartition.GetDnDStyleDistance(unit.Position - capturePoints[i].Position);
                    if (distance < leastDistance) {
                        retVal = capturePoints[i];
                        leastDistance = distance;
                    }
                }
            }
            return retVal;
        }
        
        /// <summary>
        /// Frames simulated times milliseconds per frame; at 50 ms, 1200 frames make one minute.
        /// Returns zero before InitializeSimulationContext has created lockstepSimulation.
        /// </summary>
        public TimeSpan GameTimeSpan {
            get {
                if (lockstepSimulation == null) {
                    return TimeSpan.Zero;
                }
                return TimeSpan.FromMilliseconds(lockstepSimulation.SimulationFrame * GameConstants.millisecondsOfSimulationTimePerFrame);
            }
        }

        /// <summary>
        /// Only VictoryCondition compares destruction points; every other reason ends in a draw.
        /// The manager is paused so GameSimulationManager stops running frames. OnBattleCompleted
        /// is then invoked without a null check, so it must have been supplied to
        /// InitializeSimulationContext.
        /// </summary>
        public void EndGameSimulation(BattleCompletedReason reason) {
            if (reason == BattleCompletedReason.VictoryCondition) {
                if (playerDestructionPoints[0] > playerDestructionPoints[1]) {
                    winner = WinningPlayer.Player0;
                }
                else if (playerDestructionPoints[0] < playerDestructionPoints[1]) {
                    winner = WinningPlayer.Player1;
                }
                else {
                    winner = WinningPlayer.Draw;
                }
            }
            else {
                winner = WinningPlayer.Draw;
            }
            gameCompletedReason = reason;
            gameRunning = false;
            gameComplete = true;
            if (simulationManager != null) {
                simulationManager.PauseGame();
            }
            OnBattleCompleted();
        }

        /// <summary>
        /// playerDestructionPoints is the context's own array rather than a copy, so later changes
        /// to it show in the returned info.
        /// </summary>
        public NetworkMessage.CompletionInfo GetCompletionInfo() {
            return new NetworkMessage.CompletionInfo {
                completedReason = gameCompletedReason,
                winner = winner,
                playerDestructionPoints = playerDestructionPoints,
                playerUsedRune = runeFactory.runePlayed
            };
        }

        /// <summary>
        /// Folds the random generator's current state into the running hash with
        /// FNVIncrementalHash, so peers whose random draws diverge produce different hashes.
        /// </summary>
        class FrameHashAddition : IHashContributor {
            public GameSimulationContext context;

            public ulong ContributeToHash(ulong hashValue) {
                hashValue = FNVIncrementalHash.CalculateIncrementalHash((long)context.randomSystem.peek_state(), hashValue);

                return hashValue;
            }
        }
        FrameHashAddition frameHashAddition;

        public Action OnBattleCompleted;
        public Action<int, int> OnShowPlayerEmote;

        /// <summary>
        /// Does nothing when no emote callback was supplied.
        /// </summary>
        public void ShowPlayerEmote(int playerIndex, int emoteIndex) {
            if (OnShowPlayerEmote != null) {
                OnShowPlayerEmote(playerIndex, emoteIndex);
            }
        }

        /// <summary>
        /// Returns the incoming hash unchanged, so applying this context as a contributor adds
        /// nothing of its own.
        /// </summary>
        public ulong ContributeToHash(ulong hashValue) {
            return hashValue;
        }

        /// <summary>
        /// Copies only the outcome fields and both tower counts from the other context. Play zones,
        /// destruction points, units and subsystems keep their current values.
        /// </summary>
        public void CopyStateFromRealContext(GameSimulationContext realContext) {
            winner = realContext.winner;
            gameCompletedReason = realContext.gameCompletedReason;
            gameComplete = realContext.gameComplete;
            gameRunning = realContext.gameRunning;
            blueTowerCount = realContext.blueTowerCount;
            redTowerCount = realContext.redTowerCount;
        }

        /// <summary>
        /// Both checks must hold: the card is the boosted one, and the player's display level
        /// reaches CardOfTheDayMinPlayerDisplayLevel. GetCardBoostedLevel uses the same test.
        /// </summary>
        public bool IsCardBoosted(int playerIndex, int cardId) {
            if (cardId != boostedCard || playerProfiles[playerIndex].DisplayLevel() < ruleset.MatchRuleset.CardOfTheDayMinPlayerDisplayLevel) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds CardOfTheDayLevelBoost only when the boost condition holds. For example, base level
        /// 5 with a boost of 2 returns 7, and otherwise returns 5.
        /// </summary>
        public int GetCardBoostedLevel(int playerIndex, int cardId, int baseCardLevel ) {
            if (cardId == boostedCard && playerProfiles[playerIndex].DisplayLevel() >= ruleset.MatchRuleset.CardOfTheDayMinPlayerDisplayLevel) {
                baseCardLevel += ruleset.MatchRuleset.CardOfTheDayLevelBoost;
            }
            return baseCardLevel;
        }
    }
    /// <summary>
    /// Elapsed time is banked in accumulatedMilliseconds and spent in 50 ms frames, up to
    /// GameFramesPerLockstepTurn per turn. Each turn boundary needs one command queued by
    /// OtherPlayerSentCommand before further frames can run.
    /// </summary>
    public class GameSimulationManager : ISimulationManager {
        private SimulationManagerParameters parameters;
        /// <summary>
        /// One command object is reused for every confirmation; its hash field is overwritten
        /// before each AskPlayersToConfirmCommand call.
        /// </summary>
        private HashValueCommand hashValue = new HashValueCommand();
        private Queue<LockstepCommand> simulationCommands = new Queue<LockstepCommand>();
        private GameSimulationContext context;
        private GameSimulationManager.SimulationState state;
        /// <summary>
        /// Elapsed time not yet turned into frames. It builds up while the manager waits for a
        /// command, and CatchUpToLockstepTurn adds to it.
        /// </summary>
        private long accumulatedMilliseconds;
        private int simulationFramesCompleted; // in terms of gameFrames
        private long totalAccumulatedMilliseconds;
        /// <summary>
        /// One entry per simulated frame: the lockstep frame hash read right after
        /// SimulateOneFrame.
        /// </summary>
        public List<ulong> simulationFrameHashes = new List<ulong>(1000);
        /// <summary>
        /// The turn the manager must reach before it counts as caught up. While LockStepTurnID is
        /// below it, blockedOnLockstep is not raised and leftover time is kept.
        /// </summary>
        private int catchUpToLockstepTurn;
        public bool badStateDetected {
            get {
                return this.state == GameSimulationManager.SimulationState.BadState;
            }
        }

        public string badStateMessage {
            get;
            private set;
        }

        public int localPlayerIndex {
            get;
            private set;
        }

        public int LockStepTurnID {
            get;
            private set;
        }

        public int numberOfPlayers {
            get;
            private set;
        }

        public bool paused {
            get;
            private set;
        }

        public bool blockedOnLockstep {
            get;
            private set;
        }

        public int CommandQueueLength {
            get {
                return this.simulationCommands.Count;
            }
        }

        /// <summary>
        /// Frames that can run with the commands already queued: the rest of the current turn plus
        /// one full turn per queued command. With 8 frames per turn, 2 queued commands and 3 frames
        /// done, this gives 2*8 + 8 - 3 = 21.
        /// </summary>
        public int simulationFramesCompletable {
            get {
                return this.simulationCommands.Count * this.parameters.GameFramesPerLockstepTurn + this.parameters.GameFramesPerLockstepTurn - this.simulationFramesCompleted;
            }
        }

        /// <summary>
        /// The context must be a GameSimulationContext whose lockstepSimulation already exists. The
        /// manager starts in WaitingForStart and ignores elapsed time until PlayersAreReady is
        /// called.
        /// </summary>
        public void InitializeSimulationManager(SimulationManagerParameters parameters, SimulationContext simulationContext, int numberOfPlayers, int localPlayerIndex) {
            this.parameters = parameters;
            this.context = (simulationContext as GameSimulationContext);
            this.localPlayerIndex = localPlayerIndex;
            this.context.lockstepSimulation.SimulationFramesPerSecond = parameters.GameFramesPerSecond;
            this.context.lockstepSimulation.NumberOfPlayers = numberOfPlayers;
            this.state = SimulationState.WaitingForStart;
        }

        /// <summary>
        /// Time that arrives while not running or paused is dropped, not banked. Each banked 50 ms
        /// runs one frame until the turn's frame budget is used. After that, AdvanceLockstepFrame
        /// must dequeue a command, or the method returns and leaves the remaining time banked. For
        /// example, 130 ms with room in the turn runs two frames and keeps 30 ms.
        /// </summary>
        public void ProcessElapsedTime(long elapsedMilliseconds) {
            if (this.state != SimulationState.Running) {
                return;
            }
            if (paused) {
                return;
            }
            try {
                this.accumulatedMilliseconds += elapsedMilliseconds;
                this.totalAccumulatedMilliseconds += elapsedMilliseconds;
                while (this.accumulatedMilliseconds >= (long)this.parameters.GameFrameTurnLength) {
                    if (this.simulationFramesCompleted < this.parameters.GameFramesPerLockstepTurn) {
                        this.context.lockstepSimulation.SimulateOneFrame();
                        this.simulationFrameHashes.Add(this.context.lockstepSimulation.frameHashValue);
                        this.simulationFramesCompleted++;
                        this.accumulatedMilliseconds -= (long)this.parameters.GameFrameTurnLength;
                    }
                    // The frame just run may have paused or stopped the manager (EndGameSimulation
                    // pauses it), so the loop stops at once.
                    if (this.state != SimulationState.Running) {
                        return;
                    }
                    if (paused) {
                        return;
                    }
                    if (this.simulationFramesCompleted == this.parameters.GameFramesPerLockstepTurn && !this.AdvanceLockstepFrame()) {
                        return;
                    }
                }
            }
            catch (Exception ex) {
                // Any exception puts the manager in the bad state, which stops all later frames,
                // and is then rethrown to the caller.
                this.BadState(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Applies exactly one queued command per turn boundary. The turn id is then bumped in both
        /// the manager and lockstepSimulation, and the hash of the last simulated frame is sent for
        /// confirmation.
        /// </summary>
        private bool AdvanceLockstepFrame() {
            if (this.simulationCommands.Count == 0) {
                // Blocked is reported only when more than one frame's worth of time is waiting and
                // the manager is not still catching up to a known turn.
                if (this.accumulatedMilliseconds > 50L && this.LockStepTurnID >= this.catchUpToLockstepTurn) {
                    this.blockedOnLockstep = true;
                }
                return false;
            }
            this.blockedOnLockstep = false;
            LockstepCommand command = this.simulationCommands.Dequeue();
            command.Process(context);
            this.LockStepTurnID = LockStepTurnID + 1;
            context.lockstepSimulation.LockStepTurnID = LockStepTurnID;
            hashValue.simulationHashValue = context.lockstepSimulation.frameHashValue;
            context.networkMessenger.AskPlayersToConfirmCommand(LockStepTurnID, hashValue);
            this.simulationFramesCompleted = 0;
            // Once caught up with nothing queued, leftover time is dropped. The next turn's frames
            // are then paced by fresh elapsed time instead of running back to back.
            if (this.LockStepTurnID >= this.catchUpToLockstepTurn && this.simulationCommands.Count == 0) {
                this.accumulatedMilliseconds = 0L;
            }
            return true;
        }

        public void OtherPlayerConfirmedCommand(int otherPlayerIndex, int lockStepTurn) {
        }

        /// <summary>
        /// Commands are queued in arrival order; the sender index and the turn number are not
        /// checked.
        /// </summary>
        public void OtherPlayerSentCommand(LockstepCommand command, int otherPlayerIndex, int lockStepTurn) {
            this.simulationCommands.Enqueue(command);
        }

        /// <summary>
        /// Converts the turns behind into banked time, at 8 frames of 50 ms per turn. Moving the
        /// target from 10 to 15 adds 2000 ms, which ProcessElapsedTime then spends as fast as
        /// commands are queued.
        /// </summary>
        public void CatchUpToLockstepTurn(int lockStepTurnID) {
            int lockstepDelta = lockStepTurnID - this.catchUpToLockstepTurn;
            this.catchUpToLockstepTurn = lockStepTurnID;
            this.accumulatedMilliseconds += (long)(lockstepDelta * this.parameters.GameFramesPerLockstepTurn * this.parameters.GameFrameTurnLength);
            this.totalAccumulatedMilliseconds += (long)(lockstepDelta * this.parameters.GameFramesPerLockstepTurn * this.parameters.GameFrameTurnLength);
        }

        /// <summary>
        /// Valid only once, from WaitingForStart. Any other state, including Running, sends the
        /// manager to BadState.
        /// </summary>
        public void PlayersAreReady() {
            if (this.state == SimulationState.WaitingForStart) {
                this.state = SimulationState.Running;
            }
            else {
                this.BadState(string.Format("Trying to go from state {0} to Running.", this.state.ToString()));
            }
        }

        /// <summary>
        /// While paused, ProcessElapsedTime returns before banking time, so unpausing does not
        /// trigger a burst of frames.
        /// </summary>
        public void PauseGame() {
            paused = true;
        }

        public void UnPauseGame() {
            paused = false;
        }

        /// <summary>
        /// Nothing in this class sets the state back, and ProcessElapsedTime does nothing unless
        /// the state is Running, so BadState is terminal.
        /// </summary>
        public void BadState(string errorMessage) {
            this.state = SimulationState.BadState;
            this.badStateMessage = errorMessage;
            context.log.LogError(string.Format("Bad State: {0}", this.badStateMessage));
        }

        /// <summary>
        /// Uninitialized is the default value until InitializeSimulationManager sets
        /// WaitingForStart.
        /// </summary>
        private enum SimulationState {
            Uninitialized,
            WaitingForStart,
            Running,
            BadState
        }
    }
}
