namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Something a hit does to its target besides the damage, such as a stun.
    /// </summary>
    public interface IDamageEffect
    {
        void ApplyDamageEffect(Unit sourceUnit, Unit targetUnit);
    }
}
