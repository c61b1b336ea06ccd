/*
 * Declares an empty class with no members in the game namespace, importing the lockstep and shared
 * data namespaces.
 */
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public class ScriptTemplate
	{

	}
}
