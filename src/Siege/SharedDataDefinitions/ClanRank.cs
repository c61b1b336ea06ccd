namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Clan ranks, lowest first.
    /// </summary>
    public enum ClanRank
    {
        Member,
        Veteran,
        Moderator,
        Clanmaster
    }
}
