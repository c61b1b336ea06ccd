/*
 * Replays a recorded battle, or plays a new one between two bots, without rendering, inside a
 * fresh simulation context. The replayer itself serves as the network messenger, logger, hash
 * contributor and every visualizer factory, and it hands out a no-op visualizer for everything.
 * ReplayGame turns the log's per-turn actions into a gap-free list of lockstep commands, feeds
 * them all in up front, then drives the simulation through RunGame until the battle ends.
 * PlayBotVsBotGame instead layers bots onto the lockstep simulation; their actions travel through
 * CommandForwarder and CommandGenerator, which also appends them to the log. Both paths leave the
 * final frame and completion info in public fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class GameReplayer : INetworkMessenger, IUnitVisualizerFactory, ISpellVisualizerFactory, IProjectileVisualizerFactory, ILog, IHashContributor
    {
        /// <summary>
        /// Set by ReplayGame or PlayBotVsBotGame. LogError forwards to it and drops errors while it
        /// is null.
        /// </summary>
        private Action<string> LogErrorAction;
        private BattleLog log;
        /// <summary>
        /// Set by the BattleCompleted callback given to the context. RunGame clears it at the start
        /// and leaves its loop once it is set.
        /// </summary>
        private bool battleComplete;

		//the context, created as we have a few contexts being executed here
		public GameSimulationContext gameSimulationContext;

		//pass this to the consumer so it can replay game in a window with the victory/defeat screen
		public int lastSimulationFrame = -1;

		//final state of the battle
		public NetworkMessage.CompletionInfo completionInfo = new NetworkMessage.CompletionInfo();



		#region INetworkMessenger
		/// <summary>
		/// The replay always reports itself as index 0 of the two players it initializes.
		/// </summary>
		public int localPlayerIndex
        {
            get
            {
                return 0;
            }
        }



        /// <summary>
        /// The messenger calls are empty: nothing is sent anywhere. Commands reach the simulation
        /// directly through OtherPlayerSentCommand instead.
        /// </summary>
        public void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command)
        {
        }

        public void NotifyPlayersOfConfirmation(int lockStepTurnID)
        {
        }
        public void SendGamePreparedMessage()
        {
        }
        public void SendEmoteMessage(int lockstepTurnID, int emoteID)
        {
        }
        #endregion

	    #region IUnitVisualizerFactory
	    /// <summary>
	    /// Every factory method returns a new UberVisualizer, so units, spells, projectiles and
	    /// effects all get an object whose callbacks do nothing.
	    /// </summary>
	    public IUnitEffectVisualizer CreateEffectVisualizer(GameConstants.UnitEffectId effectIdentifier, Unit unit)
	    {
	        return new UberVisualizer();
	    }

	    public IUnitVisualizer CreateVisualizer(int unitIdentifier, Unit unit, int playerIndex)
	    {
	        return new UberVisualizer();
	    }

	    public void LoadUnitResources(int unitIdentifier)
	    {
	    }
	    #endregion
	    #region ISpellVisualizerFactory
	    public ISpellVisualizer CreateVisualizer(int cardIdentifier, Spell spell)
	    {
	        return new UberVisualizer();
	    }
	    #endregion
	    #region IProjectileVisualizerFactory
	    public IProjectileVisualizer CreateVisualizer(int unitIdentifier, Projectile projectile)
	    {
	        return new UberVisualizer();
	    }
	    #endregion


	    /// <summary>
	    /// Implements every visualizer interface with empty bodies, so a single type can answer any
	    /// visualizer request the simulation makes.
	    /// </summary>
	    private class UberVisualizer : IUnitVisualizer, IUnitMovementVisualizer, IUnitAttackVisualizer, ISpellVisualizer, IBuildingSpellVisualizer, IProjectileVisualizer, IBuildingUnitEffectVisualizer, IUnitEffectVisualizer
	    {
	        public UberVisualizer()
	        {

	        }

	        public void AnimateIdle()
	        {

	        }

	        public void AnimateRun()
	        {

	        }

	        public void ApplyVisualizerKnockback(Lockstep.Math.Vector2Fixed direction, int knockbackDuration, int knockbackSpeed)
	        {

	        }

	        public void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit)
	        {

	        }

	        public void AttackInterrupted(int attackIndex)
	        {

	        }

	        public void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
	        {

	        }

	        public void AttackKilledEnemy(IUnitVisualizer otherUnit)
	        {

	        }

	        public void HandleAttackSpeedChange(long multiplier)
	        {

	        }

	        public void HandleDamage()
	        {

	        }

	        public void HandleUnspawn()
	        {

	        }

			public void HandleDeath()
	        {

	        }

	        public void HandleForcedMovement(long duration)
	        {

	        }

	        public void HandleHealthChange()
	        {

	        }

	        public void HandleTeamChange(int newTeamIndex)
	        {

	        }

	        public void PlayCelebration(bool winner)
	        {

	        }

	        public void Init(Unit unit)
	        {
	        }

	        public void EstablishExistingVisualizerConnection(int objectNumber)
	        {

	        }

	        /// <summary>
	        /// Reports a zero reticle radius, since nothing is displayed.
	        /// </summary>
	        public float GetTargetReticleRadius()
	        {
	            return 0.0f;
	        }

	        public void InitializeFieldEffect(CardStat cardStats, Lockstep.Math.Vector2Fixed origin)
	        {

	        }

	        public void InitializeUnitEffect(Unit unit)
	        {

	        }

	        public void RemoveFieldEffectNow()
	        {

	        }

	        public void RemoveUnitEffectNow(Unit unit)
	        {

	        }

	        public void ProjectileLaunched()
	        {

	        }

	        public void ApplyHitEffect()
	        {

	        }

	        public void DestroyVisualizer()
	        {

	        }

	        public void RemoveEffect()
	        {

	        }

	        public void UpdateEffect(Unit unit, long accumulatedMilliseconds)
	        {

	        }

	        public void InitializeBuildingEffect(Unit building)
	        {

	        }

	        public void RemoveBuildingEffect()
	        {

	        }

	        public virtual void SetEffectParameter(long parameterValue)
	        {

	        }

	        public void SetAnimationMode(int mode)
	        {

	        }

	        public void TickEffect()
	        {

	        }
	    }





	    #region ILog
	    /// <summary>
	    /// Plain and warning messages are discarded; only errors reach the caller-supplied
	    /// callback.
	    /// </summary>
	    public void Log(string message)
        {
        }

        public void LogWarning(string warningMessage)
        {
        }

        public void LogError(string errorMessage)
        {
            if (LogErrorAction != null)
            {
                LogErrorAction(errorMessage);
            }
        }
        #endregion


        /// <summary>
        /// Returns TRUE if battle can be replayed
        /// </summary>
        public bool ReplayGame(BattleLog log, BattleRuleset ruleSet, bool writeHashLogFile, Action<string> LogErrorAction)
        {
	        // Stored first because LogError and ContributeToHash read these fields during the run.
	        this.log = log;
	        this.LogErrorAction = LogErrorAction;

	        //Verify game version is up to date
            if (ruleSet.RulesetVersion != log.rulesetId)
            {
	            // A replay requires the exact ruleset version recorded in the log. On a mismatch
	            // the error is reported and false is returned before any context is built.
	            LogErrorAction(string.Format("Log file asked for battle ruleset version {0}, but provided ruleset version is {1}", log.rulesetId, ruleSet.RulesetVersion));
				return false;
            }

	        // The context is wired to this object for logging and for all visualizer factories
	        // before InitializeSimulationContext runs.
	        gameSimulationContext = new GameSimulationContext();
	        gameSimulationContext.log = this;
	        gameSimulationContext.unitVisualizerFactory = this;
	        gameSimulationContext.projectileVisualizerFactory = this;
	        gameSimulationContext.spellVisualizerFactory = this;
	        gameSimulationContext.ruleset = ruleSet;
			gameSimulationContext.boostedCard = log.header.boostedCard;

			//Build the player profiles from the log file
	        gameSimulationContext.playerProfiles = log.header.players;

	        // Seeds the simulation from the log's gameSeed. It registers BattleCompleted, which
	        // ends the RunGame loop, and ShowPlayerEmote, which does nothing here.
	        gameSimulationContext.InitializeSimulationContext(this, 2, 0, log.gameSeed, BattleCompleted, ShowPlayerEmote);
            // Passes this object as a hash contributor; ContributeToHash mixes in the match
            // bracket and GUID.
            gameSimulationContext.lockstepSimulation.ApplyHashContribution(this);

            gameSimulationContext.CreateCastlesAndTowers();
	        gameSimulationContext.CreateDestructibles();

	        // The as-cast yields null if the context's manager is another type, and RunGame relies
	        // on it being a GameSimulationManager.
	        GameSimulationManager siegeSimulationManager = gameSimulationContext.simulationManager as GameSimulationManager;

            //OtherPlayerSentCommand is how we communicate remote playeractions. Need to return them in lockstep order.
            //feed lockstep commands not containing any actions for turns that don't contain any actions
            List<ComboCommand> lockstepCommands = new List<ComboCommand>();
            // The log stores only turns that had actions, so empty commands are padded in to keep
            // one command per lockstep turn. For example, entries for turns 2 and 5 give empty
            // commands for 0 and 1, then turn 2, empty 3 and 4, then turn 5, leaving
            // targetLockstepFrame at 6. An entry whose number is not above the previous one gets
            // no padding and is simply appended.
            int targetLockstepFrame = 0;  //current lockstep command confirmation we are building
            for (int battleFrameIndex = 0; battleFrameIndex < log.lockstepFrameActions.Count; battleFrameIndex++)
			{
                for (; targetLockstepFrame < log.lockstepFrameActions[battleFrameIndex].lockstepFrameNumber; targetLockstepFrame++)
				{
                    ComboCommand lockstepCommandWithoutActions = new ComboCommand();
                    lockstepCommands.Add(lockstepCommandWithoutActions);
                }

                ComboCommand lockstepCommandToInject = new ComboCommand { gameActions = log.lockstepFrameActions[battleFrameIndex].frameActions };
                lockstepCommands.Add(lockstepCommandToInject);

                targetLockstepFrame++;
            }

            // Every recorded command is queued before the game starts. Turns after the last
            // recorded one are filled by RunGame with empty commands.
            foreach (ComboCommand command in lockstepCommands)
            {
                gameSimulationContext.simulationManager.OtherPlayerSentCommand(command, 0, 0);
            }

            // This CommandGenerator has no log or context and nothing is ever added to it. It
            // records nothing and only supplies empty commands when the simulation blocks.
            RunGame(siegeSimulationManager, new CommandGenerator());

            lastSimulationFrame = (int) gameSimulationContext.lockstepSimulation.SimulationFrame;
            completionInfo = gameSimulationContext.GetCompletionInfo();

            if (writeHashLogFile)
            { 
                // The hash log has one line per recorded frame hash, written as index, colon,
                // hash.
                StringBuilder hashLog = new StringBuilder();
                for (int i = 0; i < siegeSimulationManager.simulationFrameHashes.Count; i++)
                {
                    hashLog.Append(i);
                    hashLog.Append(": ");
                    hashLog.Append(siegeSimulationManager.simulationFrameHashes[i]);
                    hashLog.AppendLine();
                }

                string fileName = "ReplayHashLog_";

                //format GUID as GUID if possible
                try
                {
                    // If the Guid constructor rejects matchGUID, including when it is null, the
                    // catch names the file with the badGUID_ prefix and a default Guid.
                    Guid guid = new Guid(log.header.matchGUID);
                    fileName += guid + ".txt";
                }
                catch 
                {
                    fileName += "badGUID_" + new Guid() + ".txt";
                }
                
                // The relative file name resolves against the process's current directory, and an
                // existing file of that name is overwritten.
                File.WriteAllText(fileName, hashLog.ToString());
            }

            return true;
        }

        /// <summary>
        /// Starts the game and loops, handing the manager a fixed 50 ms of elapsed time on each
        /// pass, regardless of how much real time has passed. The loop stops when gameRunning turns
        /// false or BattleCompleted has fired.
        /// </summary>
        private void RunGame(GameSimulationManager siegeSimulationManager, CommandGenerator commandGenerator)
        {
            gameSimulationContext.StartGame();
            battleComplete = false;

            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            while (gameSimulationContext.gameRunning)
            {
                siegeSimulationManager.ProcessElapsedTime(50L);

                if (siegeSimulationManager.paused)
                {
                    // Any pause is lifted on the same pass it is seen.
                    siegeSimulationManager.UnPauseGame();
                }

                if (gameSimulationContext.simulationManager.badStateDetected)
                {
                    LogError("Replay detected bad state");
                    // This check skips EndGameSimulation if the game has already stopped.
                    if (gameSimulationContext.gameRunning)
                    {
                        gameSimulationContext.EndGameSimulation(BattleCompletedReason.BadState);
                    }
                }

                // Breaking before the blocked check means no further command is fed once the
                // battle is complete.
                if (battleComplete)
                {
                    break;
                }

                // When the simulation is waiting for a turn's command, the generator supplies one.
                // During replays it is empty; in bot games it holds the bots' queued actions.
                if (siegeSimulationManager.blockedOnLockstep)
                {
                    gameSimulationContext.simulationManager.OtherPlayerSentCommand(commandGenerator.GetCommandForFrame(), 0, 0);
                }

                // The limit counts real time from the Stopwatch started above, not simulated time.
                // EndGameSimulation is called again on every later pass while the loop keeps
                // running.
                if (stopwatch.ElapsedMilliseconds > 30 * 1000)
                {
                    LogError("Replay ran for 30 seconds");
                    gameSimulationContext.EndGameSimulation(BattleCompletedReason.BadState);
                    // don't break here -- let the game proceed to a bad state
                }
            }
        }



        /// <summary>
        /// Plays a fresh game between two bots, using the log's header and seed. Each turn's bot
        /// actions are appended to log.lockstepFrameActions, in the same form ReplayGame reads.
        /// </summary>
        public void PlayBotVsBotGame(BattleLog log, BattleRuleset ruleSet, bool writeHashLogFile, Action<string> LogErrorAction)
        {
	        this.log = log;
	        this.LogErrorAction = LogErrorAction;

	        //Verify game version is up to date
            if (ruleSet.RulesetVersion != log.rulesetId)
            {
                // Unlike ReplayGame, a version mismatch is not an error here: the log is stamped
                // with the provided ruleset version.
                log.rulesetId = ruleSet.RulesetVersion;
            }

            gameSimulationContext = new GameSimulationContext();
            gameSimulationContext.log = this;
            gameSimulationContext.unitVisualizerFactory = this;
            gameSimulationContext.projectileVisualizerFactory = this;
            gameSimulationContext.spellVisualizerFactory = this;
            gameSimulationContext.ruleset = ruleSet;

            //Build the player profiles from the log file
            gameSimulationContext.boostedCard = log.header.boostedCard;
            gameSimulationContext.playerProfiles = log.header.players;

	        gameSimulationContext.InitializeSimulationContext(this, 2, 0, log.gameSeed, BattleCompleted, ShowPlayerEmote);

            gameSimulationContext.lockstepSimulation.ApplyHashContribution(this);

            gameSimulationContext.CreateCastlesAndTowers();
	        gameSimulationContext.CreateDestructibles();

            // One generator is shared by both bots, so both players' actions land in the same
            // per-turn command.
            CommandGenerator commandGenerator = new CommandGenerator { log = log, context = gameSimulationContext };

			// Each pass builds a BotLockstepSimulation from the current lockstep simulation and
			// stores it back on the context. The second one is therefore built around the first.
			for (int playerIndex = 0; playerIndex < 2; playerIndex++)
            {
                CommandForwarder commandForwarder = new CommandForwarder
                {
                    commandPlayerId = playerIndex,
                    commandGenerator = commandGenerator,
                    gameSimulationContext = gameSimulationContext
                };

                BotSmartyPants botSmartyPants = new BotSmartyPants(gameSimulationContext, commandForwarder);
                gameSimulationContext.lockstepSimulation = new BotLockstepSimulation(gameSimulationContext.lockstepSimulation, botSmartyPants);
            }

            GameSimulationManager siegeSimulationManager = gameSimulationContext.simulationManager as GameSimulationManager;

            RunGame(siegeSimulationManager, commandGenerator);

            lastSimulationFrame = (int)gameSimulationContext.lockstepSimulation.SimulationFrame;
            completionInfo = gameSimulationContext.GetCompletionInfo();
        }

	    /// <summary>
	    /// Turns a bot's decisions into GameActions for one player. Each action targets the current
	    /// simulation frame plus gameActionFrameOffset, is queued in the shared generator, and has
	    /// its mana cost recorded as pending under its id.
	    /// </summary>
	    private class CommandForwarder : ICommandForwarder
	    {
		    public int commandPlayerId { get; set; }

		    public GameSimulationContext gameSimulationContext;
		    public CommandGenerator commandGenerator;

		    private int actionId;

		    /// <summary>
		    /// Ids rise by 2 per action, starting at 2. Each forwarder has its own counter, so both
		    /// players issue the same sequence, and the mana manager always receives an id together
		    /// with a player id.
		    /// </summary>
		    public int GetNextActionId()
		    {
			    actionId += 2;
			    return actionId;
		    }

		    public void PlayerActionPlayCard(int cardIndex, Lockstep.Math.Vector2Fixed gameSpace)
		    {
			    // actionNumber is the card in the chosen hand slot at the moment the action is
			    // issued, not when it executes.
			    GameAction action = new GameAction { playerId = commandPlayerId, actionPositionX = gameSpace.X, actionPositionY = gameSpace.Y, targetSimulationFrame = (int)(gameSimulationContext.lockstepSimulation.SimulationFrame + gameSimulationContext.gameActionFrameOffset), actionId = GetNextActionId(), actionType = ActionType.PlayCard, actionNumber = gameSimulationContext.deckDealer.GetCardInSlot(commandPlayerId, cardIndex) };
			    commandGenerator.AddPlayerCommand(action);
			    gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, gameSimulationContext.cardFactory.GetCardManaCost(action.actionNumber, commandPlayerId), action.actionId);
		    }

		    public void PlayerActionPlayRune()
		    {
			    GameAction action = new GameAction { playerId = commandPlayerId, actionType = ActionType.PlayRune, targetSimulationFrame = (int)(gameSimulationContext.lockstepSimulation.SimulationFrame + gameSimulationContext.gameActionFrameOffset), actionId = GetNextActionId() };
			    commandGenerator.AddPlayerCommand(action);
			    // The rune's cost comes from the ruleset rule for the player's active deck rune,
			    // not from the card factory.
			    gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, gameSimulationContext.ruleset.GetRuneRule(gameSimulationContext.playerProfiles[commandPlayerId].ActiveDeck.RuneId).ManaCost, action.actionId);
		    }

		    public void PlayerActionSpawnUnit(int unitIndex)
		    {
			    // Spawning a unit is sent as a PlayCard action with its position fields left at
			    // their defaults.
			    GameAction action = new GameAction { playerId = commandPlayerId, targetSimulationFrame = (int)(gameSimulationContext.lockstepSimulation.SimulationFrame + gameSimulationContext.gameActionFrameOffset), actionId = GetNextActionId(), actionType = ActionType.PlayCard, actionNumber = gameSimulationContext.deckDealer.GetUnitInSlot(commandPlayerId, unitIndex) };
			    commandGenerator.AddPlayerCommand(action);
			    gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, gameSimulationContext.cardFactory.GetCardManaCost(action.actionNumber, commandPlayerId), action.actionId);
		    }
	    }

	    /// <summary>
	    /// Collects actions for the next lockstep turn. GetCommandForFrame hands out the batch and
	    /// starts a new one.
	    /// </summary>
	    private class CommandGenerator
	    {
		    public BattleLog log;
		    public GameSimulationContext context;

		    private ComboCommand currentCommand = new ComboCommand();

		    public void AddPlayerCommand(GameAction action)
		    {
			    currentCommand.gameActions.Add(action);
		    }

		    public LockstepCommand GetCommandForFrame()
		    {
			    // A new command is swapped in before returning, so actions added later go to the
			    // next turn, never to the one already handed out.
			    ComboCommand command = currentCommand;
			    currentCommand = new ComboCommand();

				// With both a log and a context set, as in bot games, every issued turn, empty or
				// not, is recorded under the context's current LockStepTurnID.
				if (log != null && context != null) // context is only used if we're recording AI vs AI games
				{
					log.lockstepFrameActions.Add(new BattleLog.LockstepFrameActions
					{
						lockstepFrameNumber = context.lockstepSimulation.LockStepTurnID,
						frameActions = command.gameActions
					});
				}

				return command;
		    }
	    }
	    /// <summary>
	    /// Folds the UTF-8 bytes of the match bracket, then those of the match GUID, into the
	    /// running FNV hash one byte at a time. A null bracket or GUID makes GetBytes throw.
	    /// </summary>
	    public ulong ContributeToHash(ulong hashValue)
	    {
		    //the replay bracket ID for hash logs
		    foreach (byte hashByte in Encoding.UTF8.GetBytes(log.header.matchBracket))
		    {
			    hashValue = Lockstep.Math.FNVIncrementalHash.CalculateIncrementalHash(hashByte, hashValue);
		    }

		    //the replay guid for hash logs
		    foreach (byte hashByte in Encoding.UTF8.GetBytes(log.header.matchGUID))
		    {
			    hashValue = Lockstep.Math.FNVIncrementalHash.CalculateIncrementalHash(hashByte, hashValue);
		    }

		    return hashValue;
	    }


		/// <summary>
		/// Callback given to the context; it only raises the flag that RunGame checks after each
		/// step.
		/// </summary>
		void BattleCompleted()
        {
            battleComplete = true;
        }

        /// <summary>
        /// Emotes have no effect in this run.
        /// </summary>
        void ShowPlayerEmote(int player, int emote)
        {

        }
    }
}
