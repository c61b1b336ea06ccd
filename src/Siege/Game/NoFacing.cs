/*
 * A facing strategy that never turns the unit: Initialize passes zero to SetFacingParameters, and
 * DoFacing ignores every input.
 */
#pragma warning restore 168
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Unit;
using Dalvodor.Siege.Game;


namespace Dalvodor.Siege.Game
{
	public class NoFacing : IUnitFacing
	{
		public NoFacing() { }
		
		public void Initialize (Unit unit)
		{
			unit.SetFacingParameters(0);
		}
		
		public void DoFacing (Unit unit, long elapsedMilliseconds, GameUnit.SeekBehaviors seekBehavior, Vector2Fixed velocity)
		{ }
	}
}
