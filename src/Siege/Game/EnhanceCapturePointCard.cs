/*
 * Base for cards that boost one of the caster's capture points inside the spell radius, or fall
 * back when none is in range. CardStart runs the search once. The chosen unit goes to
 * EnhanceCapturePoint; if there is none, EnhanceBaseInstead is called. Both are empty hooks here
 * for subclasses to fill. SimulationUpdate only waits until effectDuration has accumulated, then
 * closes the visuals and removes the spell.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class EnhanceCapturePointCard : Spell
	{
        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            RadiusSpellCardStat radiusSpellStats = cardStats as RadiusSpellCardStat;
            
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            
            visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(radiusSpellStats.spellId, this);
        }

        public override void CleanupReferences(IList<ILockstepSimulant> others)
        {
        }

		public override void RemovedFromSimulation()
		{
			visualization = null;
		}

        public override void SimulationUpdate(long elapsedMilliseconds)
        {
            RadiusSpellCardStat radiusSpellStats = cardStats as RadiusSpellCardStat;
            if(accumulatedMilliseconds >= radiusSpellStats.effectDuration)
            {
                visualization.RemoveFieldEffectNow();
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }

        }

        public override void CardStart()
        {
            base.CardStart();
            this.EnhanceNearestCapturePointInRange();
        }

        private void EnhanceNearestCapturePointInRange()
        {
            RadiusSpellCardStat radiusStats = cardStats as RadiusSpellCardStat;

            Unit closestCapturePoint = null;

            // Scans each capture point. A point qualifies if CapturePointIsValid accepts it and it
            // lies within spellRadius. When several qualify, the one latest in the list is kept.
            for (int i = 0; i < gameSimulationContext.capturePoints.Count; i++)
            {
                CapturePointEffect capturePoint                = gameSimulationContext.capturePoints[i].GetAlwaysUpdateEffect<CapturePointEffect>();
                if(CapturePointIsValid(capturePoint))
                {
                    if(SpatialPartition.ObjectInRadius(position, radiusStats.spellRadius, gameSimulationContext.capturePoints[i]))
                    {
                        closestCapturePoint = gameSimulationContext.capturePoints[i];
                    }
                }
            }

            if (closestCapturePoint != null)
            {
                EnhanceCapturePoint(closestCapturePoint);
            }
            else
            {
                EnhanceBaseInstead();
            }
        }

        virtual public void EnhanceCapturePoint(Unit capturePoint)
        {

        }

        virtual public void EnhanceBaseInstead()
        {

        }
        
        /// <summary>
        /// Accepts points whose team matches the caster's index; subclasses can override this to
        /// change which points qualify.
        /// </summary>
        protected virtual bool CapturePointIsValid(CapturePointEffect capturePoint)
        {
            if (capturePoint.teamIndex == this.ownerIndex)
            {
                return true;
            }

            return false;
        }

        private void RefundManaCost()
        {
            gameSimulationContext.manaManager.AddMana(cardStats.playerIndex, cardStats.manaCost);
        }

    }

}
