/*
 * Makes the visual for a projectile from its unit's identifier.
 */
namespace Dalvodor.Siege.Game
{
    public interface IProjectileVisualizerFactory
    {
        IProjectileVisualizer CreateVisualizer(int unitIdentifier, Projectile projectile);
    }
}
