/*
 * Describes a device by type, model and OS, with system and graphics memory as integers.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class DeviceDetails
    {
        public DeviceDetails()
        {

        }
        
        public string Type { get; set; }
        public string Model { get; set; }
        public string OS { get; set; }
        public int SystemMem { get; set; }
        public int GraphicsMem { get; set; }
    }
}
