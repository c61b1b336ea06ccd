/*
 * Makes the units returned by the radius targeting handler immune to death for effectDuration.
 * CardStart picks the targets once and attaches a new DeathImmuneUnitEffect to each.
 * SimulationUpdate only keeps the spell alive for the same span before closing the visuals and
 * removing it.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class LastStandCard : Spell
	{
		RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();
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

            RadiusSpellCardStat radiusStats = cardStats as RadiusSpellCardStat;

			// Units that enter the radius after the cast are not covered.
			IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
            DeathImmuneUnitsInRadius(hits, radiusStats);

            visualization.InitializeFieldEffect(radiusStats, position);
        }

        void DeathImmuneUnitsInRadius(IEnumerable<Unit> hits, RadiusSpellCardStat radiusStats)
        {
            foreach (Unit unit in hits)
			{
                DeathImmuneUnitEffect deathImmuneEffect = new DeathImmuneUnitEffect();
                // The immunity uses the same effectDuration that SimulationUpdate waits for before
                // removing the spell.
                deathImmuneEffect.millisecondsTillEffectExpires = radiusStats.effectDuration;
                unit.AddIntrinsicEffect(deathImmuneEffect);
            }
        }
    }

    
}
