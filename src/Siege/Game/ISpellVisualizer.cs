/*
 * The visual of a spell, shown over a field area or on single units, plus its reticle radius.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public interface ISpellVisualizer
    {
        void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin);
        void InitializeUnitEffect(Unit unit);
        void RemoveFieldEffectNow();
        void RemoveUnitEffectNow(Unit unit);
        float GetTargetReticleRadius();
    }
}
