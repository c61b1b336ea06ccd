using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// An effect that reaches the units around its bearer. Every tickDuration milliseconds it
    /// finds the units within effectRadius that pass FlagValidityCheck and UnitValidityCheck,
    /// tells the subclass which ones came into and which left the radius since the last tick,
    /// and ticks each one inside. It lasts as long as its bearer.
    /// </summary>
    public abstract class AuraEffect : IUnitEffect
    {
        public GameConstants.UnitEffectId effectId;
        public int effectRadius;
        public int tickDuration;
        public Predicate<int> FlagValidityCheck;
        public Predicate<Unit> UnitValidityCheck;

        /// <summary>
        /// The units inside the radius at the last tick.
        /// </summary>
        protected List<Unit> previousTickTargets = new List<Unit>();
        protected IUnitEffectVisualizer visualizer;

        private readonly OverlapCircle auraCircle = new OverlapCircle();
        private long tickElapsedMilliseconds;

        public virtual void EffectAdded(Unit unit)
        {
            if (effectId != GameConstants.UnitEffectId.None)
            {
                visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(effectId, unit);
            }
            // The first tick comes on the first update.
            tickElapsedMilliseconds = tickDuration;
        }

        public virtual void EffectRemoved(Unit unit)
        {
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
                visualizer = null;
            }
            previousTickTargets.Clear();
        }

        public virtual bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            tickElapsedMilliseconds += elapsedMilliseconds;
            if (tickElapsedMilliseconds >= tickDuration)
            {
                tickElapsedMilliseconds = tickDuration > 0 ? tickElapsedMilliseconds % tickDuration : 0;
                Tick(unit);
            }
            return true;
        }

        protected virtual void TargetAddedToRadius(Unit targetUnit)
        {
        }

        protected virtual void TargetRemovedFromRadius(Unit targetUnit)
        {
        }

        protected virtual void TargetTickUpdateInRadius(Unit targetUnit)
        {
        }

        private void Tick(Unit unit)
        {
            auraCircle.centerPoint = unit.Position;
            auraCircle.shapeRadius = effectRadius;
            List<Unit> currentTargets = new List<Unit>();
            foreach (ISpatialObject spatialObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(auraCircle, FlagValidityCheck))
            {
                Unit target = spatialObject as Unit;
                if (target != null && target.Alive && (UnitValidityCheck == null || UnitValidityCheck(target)))
                {
                    currentTargets.Add(target);
                }
            }
            for (int i = 0; i < previousTickTargets.Count; i++)
            {
                if (!currentTargets.Contains(previousTickTargets[i]))
                {
                    TargetRemovedFromRadius(previousTickTargets[i]);
                }
            }
            for (int i = 0; i < currentTargets.Count; i++)
            {
                if (!previousTickTargets.Contains(currentTargets[i]))
                {
                    TargetAddedToRadius(currentTargets[i]);
                }
            }
            previousTickTargets = currentTargets;
            for (int i = 0; i < currentTargets.Count; i++)
            {
                if (currentTargets[i].Alive)
                {
                    TargetTickUpdateInRadius(currentTargets[i]);
                }
            }
        }
    }
}
