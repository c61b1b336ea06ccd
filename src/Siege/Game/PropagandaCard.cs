/*
 * Sends a fear wave across the cast point, in a direction set by the player's side plus a random
 * offset. Initialize draws the offset from the game's random system and turns the angle into
 * moveVector. It then moves the start point back by half the travel distance, so the sweep is
 * centered on the cast point. While moveDuration lasts, SimulationUpdate moves the center and,
 * once per tick, frightens the living units returned by the radius targeting handler that are
 * neither buildings nor titans. After that it closes the visuals and removes itself.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class PropagandaCard : Spell
	{
        public Vector2Fixed moveVector;
        int attackAngle;
        Vector2Fixed centerPoint;

        long                accumulatedTickMilliseconds;
        long                halfTotalMoveDist;
		RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();
		public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            RadiusSpellCardStat radiusSpellStats = cardStats as RadiusSpellCardStat;


            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            
            visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(radiusSpellStats.spellId, this);

            PropagandaCardStat propStats = cardStats as PropagandaCardStat;

            // randAngle stays 0 when no offset is allowed.
            int randAngle = 0;
            
            if (propStats.maxAngleOffset > 0)
            {
                int range = propStats.maxAngleOffset;
                if (range > 180)
                {
                    range = 180;
                }
                // The range is capped at 180. Example: maxAngleOffset 30 draws from
                // genrand_intToN(60), then subtracts 30 so the offset sits around zero.
                randAngle = gameSimulationContext.randomSystem.genrand_intToN(range * 2);
                randAngle -= propStats.maxAngleOffset;
            }
            
            // The stat holds thousandths of a degree, so 180000 becomes 180. A single wrap brings
            // the angle back into range: player 0 with offset -20 gives -20 + 360 = 340. Exactly
            // 360 is left as it is.
            attackAngle = propStats.attackAngle / 1000 + randAngle;
            if (attackAngle > 360)
            {
                attackAngle -= 360;
            }
            else if (attackAngle < 0)
            {
                attackAngle += 360;
            }
            
            moveVector = Vector2Fixed.Zero;
            moveVector.X = Trig.Cos(attackAngle);
            moveVector.Y = Trig.Sin(attackAngle);
            
            // Example: moveSpeed 2000 and moveDuration 3000 give 2000 * 3000 / 1000 / 2 = 3000, so
            // the center starts 3000 behind the cast point.
            halfTotalMoveDist = propStats.moveSpeed * propStats.moveDuration / 1000 / 2;
            centerPoint = position + (-moveVector * halfTotalMoveDist);
            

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
            PropagandaCardStat propagandaStats = cardStats as PropagandaCardStat;
            // Uses <=, so the wave still moves and ticks in the update that reaches moveDuration
            // exactly.
            if (accumulatedMilliseconds <= propagandaStats.moveDuration)
            {
                centerPoint += moveVector * propagandaStats.moveSpeed * elapsedMilliseconds;

                accumulatedTickMilliseconds += elapsedMilliseconds;
                // At most one fear pass runs per update; the leftover time carries over to the
                // next tick.
                if (accumulatedTickMilliseconds >= propagandaStats.tickDuration)
                {
					IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(gameSimulationContext, centerPoint, cardStats);
                    FearUnitsInRadius(hits, propagandaStats);

                    accumulatedTickMilliseconds -= propagandaStats.tickDuration;
                }
            }
            else
            {
                visualization.RemoveFieldEffectNow();
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }

        public override void CardStart()
        {
            base.CardStart();
            // The visuals open at the cast point, not at the moved-back centerPoint.
            visualization.InitializeFieldEffect(cardStats, position);
		}

		void FearUnitsInRadius(IEnumerable<Unit> hits, PropagandaCardStat propagandaStats )
        {
            foreach (Unit unit in hits)
            {
                if(!unit.Alive)
                {
                    continue;
                }

                // Buildings and titans are never frightened.
                if (unit.unitStatsModifier.lifeStat.isBuilding || unit.unitStatsModifier.lifeStat.isTitan)
                {
                    continue;
                }
                
                // A unit has one fear effect; a repeat hit only extends its time, never shortens
                // it.
                FearEffect fearEffect = unit.GetUnitEffect<FearEffect>();
                if(fearEffect == null)
                {
                    fearEffect = new FearEffect();
                    fearEffect.millisecondsTillEffectExpires    = propagandaStats.effectDuration;
                    unit.AddEffect(fearEffect);
                }
                else
                {
                    if (propagandaStats.effectDuration > fearEffect.millisecondsTillEffectExpires)
                    {
                        fearEffect.millisecondsTillEffectExpires = propagandaStats.effectDuration;
                    }
                }
                
            }
        }
    }

    public class PropagandaCardStat : RadiusSpellCardStat
    {
        public int moveDuration;
        public int moveSpeed;
        public int tickDuration;
        public int tickDelayDuration;
        public int maxAngleOffset;
        public int attackAngle;
        public int playerId;

        public override void Initialize(Dalvodor.Siege.SharedDataDefinitions.CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            moveDuration        = rule.Stats["moveDuration"][cardLevel];
            moveSpeed           = rule.Stats["moveSpeed"][cardLevel];
            tickDuration        = rule.Stats["tickDuration"][cardLevel];
            tickDelayDuration   = rule.Stats["tickDelayDuration"][cardLevel];
            maxAngleOffset      = rule.Stats["maxAngleOffset"][cardLevel];

            playerId = playerIndex;
            
            // Player 0 faces 0 degrees and player 1 faces 180 degrees, stored in thousandths.
            // Other indices leave attackAngle unassigned here.
            if (playerIndex == 0)
            {
                attackAngle = 0;
            }
            else if (playerIndex == 1)
            {
                attackAngle = 180000;
            }
        }
    }
}
