/*
 * Timing settings for a simulation manager; the side-by-side manager reads GameFrameTurnLength,
 * GameFramesPerLockstepTurn and GameFramesPerSecond.
 */
namespace Dalvodor.Lockstep.Simulation
{
    public class SimulationManagerParameters
    {
        public int LockstepTurnLength;
        public int GameFrameTurnLength;
        public int GameFramesPerLockstepTurn;
        public int LockstepsPerSecond;
        public int GameFramesPerSecond;
        public bool adjustFrameRate;
    }
}
