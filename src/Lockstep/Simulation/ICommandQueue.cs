namespace Dalvodor.Lockstep.Simulation
{
    /// <summary>
    /// Supplies the command that closes each lockstep turn.
    /// </summary>
    public interface ICommandQueue
    {
        LockstepCommand GetCommandForFrame(ILockstepSimulation simulation);
    }
}
