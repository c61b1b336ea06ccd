/*
 * Keeps a unit's own health bar hidden while it occupies a capture point, by copying the effect's
 * occupyingPoint flag into its UnitVisualizer every frame.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class CapturePointUnitEffectVisualizer : UnitEffectVisualizer
    {
        private UnitVisualizer unitVis;

        private CapturePointUnitEffect capPointUnitEffect;

        public override void Init(Unit unit)
        {
            base.Init(unit);

            // This is null when the unit's visualizer is not a UnitVisualizer, in which case
            // Update does nothing.
            unitVis = unit.unitVisualizer as UnitVisualizer;
            capPointUnitEffect = unit.GetUnitEffect<CapturePointUnitEffect>();
        }

        public override void RemoveEffect()
        {
            base.RemoveEffect();
        }

        public override void UpdateEffect(Unit unit, long accumulatedMilliseconds)
        {
            base.UpdateEffect(unit, accumulatedMilliseconds);
        }

        public void Update()
        {
            if (unitVis != null)
            {
                // Because this is written every frame, the bar returns as soon as the flag clears.
                unitVis.hideHealthBar = capPointUnitEffect.occupyingPoint;
            }
        }

        public override void TickEffect()
        {
            base.TickEffect();
        }
    }
}
