namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Rune ranks in unlock order: a rank may require the one before it.
    /// </summary>
    public enum RuneRank
    {
        Clan,
        Grey
    }
}
