/*
 * Runs whatever happens when the given unit dies.
 */
namespace Dalvodor.Siege.Game
{
    public interface IUnitDeath
    {
        void HandleDeath(Unit unit);
    }
}
