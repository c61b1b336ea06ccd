namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A computer player; BotLockstepSimulation lets it think once per simulated frame.
    /// </summary>
    public interface IBot
    {
        void Think();
    }
}
