/*
 * Collects player game actions into one ComboCommand and hands out the whole batch once per
 * lockstep frame, starting a fresh batch each time. Every action added between two
 * GetCommandForFrame calls therefore lands in exactly one frame's command.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.Game;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Game
{
    public class MergedCommandQueue : ICommandQueue
    {
        ComboCommand currentCommand = new ComboCommand();

        public void AddPlayerCommand(GameAction action)
        {
            currentCommand.gameActions.Add(action);
        }
        
        public LockstepCommand GetCommandForFrame(ILockstepSimulation simulation)
        {
            // The batch is returned as it is, even when empty, and is replaced before any further
            // AddPlayerCommand can reach it.
            ComboCommand newCommand = currentCommand;
            currentCommand = new ComboCommand();
            return newCommand;
        }
    }
}
