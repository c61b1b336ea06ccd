/*
 * A unit's facing: Initialize binds it, then DoFacing updates it from elapsed milliseconds and
 * velocity.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
    public interface IUnitFacing
    {
        void Initialize(Unit unit);
        void DoFacing(Unit unit, long elapsedMilliseconds, GameUnit.SeekBehaviors seekBehavior, Vector2Fixed velocity);
    }
}
