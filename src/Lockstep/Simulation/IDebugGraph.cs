namespace Dalvodor.Lockstep.Simulation
{
    /// <summary>
    /// A place to plot simulation values while debugging; the game itself draws none.
    /// </summary>
    public interface IDebugGraph
    {
    }
}
