/*
 * Crafting kinds; this enum declares no named values.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum CraftingType
    {
    }
}
