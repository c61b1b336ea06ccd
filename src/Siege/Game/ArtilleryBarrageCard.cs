/*
 * Runs a barrage spell as a timed series of shots. CardStart lays out each shot's position, launch
 * time and impact time. SimulationUpdate, called once per simulation frame, moves each shot from
 * waiting to fired to damaged, measured against the card's accumulated time. Firing only starts
 * the shot's field effect on the visualizer; damage comes later, by querying the radius targeting
 * handler around that shot and passing the hits to DamageUnitsInRadius. Once every shot has dealt
 * damage, the card removes its field effect and then itself from the lockstep simulation.
 * CardStart must run before the first update because it creates the shot array and the remaining
 * count.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using System.Collections.Generic;
using System;

namespace Dalvodor.Siege.Game
{
    public class ArtilleryBarrageCard : Spell
    {
        /// <summary>
        /// Per-shot schedule. The two flags make each shot fire once and deal damage once, even
        /// though later updates keep passing the same times.
        /// </summary>
        private class ArtilleryShot
        {
            public bool hasBeenFired;
            public bool hasDoneDamage;
            public long startTime;
            public long damageTime;
            public Vector2Fixed position;
        }

        private int shotsRemaining;
        private ArtilleryShot[] shots;
        private RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();

        public ArtilleryBarrageCard()
        {
        }

        /// <summary>
        /// The incoming stats are read as RadiusSpellCardStat only to get the spell id that selects
        /// the visualizer, which is created after the base initialization.
        /// </summary>
        public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
        {
            RadiusSpellCardStat radiusSpellStats = cardStats as RadiusSpellCardStat;
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(radiusSpellStats.spellId, this);
        }

        public override void CleanupReferences(IList<ILockstepSimulant> others) { }
        public override void RemovedFromSimulation()
        {
            visualization = null;
        }
        public override void SimulationUpdate(long elapsedMilliseconds)
        {
            ArtilleryBarrageCardStat artilleryBarrageStats = cardStats as ArtilleryBarrageCardStat;
            for (int i = 0; i < shots.Length; i++)
            {
                // The else allows at most one transition per shot per update. If a shot's damage
                // time has also passed, it fires now and deals damage on a later update, so even a
                // zero durationUntilDamage costs one extra update.
                if (!shots[i].hasBeenFired && accumulatedMilliseconds >= shots[i].startTime)
                {
                    shots[i].hasBeenFired = true;
                    visualization.InitializeFieldEffect(artilleryBarrageStats, shots[i].position);
                }
                else if (!shots[i].hasDoneDamage && accumulatedMilliseconds >= shots[i].damageTime)
                {
                    shots[i].hasDoneDamage = true;
                    // Targets are gathered around this shot's own position using damageRadius, not
                    // the card's spell radius.
                    IEnumerable<Unit> hits = targetingHandler.GetTargetsOverrideRadius(gameSimulationContext, shots[i].position, artilleryBarrageStats.damageRadius, cardStats);
                    DamageUnitsInRadius(hits, artilleryBarrageStats.damage, artilleryBarrageStats.titanDamage, artilleryBarrageStats.damageVsBuilding, artilleryBarrageStats);
                    shotsRemaining--;
                }
            }

            // Checked on every update, so a barrage with zero shots removes itself on its first
            // update.
            if (shotsRemaining <= 0)
            {
                visualization.RemoveFieldEffectNow();
                gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }
        /// <summary>
        /// Builds the whole schedule up front. Example: durationUntilNextShot 300 and
        /// durationUntilDamage 800 give shot 2 a start of 600 and damage at 1400 milliseconds of
        /// accumulated time.
        /// </summary>
        public override void CardStart()
        {
            base.CardStart();

            ArtilleryBarrageCardStat artilleryBarrageStats = cardStats as ArtilleryBarrageCardStat;
            shots = new ArtilleryShot[artilleryBarrageStats.numberOfShots];
            // One angle is drawn for the whole barrage rather than per shot, so every shot lies on
            // the same tilted line. When maxAngleOffset is 0, no draw is made and the line stays
            // at angle 0.
            int anglePerShot = 0;
            if (artilleryBarrageStats.maxAngleOffset > 0)
            {
                anglePerShot = gameSimulationContext.randomSystem.genrand_intToN(artilleryBarrageStats.maxAngleOffset * 2);
                anglePerShot -= artilleryBarrageStats.maxAngleOffset;
            }
            for (int i = 0; i < shots.Length; i++)
            {
                shots[i] = new ArtilleryShot();
                shots[i].hasBeenFired = false;
                shots[i].hasDoneDamage = false;
                shots[i].startTime = artilleryBarrageStats.durationUntilNextShot * i;
                shots[i].damageTime = shots[i].startTime + artilleryBarrageStats.durationUntilDamage;
                Vector2Fixed offset = Vector2Fixed.Zero;
                // A run needs at least two shots because the step divides by shots.Length - 1. A
                // single shot or a zero run falls through to the scatter branch below.
                if (artilleryBarrageStats.runDistance > 0 && shots.Length > 1)
                {
                    // Integer math: the run is split into shots.Length - 1 equal steps. For
                    // example, run 1000 with 5 shots gives a step of 250; with the -500 shift,
                    // positions run -500, -250 … 500.
                    int distanceAlong = i * (artilleryBarrageStats.runDistance / (shots.Length - 1));
                    // Integer division truncates, so the run can come out uneven: run 1000 with 4
                    // shots steps by 333, giving -500, -167, 166 and 499.
                    distanceAlong -= artilleryBarrageStats.runDistance / 2;
                    // Trig results are divided back by 1000, so the code treats them as values
                    // scaled by 1000.
                    offset.X += (distanceAlong * Trig.Cos(anglePerShot)) / 1000;
                    offset.Y += (distanceAlong * Trig.Sin(anglePerShot)) / 1000;
                    // A cast on the negative-X side reverses the line's direction. The jitter
                    // added afterwards is not mirrored.
                    if (position.X < 0)
                    {
                        offset.X = -offset.X;
                        offset.Y = -offset.Y;
                    }
                    // Each shot then gets its own jitter of up to maxPosOffset in a freshly drawn
                    // direction.
                    int mid = gameSimulationContext.randomSystem.genrand_intToN(artilleryBarrageStats.maxPosOffset);
                    int degreeOff = gameSimulationContext.randomSystem.genrand_intToN(360);
                    offset.X += (mid * Trig.Cos(degreeOff)) / 1000;
                    offset.Y += (mid * Trig.Sin(degreeOff)) / 1000;
                }
                else
                {
                    // Without a run, each shot lands at a random distance up to spellRadius, in a
                    // random direction around the cast position.
                    int rand = gameSimulationContext.randomSystem.genrand_intToN(artilleryBarrageStats.spellRadius);
                    int randDeg = gameSimulationContext.randomSystem.genrand_intToN(360);
                    offset.X += (rand * Trig.Cos(randDeg)) / 1000;
                    offset.Y += (rand * Trig.Sin(randDeg)) / 1000;
                }
                shots[i].position = position + offset;
            }
            shotsRemaining = artilleryBarrageStats.numberOfShots;
        }
        /// <summary>
        /// Damage per unit is chosen by type. A unit that is both building and titan takes the
        /// larger of the two special values, so titan 40 and building 120 give 120; other units
        /// take the base damage.
        /// </summary>
        private void DamageUnitsInRadius(IEnumerable<Unit> hits, int damage, int damageVsTitan, int damageVsBuilding, ArtilleryBarrageCardStat artilleryBarrageStats)
        {
            foreach (Unit unit in hits)
            {
                long damageToDeal = damage;
                if (unit.unitStatsModifier.lifeStat.isBuilding && unit.unitStatsModifier.lifeStat.isTitan)
                {
                    damageToDeal = Math.Max(damageVsTitan, damageVsBuilding);
                }
                else if (unit.unitStatsModifier.lifeStat.isBuilding)
                {
                    damageToDeal = damageVsBuilding;
                }
                else if (unit.unitStatsModifier.lifeStat.isTitan)
                {
                    damageToDeal = damageVsTitan;
                }
                // Titans only lose health. Every other unit is also knocked back along the
                // direction from the card's cast position to the unit, not from the individual
                // shot.
                if (unit.unitStatsModifier.lifeStat.isTitan)
                {
                    unit.unitLife.TakeDamage(unit, damageToDeal);
                }
                else
                {
                    unit.unitLife.TakeDamageAndKnockback(unit, damageToDeal
                        , (unit.Position - position).Normalized, artilleryBarrageStats.knockbackSpeed
                        , artilleryBarrageStats.knockbackDuration);
                }
            }
        }
    }
}
