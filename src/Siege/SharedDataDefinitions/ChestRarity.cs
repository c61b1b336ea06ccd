namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Chest ids that the tutorial checks.
    /// </summary>
    public enum ChestRarity
    {
        Free = 1,
        Medium = 2
    }
}
