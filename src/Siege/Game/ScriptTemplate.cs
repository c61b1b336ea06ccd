using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Trigonometric;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using FixedPoints;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Empty class with no members.
	/// </summary>
	public class ScriptTemplate
	{

	}
}
