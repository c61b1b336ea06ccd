namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Card rarity. The order is the one the universal cards follow (ids 91 to 95); RarityPriority gives the drop order.
    /// </summary>
    public enum Rarity
    {
        Common,
        Uncommon,
        Titan,
        Rare,
        Heroic
    }
}
