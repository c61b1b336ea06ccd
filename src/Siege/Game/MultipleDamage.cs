/*
 * Combines several damage objects, one per attack index. Initialize forwards to all of them in
 * order. ApplyDamage and SetDamageEffect go to damages[damageIndex] and pass the same index on, so
 * index 2 reaches the third damage, still as index 2.
 */
namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One damage per attack: damage index i goes to the i-th damage given.
    /// </summary>
    public class MultipleDamage : IUnitDamage
    {
        private readonly IUnitDamage[] damages;

        public MultipleDamage(params IUnitDamage[] damages)
        {
            this.damages = damages;
        }

        public void Initialize(Unit unit)
        {
            for (int i = 0; i < damages.Length; i++)
            {
                damages[i].Initialize(unit);
            }
        }

        public void ApplyDamage(int damageIndex, Unit sourceUnit, Unit targetUnit)
        {
            // An index outside the array throws IndexOutOfRangeException.
            damages[damageIndex].ApplyDamage(damageIndex, sourceUnit, targetUnit);
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
            damages[damageIndex].SetDamageEffect(damageIndex, damageEffect);
        }
    }
}
