namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Gem packs; the value indexes the shop's gem items.
    /// </summary>
    public enum GemId
    {
        Tiny,
        Package6
    }
}
