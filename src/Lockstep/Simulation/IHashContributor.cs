namespace Dalvodor.Lockstep.Simulation
{
    /// <summary>
    /// Folds its state into the simulation hash that peers compare to detect a desync.
    /// </summary>
    public interface IHashContributor
    {
        ulong ContributeToHash(ulong hashValue);
    }
}
