using Dalvodor.Lockstep.Math;

namespace Dalvodor.Lockstep.Avoidance
{
    /// <summary>
    /// An ORCA half-plane of velocities: the permitted side is left of the line through point
    /// along direction. direction has length 1000.
    /// </summary>
    public struct Line
    {
        public Vector2Fixed point;
        public Vector2Fixed direction;
    }
}
