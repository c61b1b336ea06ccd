/*
 * Empty subclass that marks bonuses granted by DamageIncreaseAuraEffect.
 */
namespace Dalvodor.Siege.Game
{
    public class DamageIncreaseFromAuraEffect : DamageIncreaseEffect
    {

    }
}
