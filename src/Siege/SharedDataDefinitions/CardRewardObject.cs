namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// One card grant inside a chest reward.
    /// </summary>
    public class CardRewardObject
    {
        public int CardId { get; set; }
        public Rarity Rarity { get; set; }
        public int Quantity { get; set; }
        public bool NewCard { get; set; } // Not stored in the database but used when delivering rewards
    }
}
