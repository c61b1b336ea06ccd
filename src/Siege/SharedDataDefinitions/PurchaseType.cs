/*
 * Lists five purchase kinds; Free, the first, is the default value.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum PurchaseType
    {
        Free,
        AdFree,
        Gold,
        Gems,
        SKU
    }
}
