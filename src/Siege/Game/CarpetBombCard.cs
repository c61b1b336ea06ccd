/*
 * Runs a bombing strip that starts at the caster's own edge of the field and sweeps across it.
 * Initialize replaces the chosen position with a fixed lane-edge point and works out the travel
 * and total durations. CardStart opens the field effect. SimulationUpdate then steps through
 * Starting, Running and Stopping, comparing against the inherited accumulatedMilliseconds counter.
 * While Running, the center moves on each update, and on each damage tick the rect targeting
 * handler supplies units for DamageUnitsInRect. CarpetBombCardStat reads the per-level numbers and
 * sets the travel direction from the player index.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
    public class CarpetBombCard : Spell
    {
        /// <summary>
        /// The phases run in this order: wait out impactDelay, then sweep and deal damage, then
        /// wait for totalDuration before removal.
        /// </summary>
        enum SpellState
        {
            Starting,
            Running,
            Stopping
        }

        List<Unit>			unitsDamaged		= new List<Unit>();
		RectSpellTargetingHandler targetingHandler = new RectSpellTargetingHandler();
		SpellState          state;
		Vector2Fixed        centerPoint;

        long        moveDuration;
        long totalDuration;

        /// <summary>
        /// Time gathered toward the next damage tick; only the part past each tick is carried over.
        /// </summary>
        long accumulatedTickMilliseconds;

        float       width;
        float       height;
        
        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            // Player 0 starts at y = -65000 and player 1 at +65000, both at x = 0. The position
            // passed in is thrown away before base.Initialize sees it.
            long yOffset = playerIndex == 0 ? -65000 : 65000;
            position = new Vector2Fixed(0, yOffset);

            CarpetBombCardStat carpetBombStats = cardStats as CarpetBombCardStat;

            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);

            visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(carpetBombStats.spellId, this);

            // The sweep spans both edges, 130000 units in all. With moveSpeed 13000 the travel
            // time is 130000 * 1000 / 13000 = 10000 ms.
            long maxMoveDistance = 65000 * 2;
            moveDuration = (maxMoveDistance * 1000) / carpetBombStats.moveSpeed;

            // Example: impactDelay 1000, moveDuration 10000 and effectDuration 2000 give removal
            // at 13000 ms.
            totalDuration = carpetBombStats.impactDelay + moveDuration + carpetBombStats.effectDuration;

            // The moving center starts at the lane edge; position itself stays fixed and is used
            // for the visuals.
            centerPoint = position;

            width = (carpetBombStats.width / 1000.0f) * 0.5f;
            height = (carpetBombStats.height / 1000.0f) * 0.5f;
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
            CarpetBombCardStat carpetBombStats = cardStats as CarpetBombCardStat;

            switch (state)
            {
                case SpellState.Starting:
                {
                    if (accumulatedMilliseconds >= carpetBombStats.impactDelay)
                    {
                        state = SpellState.Running;
                    }
                    break;
                }

                case SpellState.Running:
                {
                    // Moves by direction times speed times the elapsed time of this update.
                    centerPoint += carpetBombStats.moveVector * carpetBombStats.moveSpeed * elapsedMilliseconds;

                    accumulatedTickMilliseconds += elapsedMilliseconds;
                    // At most one damage pass runs per update, even if elapsedMilliseconds spans
                    // several ticks. Example: with a 500 ms tick and 33 ms updates, the tick fires
                    // on the 16th update at 528 and keeps 28. No record of hit units is kept, so a
                    // unit inside the strip is hit on every tick.
                    if (accumulatedTickMilliseconds >= carpetBombStats.damageTickDuration)
                    {
						IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, centerPoint, cardStats);
                        DamageUnitsInRect(hits, carpetBombStats, centerPoint);

                        accumulatedTickMilliseconds -= carpetBombStats.damageTickDuration;
                    }

                    // Checked after the damage step, so the last Running update still deals its
                    // tick. The field visuals end here, but the spell stays alive until
                    // totalDuration.
                    if (accumulatedMilliseconds >= carpetBombStats.impactDelay + moveDuration)
                    {
                        visualization.RemoveFieldEffectNow();
                        state = SpellState.Stopping;
                    }

                    break;
                }

                case SpellState.Stopping:
                {
                    if (accumulatedMilliseconds >= totalDuration)
                    {
                        gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
                    }

                    break;
                }
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            // Resets the phase so that a started card always begins by waiting out impactDelay.
            state = SpellState.Starting;
            CarpetBombCardStat carpetBombStats = cardStats as CarpetBombCardStat;
            // The visuals open at the fixed lane-edge position set in Initialize, not at the
            // moving center.
            visualization.InitializeFieldEffect(carpetBombStats, position);
		}

		void DamageUnitsInRect(IEnumerable<Unit> hits, CarpetBombCardStat carpetBombStats, Vector2Fixed damagePos)
		{
			foreach (Unit unit in hits)
			{
                // A unit that is both building and titan takes the larger of the two special
                // values; for example 300 vs titan and 500 vs building gives 500.
                long damageToApply = carpetBombStats.damage;
                if (unit.unitStatsModifier.lifeStat.isBuilding && unit.unitStatsModifier.lifeStat.isTitan)
                {
                    damageToApply = System.Math.Max(carpetBombStats.damageVsTitan, carpetBombStats.damageVsBuilding);
                }
                else if (unit.unitStatsModifier.lifeStat.isBuilding)
                {
                    damageToApply = carpetBombStats.damageVsBuilding;
                }
                else if (unit.unitStatsModifier.lifeStat.isTitan)
                {
                    damageToApply = carpetBombStats.damageVsTitan;
                }

                // Titans and buildings take plain damage; all other units are also pushed along
                // the Y axis.
                if (unit.unitStatsModifier.lifeStat.isTitan || unit.unitStatsModifier.lifeStat.isBuilding)
                {
                    unit.unitLife.TakeDamage(unit, damageToApply);
                }
                else
                {
                    // A unit above the current center is pushed Up; a unit level with it or below
                    // it is pushed Down.
                    Vector2Fixed knockbackDir = unit.Position.Y > damagePos.Y ? Vector2Fixed.Up : Vector2Fixed.Down;
                    unit.unitLife.TakeDamageAndKnockback(unit, damageToApply, knockbackDir, carpetBombStats.knockbackSpeed, carpetBombStats.knockbackDuration);
                }
            }
        }
    }

    public class CarpetBombCardStat : RectSpellCardStat
    {
        public Vector2Fixed moveVector;
        public int moveSpeed;
        public int damageTickDuration;
        public int damage;
        public int damageVsTitan;
        public int damageVsBuilding;
        public int impactDelay;
        public int knockbackDuration;
        public int knockbackSpeed;

        /// <summary>
        /// Each value comes from the rule's per-stat array at index cardLevel.
        /// </summary>
        public override void Initialize(Dalvodor.Siege.SharedDataDefinitions.CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            moveSpeed = rule.Stats["moveSpeed"][cardLevel];
            // Player 0 sweeps Up and player 1 sweeps Down, matching the starting edges chosen in
            // CarpetBombCard.Initialize. Other indices leave moveVector unassigned here.
            if (playerIndex == 0)
            {
                moveVector = Vector2Fixed.Up;
            }
            else if (playerIndex == 1)
            {
                moveVector = Vector2Fixed.Down;
            }

            damageTickDuration = rule.Stats["damageTickDuration"][cardLevel];
            damage = rule.Stats["damage"][cardLevel];
            damageVsTitan = rule.Stats["damageVsTitan"][cardLevel];
            damageVsBuilding = rule.Stats["damageVsBuilding"][cardLevel];
            impactDelay = rule.Stats["impactDelay"][cardLevel];
            knockbackDuration = rule.Stats["knockbackDuration"][cardLevel];
            knockbackSpeed = rule.Stats["knockbackSpeed"][cardLevel];
        }
    }
}
