/*
 * Records one named device event with a hashed device id, optional seconds, run number, build and
 * the attached user data.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class DeviceEvent
    {
        public DeviceEvent()
        {

        }

        public string DeviceIDHash { get; set; }
        public float? Seconds { get; set; }
        public int RunNumber { get; set; }
        public string EventName { get; set; }
        public string Build { get; set; }
        public UserData UserData { get; set; }
    }
}
