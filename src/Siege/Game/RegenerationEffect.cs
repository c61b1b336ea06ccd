/*
 * Heals a unit at millihealthPerSecond while the effect lasts, truncated on each update: 2000 per
 * second over 16 ms heals 32.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public class RegenerationEffect : TimeLimitedEffect
	{
		public long millihealthPerSecond;
		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			long regenAmount = millihealthPerSecond * elapsedMilliseconds / 1000;
			unit.unitLife.HealDamage(unit, regenAmount);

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
