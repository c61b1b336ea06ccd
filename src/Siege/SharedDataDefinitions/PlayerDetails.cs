/*
 * Carries only a player's public profile id, used as UserData.Player.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class PlayerDetails
    {
        public PlayerDetails()
        {

        }
        
        public string PublicProfileID { get; set; }
	}
}
