/*
 * Makes a unit death immune for as long as the effect lasts. Adding it sets the immunity on
 * unitLife and shows the DeathImmune visual, and removing it clears both.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class DeathImmuneUnitEffect : TimeLimitedEffect
    {
        public IUnitEffectVisualizer visualizer;

        public override void EffectAdded(Unit unit)
        {
            unit.unitLife.SetDeathImmune();
            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.DeathImmune, unit);
        }

        public override void EffectRemoved(Unit unit)
        {
            unit.unitLife.RemoveDeathImmune();
            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }
        }
    }
}
