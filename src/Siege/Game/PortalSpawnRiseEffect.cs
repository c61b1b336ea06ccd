/*
 * Keeps a unit still on the wisp layer, with no attack, while it rises from a portal. Its layer
 * and attack verb are restored on removal.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public class PortalSpawnRiseEffect : TimeLimitedEffect
	{
		public IUnitEffectVisualizer visualizer;
		public long riseDelayRemaining;
		protected IUnitAttack portalRiseAttack;
		protected long effectTriggerTime;
		protected bool effectTriggered;

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			// Until riseDelayRemaining runs out, updates return true without calling the base
			// update. With 600 ms and 250 ms updates, the delay ends on the third update, which
			// ticks the visual and still skips the base; later updates go to the base.
			if (!effectTriggered)
			{
				riseDelayRemaining -= elapsedMilliseconds;
				if (riseDelayRemaining <= 0)
				{
					effectTriggered = true;
					visualizer.TickEffect();
				}
				return true;
			}
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded(Unit unit)
		{
			unit.MoveToWispLayer();
			unit.unitAttack.InterruptAttacks(unit);
			portalRiseAttack = new NoAttack();
			unit.OverwriteAttackVerb(portalRiseAttack);
			unit.unitMovement.Stop(unit);
			visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.PortalSpawn, unit);
		}

		public override void EffectRemoved(Unit unit)
		{
			unit.MoveToDefaultLayer();
			unit.StopSeeking();
			unit.unitMovement.overrideDeceleration = false;
			unit.RevertAttackVerb(portalRiseAttack);
			if (visualizer != null)
			{
				visualizer.RemoveEffect();
			}
		}
	}
}
