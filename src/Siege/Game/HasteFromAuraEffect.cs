/*
 * A separate type, so that aura haste can be found and removed apart from other haste.
 */
namespace Dalvodor.Siege.Game
{
    public class HasteFromAuraEffect : HasteEffect
    {
    }
}
