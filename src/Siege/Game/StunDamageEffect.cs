namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Stuns a hit troop or titan (a ShotgunStunEffect) for effectDuration milliseconds; a unit
    /// already stunned only has its stun lengthened. Buildings are not stunned.
    /// </summary>
    public class StunDamageEffect : IDamageEffect
    {
        public long effectDuration;

        public void ApplyDamageEffect(Unit fromUnit, Unit toUnit)
        {
            if (!toUnit.Alive || effectDuration <= 0 || toUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                return;
            }
            ShotgunStunEffect stunEffect = toUnit.GetUnitEffect<ShotgunStunEffect>();
            if (stunEffect == null)
            {
                stunEffect = new ShotgunStunEffect();
                stunEffect.millisecondsTillEffectExpires = effectDuration;
                toUnit.AddEffect(stunEffect);
            }
            else if (effectDuration > stunEffect.millisecondsTillEffectExpires)
            {
                stunEffect.millisecondsTillEffectExpires = effectDuration;
            }
        }
    }
}
