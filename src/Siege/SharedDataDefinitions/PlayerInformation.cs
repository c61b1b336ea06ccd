namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Where the player plays from; the leaderboards filter by these codes.
    /// </summary>
    public class PlayerInformation
    {
        public PlayerInformation()
        {
        }

        public string CountryCode { get; set; }
        public string ContinentCode { get; set; }
    }
}
