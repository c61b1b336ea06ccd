namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// How a bot aims a spell; a card without a style (0) is aimed at the best target to hurt.
    /// </summary>
    public enum CardStyle
    {
        Buff = 1,
        BuffBuilding,
        BuildingSafe,
        Titan,
        EnhanceSafeCapturePoint,
        EnhanceWeakCapturePoint,
        Assist,
        BuffEngaged,
        BuffBunker,
        Heal,
        BuildingDefend,
        BuildingAttack
    }
}
