/*
 * The visual of one projectile, told of its launch, hit and removal.
 */
namespace Dalvodor.Siege.Game
{
    public interface IProjectileVisualizer
    {
        void ProjectileLaunched();
        void ApplyHitEffect();
        void DestroyVisualizer();
    }
}
