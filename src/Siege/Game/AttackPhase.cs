namespace Dalvodor.Siege.Game
{
    public enum AttackPhase
    {
        NoState,
        NotAttacking,
        StartTargetSearch,
        WaitingForTarget,
        ApproachingTarget,
        StartingAttack,
        FinishingAttack
    }
}
