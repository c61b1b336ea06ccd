namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Deals a unit's damage; damageIndex names the attack when a unit has several.
    /// </summary>
    public interface IUnitDamage
    {
        void Initialize(Unit unit);
        void ApplyDamage(int damageIndex, Unit sourceUnit, Unit targetUnit);
        void SetDamageEffect(int damageIndex, IDamageEffect damageEffect);
    }
}
