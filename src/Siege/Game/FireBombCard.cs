/*
 * Drops a fire bomb that deals one blast of damage at the cast point after impactDelay, then keeps
 * the area burning until effectDuration has passed. CardStart sets the state to Running and opens
 * the visuals. SimulationUpdate fires DamageUnitsInRadius once and switches to EffectDelay. From
 * then on it calls IgniteUnitsInRadius on every update with freshly queried targets.
 * FireBombCardStat adds the burn values on top of the bomb stats.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;


namespace Dalvodor.Siege.Game
{
	public class FireBombCard : Spell
	{
        /// <summary>
        /// NotStarted has no case, so updates do nothing until CardStart sets Running.
        /// </summary>
        enum SpellState
        {
            NotStarted,
            Running,
            EffectDelay
        }

		RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();
		/// <summary>
		/// Units already struck by the blast, so a unit listed twice is damaged only once.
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
            visualization = null;

            unitsDamaged.Clear();
            unitsDamaged = null;
        }

        public override void SimulationUpdate(long elapsedMilliseconds)
        {
            FireBombCardStat fireBombStats = cardStats as FireBombCardStat;

            switch (state)
            {
                case SpellState.Running:
                    {
                        // The blast fires once; switching to EffectDelay right after stops it from
                        // repeating.
                        if (accumulatedMilliseconds >= fireBombStats.impactDelay)
                        {
                            IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
                            DamageUnitsInRadius(hits, fireBombStats.damage, fireBombStats.titanDamage, fireBombStats.damageVsBuilding, fireBombStats );

                            state = SpellState.EffectDelay;
                        }
                        break;
                    }

                case SpellState.EffectDelay:
                    {
                        // The check is strictly greater, so at exactly effectDuration the area
                        // still burns for one more update.
                        if (accumulatedMilliseconds > fireBombStats.effectDuration)
                        {
                            visualization.RemoveFieldEffectNow();
                            gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
                        }
                        else
                        {
                            // Targets are queried again on every update, so units that walk in are
                            // also set on fire.
                            IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, position, cardStats);
                            IgniteUnitsInRadius(hits, fireBombStats);
                        }

                        break;
                    }
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            state = SpellState.Running;
            FireBombCardStat fireBombStats = cardStats as FireBombCardStat;
            visualization.InitializeFieldEffect(fireBombStats, position);
        }

        void DamageUnitsInRadius(IEnumerable<Unit> hits, int damage, int damageVsTitan, int damageVsBuilding, FireBombCardStat fireBombStats)
        {
            foreach (Unit unit in hits)
            {
                if (!unitsDamaged.Contains(unit))
				{
                    long damageToApply = damage;
                    // For a unit that is both building and titan, the larger of the two values
                    // applies.
                    if(unit.unitStatsModifier.lifeStat.isBuilding && unit.unitStatsModifier.lifeStat.isTitan)
                    {
                        damageToApply = System.Math.Max(damageVsTitan, damageVsBuilding);
                    }
                    else if(unit.unitStatsModifier.lifeStat.isBuilding)
                    {
                        damageToApply = damageVsBuilding;
                    }
                    else if(unit.unitStatsModifier.lifeStat.isTitan)
                    {
                        damageToApply = damageVsTitan;
                    }

                    // Titans take plain damage; all other units, buildings included, are pushed
                    // outward from the bomb center.
                    if(unit.unitStatsModifier.lifeStat.isTitan)
                    {
                        unit.unitLife.TakeDamage(unit,  damageToApply  );
                    }
                    else
                    {
                        unit.unitLife.TakeDamageAndKnockback(unit, 
                            damageToApply,  
                            (unit.Position - position).Normalized,
                            fireBombStats.knockbackSpeed, fireBombStats.knockbackDuration);
                    }

					unitsDamaged.Add(unit);
				}
			}
		}

        void IgniteUnitsInRadius(IEnumerable<Unit> hits, FireBombCardStat fireBombStats )
        {
            foreach (Unit unit in hits)
            {
                if(!unit.Alive)
                {
                    continue;
                }

                // Each type check can only swap in a type-specific rate or skip the unit. A zero
                // or negative building or titan rate means that type is never set on fire.
                long damagePerTick = fireBombStats.burnDamagePerTick;
                if(unit.unitStatsModifier.lifeStat.isBuilding)
                {
                    if(fireBombStats.burnDamagePerTickVsBuildings > 0)
                    {
                        damagePerTick = fireBombStats.burnDamagePerTickVsBuildings;
                    }
                    else
                    {
                        continue;
                    }
                }

                // A unit that is both building and titan first takes the building rate, which this
                // step then replaces with the titan rate. If either rate is zero or below, the
                // unit is skipped.
                if (unit.unitStatsModifier.lifeStat.isTitan)
                {
                    if (fireBombStats.burnDamagePerTickVsTitans > 0)
                    {
                        damagePerTick = fireBombStats.burnDamagePerTickVsTitans;
                    }
                    else
                    {
                        continue;
                    }
                }
                
                // A unit has at most one burn from here: a new effect is created only if none
                // exists yet.
                BurningUnitEffect burnEffect = unit.GetUnitEffect<BurningUnitEffect>();
                if(burnEffect == null)
                {
                    burnEffect = new BurningUnitEffect();
                    burnEffect.millisecondsTillEffectExpires    = fireBombStats.burnEffectDuration;
                    burnEffect.tickDuration                     = fireBombStats.burnTickDuration;
                    burnEffect.damagePerTick                    = damagePerTick;
                    unit.AddEffect(burnEffect);
                }
                else
                {
                    // A repeat burn only extends the time and raises the damage, never lowers
                    // them; tickDuration keeps its first value. Because this runs on every update,
                    // a unit standing in the fire keeps its burn topped up to burnEffectDuration.
                    if (fireBombStats.burnEffectDuration > burnEffect.millisecondsTillEffectExpires)
                    {
                        burnEffect.millisecondsTillEffectExpires = fireBombStats.burnEffectDuration;
                    }

                    if (damagePerTick > burnEffect.damagePerTick)
                    {
                        burnEffect.damagePerTick = damagePerTick;
                    }
                }
                
            }
        }
    }

    public class FireBombCardStat : BombCardStat
    {
        public long burnEffectDuration;
        public long burnTickDuration;
        public long burnDamagePerTick;
        public long burnDamagePerTickVsTitans;
        public long burnDamagePerTickVsBuildings;

        /// <summary>
        /// burnEffectDuration is copied straight into millisecondsTillEffectExpires, so it is read
        /// as milliseconds.
        /// </summary>
        public override void Initialize(Dalvodor.Siege.SharedDataDefinitions.CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            burnEffectDuration = rule.Stats["burnEffectDuration"][cardLevel];
            burnTickDuration = rule.Stats["burnTickDuration"][cardLevel];
            burnDamagePerTick = rule.Stats["burnDamagePerTick"][cardLevel];
            burnDamagePerTickVsTitans = rule.Stats["burnDamagePerTickVsTitans"][cardLevel];
            burnDamagePerTickVsBuildings = rule.Stats["burnDamagePerTickVsBuildings"][cardLevel];
        }
    }
}
