/*
 * Turns local player input into game actions and sends each one to the other players for
 * confirmation instead of applying it. Initialize must run before any action method, since it
 * supplies the context and player id and seeds the id counter. Each action checks that the game is
 * running and builds a GameAction for gameActionFrameOffset frames ahead. It then wraps the action
 * in a PlayerActionCommand tagged with the current lockstep turn id, asks the network messenger to
 * confirm it, and records its mana cost as pending under its action id.
 */
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class RelayCommandForwarder : ICommandForwarder
    {
        /// <summary>
        /// Both fields stay unset until Initialize, so an action method called earlier dereferences
        /// a null context.
        /// </summary>
        private GameSimulationContext gameSimulationContext;
        private int actionId;

        public RelayCommandForwarder()
        {
        }

        public int commandPlayerId
        {
            get;
            private set;
        }

        public int GetNextActionId()
        {
            // Ids grow by two from the seed: player 0 sends 2, 4, 6 and player 1 sends 3, 5, 7.
            actionId += 2;
            return actionId;
        }

        public void Initialize(GameSimulationContext gameSimulationContext, int commandPlayerId)
        {
            this.gameSimulationContext = gameSimulationContext;
            this.commandPlayerId = commandPlayerId;
            // Seeding with the player index keeps each player's ids on their own parity.
            this.actionId = commandPlayerId;
        }


        //----------------------------
        // Actions
        //----------------------------

        public void PlayerActionSpawnUnit(int unitIndex)
        {
            // Input that arrives while the game isn't running is neither sent nor charged mana.
            if (!gameSimulationContext.gameRunning)
            {
                return;
            }

            // unitIndex picks one of the four unit slots; the unit id goes out as a PlayCard
            // action with no position.
            int unitId = gameSimulationContext.deckDealer.GetUnitInSlot(commandPlayerId, unitIndex);

            GameAction gameAction = new GameAction
            {
                playerId = commandPlayerId,
                actionType = ActionType.PlayCard,
                actionNumber = unitId,
                targetSimulationFrame = (int)(gameSimulationContext.lockstepSimulation.SimulationFrame + gameSimulationContext.gameActionFrameOffset),
                actionId = GetNextActionId()
            };

            //Actions aren't processed in this implementation of the forwarder, remember that they are commands that must go to the other players for confirmation
            gameSimulationContext.networkMessenger.AskPlayersToConfirmCommand(gameSimulationContext.lockstepSimulation.LockStepTurnID,
                                                                new PlayerActionCommand { gameAction = gameAction });

            // Pending mana is recorded locally once the confirmation request has been made.
            gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, gameSimulationContext.cardFactory.GetCardManaCost(gameAction.actionNumber, commandPlayerId), gameAction.actionId);
        }

        public void PlayerActionPlayCard(int cardIndex, Vector2Fixed gameSpace)
        {
            if (!gameSimulationContext.gameRunning)
            {
                return;
            }

            // cardIndex picks one of the three hand slots; the card id in that slot is sent, not
            // the slot.
            int cardIdentifier = gameSimulationContext.deckDealer.GetCardInSlot(commandPlayerId, cardIndex);

            GameAction gameAction = new GameAction
            {
                playerId = commandPlayerId,
                actionType = ActionType.PlayCard,
                actionNumber = cardIdentifier,
                actionPositionX = gameSpace.X,
                actionPositionY = gameSpace.Y,
                targetSimulationFrame = (int)(gameSimulationContext.lockstepSimulation.SimulationFrame + gameSimulationContext.gameActionFrameOffset),
                actionId = GetNextActionId()
            };
            
            // The command is tied to the current lockstep turn id, while the action carries its
            // own target frame.
            gameSimulationContext.networkMessenger.AskPlayersToConfirmCommand(gameSimulationContext.lockstepSimulation.LockStepTurnID,
                                                    new PlayerActionCommand { gameAction = gameAction });
            
            gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, gameSimulationContext.cardFactory.GetCardManaCost(gameAction.actionNumber, commandPlayerId), gameAction.actionId);
        }


		public void PlayerActionPlayRune()
		{
            if (!gameSimulationContext.gameRunning)
            {
                return;
            }
            
			GameAction gameAction = new GameAction
			{
				playerId = commandPlayerId,
				actionType = ActionType.PlayRune,
				targetSimulationFrame = (int)(gameSimulationContext.lockstepSimulation.SimulationFrame + gameSimulationContext.gameActionFrameOffset),
				actionId = GetNextActionId()
			};
			
			//Actions aren't processed in this implementation of the forwarder, remember that they are commands that must go to the other players for confirmation
			gameSimulationContext.networkMessenger.AskPlayersToConfirmCommand(gameSimulationContext.lockstepSimulation.LockStepTurnID,
				new PlayerActionCommand { gameAction = gameAction });

            // The rune's cost is looked up in the ruleset by the active deck's RuneId.
            gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, gameSimulationContext.ruleset.GetRuneRule(gameSimulationContext.playerProfiles[commandPlayerId].ActiveDeck.RuneId).ManaCost, gameAction.actionId);
		}
    }
}
