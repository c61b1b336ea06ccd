namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Holds the rocket unit placed on a tower; when the effect ends, by time or with the tower,
    /// the rocket unit leaves play.
    /// </summary>
    public class BunkerRocketsEffect : TimeLimitedEffect
    {
        public Unit rocketUnit;

        public override void EffectAdded(Unit unit)
        {
        }

        public override void EffectRemoved(Unit unit)
        {
            if (rocketUnit != null && rocketUnit.unitLife.currentLife > 0 && !unit.gameSimulationContext.lockstepSimulation.SimulantPendingRemoval(rocketUnit))
            {
                rocketUnit.HandleUnsummon();
            }
            rocketUnit = null;
        }
    }
}
