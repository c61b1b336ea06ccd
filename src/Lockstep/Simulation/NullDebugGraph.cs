/*
 * Implements IDebugGraph with an empty body, adding no state or behaviour.
 */
namespace Dalvodor.Lockstep.Simulation
{
    public class NullDebugGraph : IDebugGraph
    {
    }
}
