namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Where a card may be played.
    /// </summary>
    public enum CardBounds
    {
        Anywhere,
        Everywhere,
        Untargeted,
        TowerLimited,
        GroundLimited,
        AirLimited,
        CapturePoint,
        FarthestCapturePoint,
        Bunker
    }
}
