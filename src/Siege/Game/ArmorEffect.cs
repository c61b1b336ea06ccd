namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Gives the unit armour worth armorAddPercent (per mille) of its maximum health when added.
    /// The armour stays until damage uses it up; the effect stays for the unit's life.
    /// </summary>
    public class ArmorEffect : IUnitEffect
    {
        public long armorAddPercent;

        public virtual void EffectAdded(Unit unit)
        {
            unit.unitLife.AddArmorPercent(armorAddPercent);
        }

        public virtual void EffectRemoved(Unit unit)
        {
        }

        public virtual bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            return true;
        }
    }
}
