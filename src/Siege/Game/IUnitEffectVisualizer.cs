/*
 * The visual of an effect on a unit, updated with the accumulated time.
 */
namespace Dalvodor.Siege.Game
{
    public interface IUnitEffectVisualizer
    {
        void Init(Unit unit);
        void RemoveEffect();
        void UpdateEffect(Unit unit, long accumulatedMilliseconds);
        void TickEffect();
        void SetEffectParameter(long parameterValue);
    }
}
