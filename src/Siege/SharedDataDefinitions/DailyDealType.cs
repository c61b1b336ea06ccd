/*
 * Kinds of goods a daily deal can offer.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum DailyDealType
    {
        CardOfTheDay,
        Chest,
        Dust,
        Gems,
        Gold,
        MysteryCard,
        RandomCard,
        Runes,
        UniversalCard
    }
}
