/*
 * Wraps another lockstep simulation so that a bot thinks in step with it. SimulateOneFrame
 * advances the wrapped simulation and then calls the bot's Think, so the bot reacts to the state
 * after the frame just simulated. Every other property and method forwards unchanged to the
 * wrapped instance, which keeps frame counting, simulants, frame handlers and hashing in one
 * place.
 */
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
    public class BotLockstepSimulation : ILockstepSimulation
    {
        private ILockstepSimulation wrappedSimulation;
        private IBot bot;
        
        /// <summary>
        /// Both references are stored as given; the wrapped simulation keeps all simulation state.
        /// </summary>
        public BotLockstepSimulation(ILockstepSimulation lockstepSimulation, IBot bot)
        {
            this.bot = bot;
            wrappedSimulation = lockstepSimulation;
        }
        
        public int SimulationFramesPerSecond
        {
            get => wrappedSimulation.SimulationFramesPerSecond;
            set => wrappedSimulation.SimulationFramesPerSecond = value;
        }
        
        public int NumberOfPlayers { get => wrappedSimulation.NumberOfPlayers; set => wrappedSimulation.NumberOfPlayers = value; }
        public int LockStepTurnID { get => wrappedSimulation.LockStepTurnID; set => wrappedSimulation.LockStepTurnID = value; }
        public long SimulationFrame => wrappedSimulation.SimulationFrame;
        public ulong frameHashValue => wrappedSimulation.frameHashValue;

        /// <summary>
        /// The order matters: thinking before the step would have the bot decide on the previous
        /// frame's state.
        /// </summary>
        public void SimulateOneFrame()
        {
            wrappedSimulation.SimulateOneFrame();
            bot.Think();
        }
        public void AddSimulant(ILockstepSimulant sim)
        {
            wrappedSimulation.AddSimulant(sim);
        }
        public void RemoveSimulant(ILockstepSimulant sim)
        {
            wrappedSimulation.RemoveSimulant(sim);
        }
        public void AddFrameHandler(ILockstepFrameHandler frameHandler)
        {
            wrappedSimulation.AddFrameHandler(frameHandler);
        }
        public void RemoveFrameHandler(ILockstepFrameHandler frameHandler)
        {
            wrappedSimulation.RemoveFrameHandler(frameHandler);
        }
        public void Process(System.Action<ILockstepSimulant> a)
        {
            wrappedSimulation.Process(a);
        }
        public void ApplyHashContribution(IHashContributor hashContributor)
        {
            wrappedSimulation.ApplyHashContribution(hashContributor);
        }
        public void AddHashContributor(IHashContributor hashContributor)
        {
            wrappedSimulation.AddHashContributor(hashContributor);
        }
        public void RemoveHashContributor(IHashContributor hashContributor)
        {
            wrappedSimulation.RemoveHashContributor(hashContributor);
        }
        public bool SimulantPendingRemoval(ILockstepSimulant sim)
        {
            return wrappedSimulation.SimulantPendingRemoval(sim);
        }
    }
}
