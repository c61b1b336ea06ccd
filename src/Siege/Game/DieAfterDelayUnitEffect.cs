/*
 * Kills the unit once its own countdown of millisecondsTillEffectExpires reaches zero, without
 * calling the base update. For example, 300 ms left and a 500 ms update trigger HandleDeath and
 * return false.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public class DieAfterDelayUnitEffect : TimeLimitedEffect
	{
		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			millisecondsTillEffectExpires -= elapsedMilliseconds;
			if (millisecondsTillEffectExpires <= 0)
			{
				unit.unitDeath.HandleDeath(unit);
				return false;
			}

			return true;
		}

		public override void EffectAdded(Unit unit)
		{
		}

		public override void EffectRemoved(Unit unit)
		{
		}
	}
}
