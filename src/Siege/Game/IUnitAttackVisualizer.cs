/*
 * The visual side of a unit's attacks: start, hit, interruption and kill.
 */
namespace Dalvodor.Siege.Game
{
    public interface IUnitAttackVisualizer
    {
        void AttackStarted(int attackIndex, IUnitVisualizer otherUnit);
        void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit);
        void AttackInterrupted(int attackIndex);
        void AttackKilledEnemy(IUnitVisualizer otherUnit);
    }
}
