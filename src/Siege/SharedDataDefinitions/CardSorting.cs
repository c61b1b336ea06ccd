namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Deck builder sort orders; Max ends the cycle.
    /// </summary>
    public enum CardSorting
    {
        Cost,
        Rarity,
        Max
    }
}
