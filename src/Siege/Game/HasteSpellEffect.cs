/*
 * Haste marked as a spell effect, and told apart by type from haste given by an aura.
 */
namespace Dalvodor.Siege.Game
{
    public class HasteSpellEffect : HasteEffect, IUnitSpellEffect
    {
    }
}
