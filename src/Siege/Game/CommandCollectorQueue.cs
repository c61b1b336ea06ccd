using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Collects player input into a command to be sent over the network and played back at a specific
	/// point in the simulation.
	/// </summary>
	public class CommandCollectorQueue : ICommandQueue
	{
        /// <summary>
        /// Only set by Initialize, which has to run before any action method or GetCommandForFrame
        /// is used.
        /// </summary>
        private GameSimulationContext gameSimulationContext;

        /// <summary>
        /// The command that is currently, possibly being collected.
        /// </summary>
        private ComboCommand currentCommand;

        public CommandCollectorQueue()
        {
        }
        
        /// <summary>
        /// Id of the player who has queued up commands.
        /// </summary>
        public int commandPlayerId
        {
            get;
            private set;
        }

        public void Initialize(GameSimulationContext gameSimulationContext, int commandPlayerId)
        {
            this.gameSimulationContext = gameSimulationContext;
            this.commandPlayerId = commandPlayerId;

            this.currentCommand = new ComboCommand();
        }
        
        /// <summary>
        /// Will be called a little bit in advance of when this queue will be called upon to supply a
        /// command that gets processed. This way, the commands can be shipped off to the other players
        /// in advance.
        /// </summary>
        /// <returns>Command to process.</returns>
        public LockstepCommand GetCommandForFrame(ILockstepSimulation simulation)
        {
            // Swapping in a fresh command means each frame slot gets only the actions gathered
            // since the previous call. An empty command is still returned when nothing was queued.
            ComboCommand command = currentCommand;

            //Start a new command to be filled in for this slot in the lockstep simulation.
            currentCommand = new ComboCommand();

            return command;
        }


        //-------------------------
        // Actions
        //-------------------------

        public void PlayerActionSpawnUnit(int unitIndex)
        {
            if (!gameSimulationContext.gameRunning)
            {
                return;
            }

            // The slot index is turned into a unit id now, on the local hand, so the message
            // carries the id and not a slot that could change later.
            int unitId = gameSimulationContext.deckDealer.GetUnitInSlot(commandPlayerId, unitIndex);

            GameAction gameAction = new GameAction {
                playerId = commandPlayerId,
                actionType = ActionType.PlayCard,
                actionNumber = unitId,
                targetSimulationFrame = (int)(gameSimulationContext.lockstepSimulation.SimulationFrame + gameSimulationContext.gameActionFrameOffset)
            };

            // No actionId is set here, unlike the forwarders, so the id keeps its default value.
            this.currentCommand.gameActions.Add(gameAction);

            // Mana is recorded as pending at once so the local player can't spend it twice before
            // the action runs. Here the key is the target frame, not an action id.
            gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, gameSimulationContext.cardFactory.GetCardManaCost(gameAction.actionNumber, commandPlayerId), gameAction.targetSimulationFrame);
        }

        public void PlayerActionPlayCard(int cardIndex, Vector2Fixed gameSpace)
        {
            if (!gameSimulationContext.gameRunning)
            {
                return;
            }

            // The card id is read before the action is queued, so a later hand refill doesn't
            // change which card is sent.
            int cardIdentifier = gameSimulationContext.deckDealer.GetCardInSlot(commandPlayerId, cardIndex);

            GameAction gameAction = new GameAction
            {
                playerId = commandPlayerId,
                actionType = ActionType.PlayCard,
                actionNumber = cardIdentifier,
                actionPositionX = gameSpace.X,
                actionPositionY = gameSpace.Y,
                targetSimulationFrame = (int)(gameSimulationContext.lockstepSimulation.SimulationFrame + gameSimulationContext.gameActionFrameOffset)
            };

            currentCommand.gameActions.Add(gameAction);

            gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, gameSimulationContext.cardFactory.GetCardManaCost(gameAction.actionNumber, commandPlayerId), gameAction.targetSimulationFrame);
        }
	}
}
