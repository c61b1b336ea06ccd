namespace Dalvodor.Lockstep.Simulation
{
    /// <summary>
    /// Runs at the start of a frame, before the simulants update, and at its end, after them.
    /// </summary>
    public interface ILockstepFrameHandler
    {
        void FrameBegin();
        void FrameEnd();
    }
}
