/*
 * Lists the named attack stages; this enum defines no order or transitions between them.
 */
namespace Dalvodor.Siege.Game
{
    public enum AttackPhase
    {
        StartTargetSearch,
        NoState,
        NotAttacking,
        WaitingForTarget,
        ApproachingTarget,
        StartingAttack,
        FinishingAttack
    }
}
