namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Card type; zero marks a card that cannot be used.
    /// </summary>
    public enum CardType
    {
        Unknown = 0,
        Spell,
        Troop,
        Universal,
        Unplayable,
        Any
    }
}
