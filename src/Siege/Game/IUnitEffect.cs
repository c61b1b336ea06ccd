namespace Dalvodor.Siege.Game
{
    public interface IUnitEffect
    {
        void EffectAdded(Unit unit);
        void EffectRemoved(Unit unit);
        /// <summary>
        /// Returns false when the effect is over and should be removed.
        /// </summary>
        bool UpdateEffect(Unit unit, long elapsedMilliseconds);
    }
}
