namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Sent to the server as its int value.
    /// </summary>
    public enum LeaderboardView
    {
        Friends,
        Players,
        Clans
    }
}
