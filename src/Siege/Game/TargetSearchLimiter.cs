using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Spreads target searches over frames: at the start of each frame it runs at most
    /// GameConstants.targetSearchesPerFrame of the searches asked for, and at most
    /// optionalTargetSearchesPerFrame optional ones (a unit that has a target looking for a
    /// better one); the rest wait, in the order asked, for later frames. Each result, null when
    /// nothing was found, goes back through the unit's attack.
    /// </summary>
    public class TargetSearchLimiter : ILockstepFrameHandler
    {
        private struct TargetSearch
        {
            public Unit unit;
            public int targetIndex;
        }

        private readonly Queue<TargetSearch> targetSearches = new Queue<TargetSearch>();
        private readonly Queue<TargetSearch> optionalTargetSearches = new Queue<TargetSearch>();

        public void Initialize(GameSimulationContext gameSimulationContext)
        {
            gameSimulationContext.lockstepSimulation.AddFrameHandler(this);
        }

        public void ScheduleTargetSearch(Unit unit, int targetIndex = 0)
        {
            targetSearches.Enqueue(new TargetSearch { unit = unit, targetIndex = targetIndex });
        }

        public void ScheduleOptionalTargetSearch(Unit unit, int targetIndex = 0)
        {
            optionalTargetSearches.Enqueue(new TargetSearch { unit = unit, targetIndex = targetIndex });
        }

        public void FrameBegin()
        {
            for (int i = 0; i < GameConstants.targetSearchesPerFrame && targetSearches.Count > 0; i++)
            {
                TargetSearch search = targetSearches.Dequeue();
                if (search.unit.Alive)
                {
                    Unit target = search.unit.unitTarget.Find(search.unit, search.targetIndex);
                    search.unit.unitAttack.TargetFound(search.unit, search.targetIndex, target);
                }
            }
            for (int i = 0; i < GameConstants.optionalTargetSearchesPerFrame && optionalTargetSearches.Count > 0; i++)
            {
                TargetSearch search = optionalTargetSearches.Dequeue();
                if (search.unit.Alive)
                {
                    Unit target = search.unit.unitTarget.Find(search.unit, search.targetIndex);
                    search.unit.unitAttack.OptionalTargetFound(search.unit, search.targetIndex, target);
                }
            }
        }

        public void FrameEnd()
        {
        }
    }
}
