namespace Dalvodor.Siege.Game
{
    public interface IUnitAttack
    {
        Unit currentTarget { get; }
        bool retreating { get; set; }
        AttackPhase currentAttackPhase { get; }

        void Initialize(Unit unit);
        void Attack(Unit unit, long elapsedMilliseconds);
        /// <summary>
        /// Called by the TargetSearchLimiter with the result of a scheduled search (null when
        /// nothing was found).
        /// </summary>
        void TargetFound(Unit unit, int targetIndex, Unit targetUnit);
        void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit);
        void InterruptAttacks(Unit unit);
        void KilledEnemy(Unit unit, Unit enemyUnit);
        void UnitDied(Unit unit, Unit deadUnit);
        void HandleHealthChange(Unit unit);
    }
}
