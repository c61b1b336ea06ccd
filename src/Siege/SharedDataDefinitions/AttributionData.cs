/*
 * Attribution record that declares no fields; its constructor does nothing.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class AttributionData
    {
        public AttributionData()
        {
        }
    }
}
