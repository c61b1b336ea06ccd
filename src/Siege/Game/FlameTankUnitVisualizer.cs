/*
 * Adds ground fire to the tank visuals. Init caches the unit's FlameTankAttack and the ground fire
 * duration from its FlameTankStat, and each hit spawns a FlameTankGroundFireVisualizer.
 */
using Dalvodor.Lockstep.Math;
using UnityEngine;

namespace Dalvodor.Siege.Game {
    public class FlameTankUnitVisualizer : TankUnitVisualizer
    {
        public FlameTankGroundFireVisualizer groundFireVisualizerPrefab;

        private FlameTankAttack flameTankAttack;
        private long groundFireDuration;


        public override void Init(Unit unit)
        {
            base.Init(unit);
            flameTankAttack = unit.unitAttack as FlameTankAttack;
            var tankStat = unit.unitStatsModifier.unitStats.titanStat as FlameTankStat;
            groundFireDuration = tankStat.groundFireDuration;

        }

        public override void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit)
        {
            base.AttackHitTarget(attackIndex, otherUnit);


            FlameTankGroundFireVisualizer flameEffect = Instantiate(groundFireVisualizerPrefab);
            // The area comes from the attack's last recorded center, heading, length and width,
            // read at hit time. These values are in thousandths, which Initialize converts.
            flameEffect.Initialize(flameTankAttack.lastAttackCenterPoint,
                                   flameTankAttack.lastAttackHeading,
                                   flameTankAttack.lastAttackLength,
                                   flameTankAttack.lastAttackWidth,
                                   groundFireDuration
                                   );
            
        }

    }
}
