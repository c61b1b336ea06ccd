/*
 * Receives log messages at three levels: plain, warning and error.
 */
namespace Dalvodor.Lockstep.Simulation
{
    public interface ILog
    {
        void Log(string message);
        void LogWarning(string warningMessage);
        void LogError(string errorMessage);
    }
}
