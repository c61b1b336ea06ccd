namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Sent to the server by name.
    /// </summary>
    public enum ClanLocationType
    {
    }
}
