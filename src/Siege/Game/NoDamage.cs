namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// For units whose attacks deal no damage; damage effects set on it are never applied.
    /// </summary>
    public class NoDamage : IUnitDamage
    {
        public void Initialize(Unit unit)
        {
        }

        public void ApplyDamage(int damageIndex, Unit sourceUnit, Unit targetUnit)
        {
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
        }
    }
}
