/*
 * Bundles device and player details for a DeviceEvent; both start out null.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class UserData
    {
        public UserData()
        {

        }
        
        public DeviceDetails Device { get; set; }
        public PlayerDetails Player { get; set; }
    }
}
