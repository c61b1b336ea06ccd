/*
 * Heals like RegenerationEffect, but only after a delay; until then, updates skip the base. With a
 * delay of 1000 and 500 ms updates, the fourth update is the first to heal.
 */
namespace Dalvodor.Siege.Game
{
	public class RegenerateAfterDelayEffect : RegenerationEffect
	{
		public long regenerateDelayDuration;
		public long currentDelay;
		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			if (currentDelay <= regenerateDelayDuration)
			{
				currentDelay += elapsedMilliseconds;
				return true;
			}

			return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public override void EffectAdded(Unit unit)
		{
		}

		public override void EffectRemoved(Unit unit)
		{
		}
	}
}
