/*
 * Pairs a card id with its level; both start at zero.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class PublicCard
    {
        public PublicCard()
        {
        }

        public int CardId { get; set; }
        public int Level { get; set; }
    }
}
