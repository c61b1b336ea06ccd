/*
 * Queues game actions and runs them from the lockstep frame loop. Initialize registers the
 * executor as a frame handler, and AddGameAction appends to a pending list. At the end of each
 * frame, every action whose target frame has arrived is dispatched by type and removed from the
 * list.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class GameActionExecutor : ILockstepFrameHandler
	{
		private GameSimulationContext gameSimulationContext;
		private List<GameAction> gameActionList = new List<GameAction>();

		public GameActionExecutor()
		{
		}

		public void Initialize(GameSimulationContext gameSimulationContext)
		{
			this.gameSimulationContext = gameSimulationContext;
			gameSimulationContext.lockstepSimulation.AddFrameHandler(this);
		}

		public void AddGameAction(GameAction action)
		{
			gameActionList.Add(action);
		}

		public void FrameBegin()
		{
		}

		public void FrameEnd()
		{
			for (int a = 0; a < gameActionList.Count; a++)
			{
				GameAction action = gameActionList[a];
				// An action whose target frame has already passed still runs on this frame, after
				// the warning below. An action for a future frame stays queued.
				if (action.targetSimulationFrame <= gameSimulationContext.lockstepSimulation.SimulationFrame)
				{
					if (action.targetSimulationFrame != gameSimulationContext.lockstepSimulation.SimulationFrame)
					{
						gameSimulationContext.log.LogWarning(string.Format("Game Action scheduled for simulation frame {0}, but executed on simulation frame {1}", action.targetSimulationFrame, gameSimulationContext.lockstepSimulation.SimulationFrame));
					}

					ExecuteAction(action);

					gameActionList.RemoveAt(a);
					// RemoveAt shifts the next element into this slot, so stepping the index back
					// keeps it from being skipped. List order is kept, so due actions run in the
					// order they were added.
					a--;
				}
			}
		}

		private void ExecuteAction(GameAction action)
		{
			switch (action.actionType)
			{
				case ActionType.PlayCard:
					gameSimulationContext.cardFactory.PlayCard(action.actionNumber, action.playerId, new Lockstep.Math.Vector2Fixed(action.actionPositionX, action.actionPositionY));
					// The mana manager is told which action id ran. This matches the pending spend
					// recorded under the same player and id when the action was issued.
					gameSimulationContext.manaManager.ActionExecuted(action.playerId, action.actionId);
					break;

				case ActionType.PlayEmote:
					gameSimulationContext.ShowPlayerEmote(action.playerId, action.actionNumber);
					break;

				case ActionType.PlayRune:
					gameSimulationContext.runeFactory.PlayRune(action.playerId);
					gameSimulationContext.manaManager.ActionExecuted(action.playerId, action.actionId);
					break;

				case ActionType.SetBoostedCard:
					// No longer used here, set prior to initializing 
					break;
			}
		}
	}
}
