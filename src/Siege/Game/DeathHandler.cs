namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Takes a unit out of the battle once: it stops being alive, runs its own death handling
    /// (killer, effects, tracker, visual), leaves the simulation, and a fallen kingdom tower or
    /// castle is reported to the context for the score.
    /// </summary>
    public class DeathHandler : IUnitDeath
    {
        private bool deathHandled;

        public void HandleDeath(Unit unit)
        {
            if (deathHandled)
            {
                return;
            }
            deathHandled = true;
            DeathStarted(unit);
            unit.Alive = false;
            unit.HandleDeath();
            unit.RemoveFromSimulation();
            ReportKingdomBuildingLoss(unit);
        }

        /// <summary>
        /// Runs while the dying unit is still in play.
        /// </summary>
        protected virtual void DeathStarted(Unit unit)
        {
        }

        private static void ReportKingdomBuildingLoss(Unit unit)
        {
            GameSimulationContext context = unit.gameSimulationContext;
            if (unit == context.redCastleUnit || unit == context.blueCastleUnit)
            {
                context.CastleDestroyed(unit.playerIndex);
            }
            else if (unit == context.redForeTowerUnit || unit == context.redBackTowerUnit || unit == context.blueForeTowerUnit || unit == context.blueBackTowerUnit)
            {
                context.TowerDestroyed(unit.playerIndex);
            }
        }
    }
}
