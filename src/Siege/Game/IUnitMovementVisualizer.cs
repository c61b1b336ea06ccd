/*
 * Movement animation calls: idle, run, and knockback with direction, duration and speed.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public interface IUnitMovementVisualizer
    {
        void AnimateIdle();
        void AnimateRun();
        void ApplyVisualizerKnockback(Vector2Fixed direction, int knockbackDuration, int knockbackSpeed);
    }
}
