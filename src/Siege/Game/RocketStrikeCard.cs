/*
 * Runs a timed strike as a lockstep simulant. Once impactDelay has passed since the card started,
 * it damages units within spellRadius and frightens troops within a separate fearEffectRadius. It
 * then waits until effectDuration before removing its visual and itself from the simulation. Both
 * queries reuse one targeting handler, one after the other. The timer is the base Spell's
 * accumulatedMilliseconds, which is never reset, so both delays count from the start.
 */
using System;
using Dalvodor.Lockstep.Math;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class RocketStrikeCard : Spell
	{
		private SpellState state;
		private RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();
		/// <summary>
		/// Holds the units this strike has already hit, so a unit the query returns twice is
		/// damaged only once.
		/// </summary>
		private List<Unit> unitsDamaged = new List<Unit>();

		public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
		{
			RadiusSpellCardStat cardFactoryStats = cardStats as RadiusSpellCardStat;
			base.Initialize (gameSimulationContext, playerIndex, position, cardStats);
			visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer (cardFactoryStats.spellId, this);
		}	

		public override void CleanupReferences(IList<Dalvodor.Lockstep.Simulation.ILockstepSimulant> others)
		{
		}

		public override void RemovedFromSimulation()
		{
			visualization = null;
			unitsDamaged.Clear();
			unitsDamaged = null;
		}
		
		public override void SimulationUpdate(long elapsedMilliseconds)
		{
			RocketStrikeCardStat cardSpecificStats = cardStats as RocketStrikeCardStat;
			
			switch (state)
			{
				case SpellState.Running:
					if (accumulatedMilliseconds >= cardSpecificStats.impactDelay)
					{
						// DamageUnitsInRadius enumerates hits fully before the fear query changes
						// the shared handler's radius.
						IEnumerable<Unit> hits = this.targetingHandler.GetInitialTargets (this.gameSimulationContext, this.position, cardStats);
						this.DamageUnitsInRadius (hits, cardSpecificStats.damage, cardSpecificStats.titanDamage, cardSpecificStats.damageVsBuilding, cardSpecificStats);


						IEnumerable<Unit> hits2 = this.targetingHandler.GetTargetsOverrideRadius (this.gameSimulationContext, this.position, cardSpecificStats.fearEffectRadius, cardStats);
						this.FearUnitsInRadius (hits2, cardSpecificStats);

						state = SpellState.EffectDelay;
					}
					break;
				case SpellState.EffectDelay:
					if (accumulatedMilliseconds > cardSpecificStats.effectDuration)
					{
						
						visualization.RemoveFieldEffectNow ();
						gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
					}
					break;

			}
		}

		public override void CardStart ()
		{
			base.CardStart ();
			state = SpellState.Running;
			RocketStrikeCardStat radiusSpellStats = cardStats as RocketStrikeCardStat;
			visualization.InitializeFieldEffect (radiusSpellStats, position);
		}

		void DamageUnitsInRadius(IEnumerable<Unit> hits, int damage, int damageVsTitan, int damageVsBuilding, RocketStrikeCardStat fireBombStats)
		{
			foreach (Unit unit in hits)
			{
				if (!unitsDamaged.Contains(unit))
				{
					long calculatedDamage = damage;
					// A unit that is both a building and a titan takes the larger of the two
					// values; for example, titan 300 and building 500 give 500. Otherwise
					// buildings and titans get their own value, and every other unit takes damage.
					if (unit.unitStatsModifier.lifeStat.isBuilding && unit.unitStatsModifier.lifeStat.isTitan)
					{
						calculatedDamage = Math.Max (damageVsTitan, damageVsBuilding);
					}
					else if (unit.unitStatsModifier.lifeStat.isBuilding)
					{
						calculatedDamage = damageVsBuilding;
					}
					else if (unit.unitStatsModifier.lifeStat.isTitan)
					{
						calculatedDamage = damageVsTitan;
					}
					// Titans take plain damage. Other units are also pushed along the direction
					// from the strike centre to the unit.
					if (unit.unitStatsModifier.lifeStat.isTitan)
					{
						unit.unitLife.TakeDamage(unit, (long)calculatedDamage);
					}
					else
					{
						unit.unitLife.TakeDamageAndKnockback(unit, (long)calculatedDamage, (unit.Position - position).Normalized, fireBombStats.knockbackSpeed, fireBombStats.knockbackDuration); 
					}
					unitsDamaged.Add(unit);
				}
			}
		}

		void FearUnitsInRadius(IEnumerable<Unit> hits, RocketStrikeCardStat fireBombStats)
		{
			foreach (Unit unit in hits)
			{
				// Only living units that are neither buildings nor titans are frightened.
				if (!unit.Alive)
				{
					continue;
				}
				if (unit.unitStatsModifier.lifeStat.isBuilding || unit.unitStatsModifier.lifeStat.isTitan)
				{
					continue;
				}

				FearEffect unitFearEffect = unit.GetUnitEffect<FearEffect>();
				// An existing fear effect is reused and only lengthened, never shortened, so
				// overlapping strikes do not stack effects.
				if (unitFearEffect == null)
				{
					unitFearEffect = new FearEffect ();
					unitFearEffect.millisecondsTillEffectExpires = fireBombStats.fearEffectDuration;
					unit.AddEffect (unitFearEffect);	

				} 
				else if (fireBombStats.fearEffectDuration > unitFearEffect.millisecondsTillEffectExpires) 
				{
					// Extend the time if this fire bomb lasts longer
					unitFearEffect.millisecondsTillEffectExpires = fireBombStats.fearEffectDuration;
				}
		
			}
		}
		
		private enum SpellState
		{
			NotStarted,
			Running,
			EffectDelay
		}
	}
}
