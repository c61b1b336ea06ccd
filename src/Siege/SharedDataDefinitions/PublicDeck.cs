namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// The deck a player takes into battle, as others see it: card levels, the rune and the boosts.
    /// </summary>
    public class PublicDeck
    {
        public PublicDeck()
        {
        }

        public PublicCard[] SpellCards { get; set; }
        public PublicCard[] TroopCards { get; set; }
        public int RuneId { get; set; }
        public int RuneLevel { get; set; }
        public bool SpellsBoosted { get; set; }
        public bool TroopsBoosted { get; set; }
    }
}
