/*
 * Accepts player actions and discards them, while still holding a player id and handing out action
 * ids.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Forwarder that eats all actions sent to it.
    /// </summary>
    public class NullCommandForwarder : ICommandForwarder
    {
        /// <summary>
        /// Seeded with the player index and stepped by two, so ids keep that index's parity.
        /// </summary>
        private int actionId;

        public NullCommandForwarder(GameSimulationContext gameSimulationContext, int playerIndex)
        {
            this.commandPlayerId = playerIndex;
            actionId = playerIndex;
        }

        public int commandPlayerId
        {
            get;
            private set;
        }

        public int GetNextActionId()
        {
            actionId += 2;
            return actionId;
        }

        /// <summary>
        /// Only the player id changes; actionId keeps its old value, so later ids follow the
        /// original index's parity.
        /// </summary>
        public void ChangePlayerIndex(int newPlayerIndex)
        {
            commandPlayerId = newPlayerIndex;
        }

        /// <summary>
        /// Each action method ignores its input: nothing is queued, sent or charged.
        /// </summary>
        public void PlayerActionPlayCard(int cardIndex, Vector2Fixed gameSpace)
        {
        }

        public void PlayerActionSpawnUnit(int unitIndex)
        {
        }

		public void PlayerActionPlayRune()
		{
		}
    }
}
