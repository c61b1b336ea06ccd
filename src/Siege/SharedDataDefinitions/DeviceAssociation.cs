/*
 * Describes a device by its model, platform name and OS version strings.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class DeviceAssociation
    {
        public DeviceAssociation()
        {

        }
        public string DeviceModel { get; set; }
        public string PlatformName { get; set; }
        public string OSVersion { get; set; }
    }
}
