/*
 * Applies a timed berserk buff. EffectAdded adds the per mille damage and move speed multipliers
 * and creates the effect visualizer; EffectRemoved subtracts the same amounts and removes the
 * visualizer.
 */
namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// For its duration the unit deals damageMultiplierIncrease more damage and moves
    /// moveSpeedMultiplierIncrease faster (both per mille).
    /// </summary>
    public class BerserkUnitEffect : TimeLimitedEffect
    {
        /// <summary>
        /// Must not change while the effect is active, because removal subtracts the current value.
        /// </summary>
        public long damageMultiplierIncrease;
        public long moveSpeedMultiplierIncrease;

        private IUnitEffectVisualizer visualizer;

        public override void EffectAdded(Unit unit)
        {
            unit.AddDamageMultiplier(damageMultiplierIncrease);
            // A unit with no movement stat gets only the damage bonus, and removal skips the speed
            // part too.
            if (unit.unitStatsModifier.movementStat != null)
            {
                unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(moveSpeedMultiplierIncrease);
            }
            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Berserk, unit);
        }

        public override void EffectRemoved(Unit unit)
        {
            unit.SubtractDamageMultiplier(damageMultiplierIncrease);
            if (unit.unitStatsModifier.movementStat != null)
            {
                unit.unitStatsModifier.movementStat.movementSpeed.SubtractMultiplier(moveSpeedMultiplierIncrease);
            }
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
                visualizer = null;
            }
        }
    }
}
