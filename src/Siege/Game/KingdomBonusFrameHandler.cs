/*
 * Base class for timed kingdom bonuses, run as a lockstep frame handler. FrameEnd counts
 * remainingBonusTimeMs down by one frame length, and at zero it calls OnKingdomBonusEnd and
 * unregisters the handler. Subclasses supply three hooks: OnFrameBegin for each active frame,
 * OnUnitSpawn for each unit and OnKingdomBonusEnd to undo the effect. The frame and spawn entry
 * points do nothing once the time reaches zero.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    using ILockstepFrameHandler = Dalvodor.Lockstep.Simulation.ILockstepFrameHandler;
    using ILockstepSimulant = Dalvodor.Lockstep.Simulation.ILockstepSimulant;
    using KingdomId = Dalvodor.Siege.SharedDataDefinitions.KingdomId;
    using KingdomRule = Dalvodor.Siege.SharedDataDefinitions.KingdomRule;
    using SimulationContext = Dalvodor.Lockstep.Simulation.SimulationContext;

    public abstract class KingdomBonusFrameHandler : ILockstepFrameHandler
    {
        protected GameSimulationContext context;
        protected KingdomRule kingdomRule;
        protected int playerIndex;

        public int remainingBonusTimeMs { get; private set; }

        /// <summary>
        /// context is set before AddToSimulation because that method registers through the stored
        /// field, not its argument. kingdomRule is loaded here, so subclasses call base.Initialize
        /// before reading its Stats.
        /// </summary>
        public virtual void Initialize(GameSimulationContext context, KingdomId kingdomId, int playerIndex)
        {
            this.context = context;
            this.playerIndex = playerIndex;
            AddToSimulation(context);
            kingdomRule = context.ruleset.GetKingdomRule(kingdomId);
            remainingBonusTimeMs = context.ruleset.MatchRuleset.StartGameEndTime;
        }

        public void AddToSimulation(SimulationContext simulationContext)
        {
            context.lockstepSimulation.AddFrameHandler(this);
        }

        /// <summary>
        /// The effect is undone only if it is still running, so a second call does not undo it
        /// twice. The handler stays registered, but FrameBegin and FrameEnd return at once when the
        /// time is zero.
        /// </summary>
        public void CancelKingdomBonusForTutorial()
        {
            if (remainingBonusTimeMs > 0)
            {
                OnKingdomBonusEnd();
            }
            remainingBonusTimeMs = 0;
        }

        public void FrameBegin()
        {
            if (remainingBonusTimeMs <= 0)
            {
                return;
            }
            OnFrameBegin();
        }

        public void FrameEnd()
        {
            if (remainingBonusTimeMs <= 0)
            {
                return;
            }
            // With a start time of 1000 ms the bonus ends after 20 frames. A time not divisible by
            // 50 overshoots, for example 30 becomes -20, and is set back to 0 so that
            // ExtendKingdomBonus adds to 0 rather than to a negative remainder.
            remainingBonusTimeMs -= GameConstants.GameFrameTurnLength;
            if (remainingBonusTimeMs <= 0)
            {
                OnKingdomBonusEnd();
                context.lockstepSimulation.RemoveFrameHandler(this);
                remainingBonusTimeMs = 0;
            }
        }

        public void TryAddBonusToUnit(Unit unit)
        {
            if (remainingBonusTimeMs > 0)
            {
                OnUnitSpawn(unit);
            }
        }

        public void ExtendKingdomBonus(int extraTimeMilliseconds)
        {
            // After expiry the effect has been undone, so it is reapplied to every existing unit
            // of this player and the handler is registered again. While the bonus is running, only
            // the time grows.
            if (remainingBonusTimeMs <= 0)
            {
                context.lockstepSimulation.Process(simulant =>
                {
                    Unit unit = simulant as Unit;
                    if (unit != null && unit.unitStatsModifier.unitStats.playerIndex == playerIndex)
                    {
                        OnUnitSpawn(unit);
                    }
                });
                context.lockstepSimulation.AddFrameHandler(this);
            }
            remainingBonusTimeMs += extraTimeMilliseconds;
        }

        public abstract void OnFrameBegin();

        public abstract void OnKingdomBonusEnd();

        public abstract void OnUnitSpawn(Unit unit);
    }
}
