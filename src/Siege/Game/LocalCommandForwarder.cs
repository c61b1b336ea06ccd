/*
 * Turns local player input into game actions and hands them straight to a MergedCommandQueue
 * instead of the network. Each action method checks that the game is running, builds a GameAction
 * aimed gameActionFrameOffset frames past the current simulation frame, tags it with an id from
 * GetNextActionId, queues it, and records its mana cost as pending under that id.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class LocalCommandForwarder : ICommandForwarder
    {
        private GameSimulationContext gameSimulationContext;

        private MergedCommandQueue mergedQueue;

        /// <summary>
        /// Seeded with the player index, so this forwarder's ids keep that index's parity.
        /// </summary>
        private int actionId;

        public LocalCommandForwarder(GameSimulationContext gameSimulationContext, int playerIndex, MergedCommandQueue mergedQueue)
        {
            this.commandPlayerId = playerIndex;
            this.gameSimulationContext = gameSimulationContext;
            this.mergedQueue = mergedQueue;
            this.actionId = playerIndex;
        }

        public int commandPlayerId
        {
            get;
            private set;
        }

        /// <summary>
        /// Adds two before returning, so player 0 gets 2, 4, 6 and player 1 gets 3, 5, 7.
        /// </summary>
        public int GetNextActionId()
        {
            actionId += 2;
            return actionId;
        }


        //------------------------------------------
        // Actions
        //------------------------------------------

        public void PlayerActionPlayCard(int cardIndex, Vector2Fixed gameSpace)
        {
            // Input that arrives while the game isn't running is dropped, with nothing queued or
            // charged.
            if (!gameSimulationContext.gameRunning)
            {
                return;
            }

            // cardIndex picks a hand slot, 0 to 2 in DeckDealer; the action carries the card id
            // found there, not the slot.
            int cardIdentifier = gameSimulationContext.deckDealer.GetCardInSlot(commandPlayerId, cardIndex);

            // Frame 100 with an offset of 5 targets frame 105; the int cast truncates the sum.
            GameAction gameAction = new GameAction
            {
                playerId = this.commandPlayerId,
                actionPositionX = gameSpace.X,
                actionPositionY = gameSpace.Y,
                targetSimulationFrame = (int)(gameSimulationContext.lockstepSimulation.SimulationFrame + gameSimulationContext.gameActionFrameOffset),
                actionId = GetNextActionId(),
                actionType = ActionType.PlayCard,
                actionNumber = cardIdentifier                
            };

            mergedQueue.AddPlayerCommand(gameAction);

            // Pending mana is keyed by the action id and uses this card's cost for this player.
            gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, gameSimulationContext.cardFactory.GetCardManaCost(gameAction.actionNumber, commandPlayerId), gameAction.actionId);

        }

        public void PlayerActionSpawnUnit(int unitIndex)
        {
            if (!gameSimulationContext.gameRunning)
            {
                return;
            }

            // unitIndex picks one of four unit slots; the unit id is sent as a PlayCard action
            // with no position.
            int unitId = gameSimulationContext.deckDealer.GetUnitInSlot(commandPlayerId, unitIndex);

            GameAction gameAction = new GameAction
            {
                playerId = commandPlayerId,
                targetSimulationFrame = (int)(gameSimulationContext.lockstepSimulation.SimulationFrame + gameSimulationContext.gameActionFrameOffset),
                actionId = GetNextActionId(),
                actionType = ActionType.PlayCard,
                actionNumber = unitId
            };

            mergedQueue.AddPlayerCommand(gameAction);

            gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, gameSimulationContext.cardFactory.GetCardManaCost(gameAction.actionNumber, commandPlayerId), gameAction.actionId);
        }

		public void PlayerActionPlayRune()
		{
            if (!gameSimulationContext.gameRunning)
            {
                return;
            }
            
			// A rune needs no slot or position; its cost is the rune rule of the player's active
			// deck.
			GameAction gameAction = new GameAction
			{
				playerId = commandPlayerId,
				actionType = ActionType.PlayRune,
				targetSimulationFrame = (int)(gameSimulationContext.lockstepSimulation.SimulationFrame + gameSimulationContext.gameActionFrameOffset),
				actionId = GetNextActionId()
			};
			
			mergedQueue.AddPlayerCommand(gameAction);

            gameSimulationContext.manaManager.RecordPendingSpentMana(commandPlayerId, gameSimulationContext.ruleset.GetRuneRule(gameSimulationContext.playerProfiles[commandPlayerId].ActiveDeck.RuneId).ManaCost, gameAction.actionId);
        }
    }
}
