namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Data of one row of a virtual list; the list lays the row out at EntryHeight.
    /// </summary>
    public class VirtualEntryData
    {
        public float EntryHeight;
    }
}
