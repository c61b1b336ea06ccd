/*
 * Holds three URL strings: the API, status and news addresses.
 */
namespace Dalvodor.Siege.Game
{
    public class ServerPaths
    {
        public string APIUrl { get; set; }
        public string statusUrl { get; set; }
        public string newsUrl { get; set; }
    }
}
