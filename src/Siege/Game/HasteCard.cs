/*
 * Gives a timed boost to attack and move speed to the units that the radius targeting handler
 * returns at the cast point. The boost is applied once in CardStart. After that, SimulationUpdate
 * only waits until effectDuration has accumulated, then closes the visuals and removes the spell.
 * HasteCardStat supplies the two multiplier increases for each card level.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class HasteCard : Spell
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

			// Targets are chosen once, so units that enter the area later are not boosted.
			IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
            HasteUnitsInRadius(hits, radiusStats);

            visualization.InitializeFieldEffect(radiusStats, position);
        }

        void HasteUnitsInRadius(IEnumerable<Unit> hits, RadiusSpellCardStat radiusStats)
        {
            // This is a direct cast, so stats of another type throw here instead of giving null.
            HasteCardStat hasteStats = (HasteCardStat)cardStats;

            foreach (Unit unit in hits)
			{
                // Each unit gets its own new effect lasting effectDuration, the same time the
                // spell stays alive. How repeated casts stack is left to AddIntrinsicEffect.
                HasteSpellEffect hasteEffect            = new HasteSpellEffect();
                hasteEffect.millisecondsTillEffectExpires = hasteStats.effectDuration;
                hasteEffect.attackSpeedMultiplierIncrease = hasteStats.attackSpeedMultiplierIncrease;
                hasteEffect.moveSpeedMultiplierIncrease   = hasteStats.moveSpeedMultiplierIncrease;

                unit.AddIntrinsicEffect(hasteEffect);
            }
        }
    }

    public class HasteCardStat : RadiusSpellCardStat
    {
        public int attackSpeedMultiplierIncrease;
        public int moveSpeedMultiplierIncrease;
        public override void Initialize(Dalvodor.Siege.SharedDataDefinitions.CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            attackSpeedMultiplierIncrease   = rule.Stats["attackSpeedMultiplierIncrease"][cardLevel];
            moveSpeedMultiplierIncrease     = rule.Stats["moveSpeedMultiplierIncrease"][cardLevel];
        }
    }
}
