/*
 * The spell form of protection; DecayEffect looks it up by this type.
 */
namespace Dalvodor.Siege.Game
{
    public class ProtectionUnitSpellEffect : ProtectionUnitEffect, IUnitSpellEffect
    {
    }
}
