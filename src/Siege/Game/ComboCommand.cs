/*
 * Serializable lockstep command that carries a batch of game actions; processing it queues each
 * one, in list order, on the simulation's game action executor.
 */
using System;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.Game;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    [Serializable]
    public class ComboCommand : LockstepCommand {

        public List<GameAction> gameActions = new List<GameAction>();

        public override void Process(Dalvodor.Lockstep.Simulation.SimulationContext simulationContext)
        {
            // The context must be a GameSimulationContext, or the cast yields null and any
            // nonempty list throws.
            GameSimulationContext gameSimulationContext = simulationContext as GameSimulationContext;

            for (int i = 0; i < gameActions.Count; i++)
            {
                gameSimulationContext.gameActionExecutor.AddGameAction(gameActions[i]);
            }

        }
	
    }
}
