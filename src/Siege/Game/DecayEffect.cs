/*
 * Drains a unit's life at the rate held by its DecayingLifeStatModifier, as unresistable damage
 * that an active ProtectionUnitSpellEffect scales down.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;



namespace Dalvodor.Siege.Game
{
    public class DecayEffect : IUnitEffect
    {
        private DecayingLifeStatModifier stat;

        public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            // The rate is millihealth per second and is truncated on each update, so 3000 per
            // second over 50 ms gives 150.
            long damage = stat.millihealthRemovedPerSecond * elapsedMilliseconds / 1000;
            ProtectionUnitSpellEffect prot = unit.GetUnitEffect<ProtectionUnitSpellEffect>();
            if (prot != null)
            {
                // Scaled per thousand, so 150 with a decrease of 500 becomes 75.
                damage = damage * prot.damageTakenMultiplierDecrease / 1000;
            }
            unit.unitLife.TakeUnresistableDamage(unit, damage);
            return true;
        }

        public void EffectAdded(Unit unit)
        {
            stat = unit.unitStatsModifier.lifeStat as DecayingLifeStatModifier;
        }

        public void EffectRemoved(Unit unit)
        {
        }
    }
}
