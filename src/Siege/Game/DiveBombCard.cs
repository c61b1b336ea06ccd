/*
 * Drops a single bomb at the cast point. After impactDelay it hits each target in its radius once,
 * then clears itself. Initialize builds the visualizer, and CardStart moves the state from
 * NotStarted to Running and opens the field effect. SimulationUpdate checks the inherited
 * accumulatedMilliseconds counter, first to fire the blast and later to remove the spell.
 * DamageUnitsInRadius picks the damage value for each unit type and applies knockback to every
 * unit that is not a titan.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;


namespace Dalvodor.Siege.Game
{
	public class DiveBombCard : Spell
	{
        /// <summary>
        /// NotStarted has no case in SimulationUpdate, so nothing happens until CardStart runs.
        /// </summary>
        enum SpellState
        {
            NotStarted,
            Running,
            EffectDelay
        }

		RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();
		/// <summary>
		/// Units already hit by the blast; stops a unit that appears twice in the targets from
		/// being damaged twice.
		/// </summary>
		List<Unit> unitsDamaged = new List<Unit>();
		SpellState state = SpellState.NotStarted;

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
            // Drops references once the spell leaves the simulation. The list is set to null, so
            // no damage call may follow removal.
            visualization = null;

            unitsDamaged.Clear();
            unitsDamaged = null;
        }

        public override void SimulationUpdate(long elapsedMilliseconds)
        {
            BombCardStat bombStats = cardStats as BombCardStat;

            switch (state)
            {
                case SpellState.Running:
                    {
                        if (accumulatedMilliseconds >= bombStats.impactDelay)
                        {
                            // The blast fires once: the state moves on in the same step, so later
                            // updates never repeat it.
                            IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
                            DamageUnitsInRadius(hits, bombStats.damage, bombStats.titanDamage, bombStats.damageVsBuilding, bombStats );

                            state = SpellState.EffectDelay;
                        }
                        break;
                    }

                case SpellState.EffectDelay:
                    {
                        // Removal waits until accumulated time passes effectDuration; the field
                        // visuals close in the same update.
                        if (accumulatedMilliseconds > bombStats.effectDuration)
                        {
                            visualization.RemoveFieldEffectNow();
                            gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
                        }
                        break;
                    }
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            state = SpellState.Running;
            BombCardStat bombStats = cardStats as BombCardStat;
            visualization.InitializeFieldEffect(bombStats, position);
        }

        void DamageUnitsInRadius(IEnumerable<Unit> hits, int damage, int damageVsTitan, int damageVsBuilding, BombCardStat diveBombStats)
        {
            foreach (Unit unit in hits)
            {
                if (!unitsDamaged.Contains(unit))
                {
                    long damageToApply = damage;
                    if (unit.unitStatsModifier.lifeStat.isBuilding && unit.unitStatsModifier.lifeStat.isTitan)
                    {
                        // When both flags are set, the larger of the titan and building values
                        // applies.
                        damageToApply = System.Math.Max(damageVsTitan, damageVsBuilding);
                    }
                    else if (unit.unitStatsModifier.lifeStat.isBuilding)
                    {
                        damageToApply = damageVsBuilding;
                    }
                    else if (unit.unitStatsModifier.lifeStat.isTitan)
                    {
                        damageToApply = damageVsTitan;
                    }

                    // Only titans skip knockback here; a building that is not a titan still gets
                    // the knockback call.
                    if (unit.unitStatsModifier.lifeStat.isTitan)
                    {
                        unit.unitLife.TakeDamage(unit, damageToApply);
                    }
                    else
                    {
                        // Pushes the unit outward along the direction from the bomb center to the
                        // unit.
                        unit.unitLife.TakeDamageAndKnockback(unit,
                            damageToApply,
                            (unit.Position - position).Normalized,
                            diveBombStats.knockbackSpeed, diveBombStats.knockbackDuration);
                    }

                    unitsDamaged.Add(unit);
                }
            }
        }
    }
}
