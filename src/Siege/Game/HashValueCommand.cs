using Dalvodor.Lockstep.Simulation;
using System;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Carries the frame hash at the end of a lockstep turn so peers can compare them; Process
	/// does nothing.
	/// </summary>
	[Serializable]
	public class HashValueCommand : LockstepCommand
	{
		public ulong simulationHashValue;

		public HashValueCommand ()
		{
		}

		public override void Process (SimulationContext simulationContext)
		{
		}
	}
}
