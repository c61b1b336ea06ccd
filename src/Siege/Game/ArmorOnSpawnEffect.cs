namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The ArmorEffect for a unit still being built: the armour is given on the unit's first
    /// update, once its life is set up, and the effect then ends.
    /// </summary>
    public class ArmorOnSpawnEffect : ArmorEffect
    {
        public override void EffectAdded(Unit unit)
        {
        }

        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            unit.unitLife.AddArmorPercent(armorAddPercent);
            return false;
        }
    }
}
