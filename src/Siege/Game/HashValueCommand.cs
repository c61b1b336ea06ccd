using Dalvodor.Lockstep.Simulation;
using System;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// This command carries no data and Process does nothing. Only its type matters.
	/// </summary>
	[Serializable]
	public class HashValueCommand : LockstepCommand
	{
		public HashValueCommand ()
		{
		}

		public override void Process (SimulationContext simulationContext)
		{
		}
	}
}
