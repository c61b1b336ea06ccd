using System;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Wraps one GameAction for the confirm request. Process is empty here.
    /// </summary>
    [Serializable]
    public class PlayerActionCommand : LockstepCommand
    {
        /// <summary>
        /// The game action that defines this command.
        /// </summary>
        public GameAction gameAction;

        public override void Process(Dalvodor.Lockstep.Simulation.SimulationContext simulationContext)
        {
        }
    }
}
