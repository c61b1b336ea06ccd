/*
 * Makes a unit flee to its home base without attacking while the effect lasts, then ease to a halt
 * near the end. EffectAdded pauses any capture point effect, sends the unit home at full speed,
 * swaps in a NoAttack verb and marks it retreating. EffectRemoved stops the unit, reverts that
 * same attack verb instance and reactivates the capture point. UpdateEffect switches between
 * fleeing and stopping according to the remaining time.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public class FearEffect : TimeLimitedEffect
	{
		public GameConstants.UnitEffectId unitEffectId = GameConstants.UnitEffectId.Fear;
		protected IUnitAttack fearAttack;
		public IUnitEffectVisualizer visualizer;

		public long stopDuration = 1000;

		private bool stopping;

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			// In the last stopDuration ms (1000 by default), the fear visual is dropped. The unit
			// is then sent to a point half its deceleration distance away, along a direction built
			// from its heading to the home base.
			if (!stopping && millisecondsTillEffectExpires <= stopDuration)
			{
				stopping = true;

				if (visualizer != null)
				{
					visualizer.RemoveEffect();
					visualizer = null;
				}
				int heading = (int)(Vector2Fixed.Heading(unit.Position, unit.GetHomeBase().Position) / 1000L);
                Vector2Fixed offset = unit.Position + new Vector2Fixed((long)Trig.Sin(heading), (long)Trig.Cos(heading)) * (long)((int)unit.unitStatsModifier.movementStat.decelerationDistance / 2);
				unit.unitMovement.ApproachPosition(unit, offset);
			}
			// If the remaining time rises above stopDuration again, fleeing resumes at full speed
			// and the visual is created again.
			if (stopping && millisecondsTillEffectExpires > stopDuration)
			{
				stopping = false;

				unit.unitMovement.ApproachTarget(unit, unit.GetHomeBase());
				unit.unitMovement.SetCurrentSpeed(unit, (int)unit.unitStatsModifier.movementStat.movementSpeed);
				if (visualizer == null && unitEffectId != GameConstants.UnitEffectId.NONE)
				{
                    visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(unitEffectId, unit);
                }
			}

			//get previous return
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded(Unit unit)
		{
			//temp hack to show that territories should not trigger when fearing
			CapturePointUnitEffect capture = unit.GetUnitEffect<CapturePointUnitEffect>();
			if (capture != null)
			{
				capture.Deactivate(unit);
			}
			unit.unitMovement.ApproachTarget(unit, unit.GetHomeBase());
			unit.unitMovement.SetCurrentSpeed(unit, (int)unit.unitStatsModifier.movementStat.movementSpeed);
			unit.unitAttack.InterruptAttacks(unit);
			fearAttack = new NoAttack();
			unit.OverwriteAttackVerb(fearAttack);
			unit.unitAttack.retreating = true;
			if (unitEffectId != GameConstants.UnitEffectId.NONE)
			{
				visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(unitEffectId, unit);
			}
		}

		public override void EffectRemoved(Unit unit)
		{
			unit.StopSeeking();
			unit.unitMovement.Stop(unit);
			unit.RevertAttackVerb(fearAttack);

			//temp hack to show that territories should not trigger when fearing
			CapturePointUnitEffect capture = unit.GetUnitEffect<CapturePointUnitEffect>();
			if (capture != null)
			{
				capture.Activate();
			}
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
		}
	}
}
