namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// An effect that cuts the healing a unit receives; only the strongest one on a unit counts.
    /// </summary>
    public interface IUnitHealDampenEffect : IUnitEffect
    {
        /// <summary>
        /// Per mille of each heal that is withheld.
        /// </summary>
        long GetPercentHealingReduced();
    }
}
