namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Gold packs; ids start at 1 and the shop shows pack n in its slot n - 1.
    /// </summary>
    public enum GoldStoreItemId
    {
    }
}
