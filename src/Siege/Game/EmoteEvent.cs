namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Moments of a battle a bot may answer with an emote.
    /// </summary>
    public enum EmoteEvent
    {
        MatchBegin,
        MatchEnd,
        LostOwnTower,
        DestroyedEnemyTower,
        EmoteReceived
    }
}
