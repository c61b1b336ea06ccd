using Dalvodor.Lockstep.Math;

namespace Dalvodor.Lockstep.SpatialSystem
{
    /// <summary>
    /// A circle the spatial partition can find: a simulant of the lockstep simulation that has a
    /// position, a radius and object flags.
    /// </summary>
    public interface ISpatialObject
    {
        Vector2Fixed spPosition { get; }
        long spRadius { get; }
        int objectFlags { get; }
    }
}
