namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Rarity in rising order of scarcity; the chest maths indexes arrays by it.
    /// </summary>
    public enum RarityPriority
    {
        Common,
        Uncommon,
        Rare,
        Titan,
        Heroic
    }
}
