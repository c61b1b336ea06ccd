/*
 * Result of asking to join a clan: accepted, clan full, or tier too low.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum JoinClanRequestResult
    {
        Okay,
        ClanFull,
        NotMinimumTier
    }
}
