
namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Sends the unit on the wisp layer toward its default target, with no attacks and no
	/// capturing, until the effect ends.
	/// </summary>
	public class MoveToEnemyCastleEffect : TimeLimitedEffect, IUnitSpellEffect
	{
		protected IUnitAttack moveToCastleAttack;

		public override void EffectAdded(Unit unit)
		{
			//temp hack to show that territories should not trigger when fearing
			CapturePointUnitEffect capture = unit.GetUnitEffect<CapturePointUnitEffect>();
			if (capture != null)
			{
				capture.Deactivate(unit);
			}
			unit.MoveToWispLayer();
			// Seeks the default target. EffectRemoved calls StopSeeking.
			unit.SetSeekOther(unit.GetDefaultTarget(), 100);
			unit.unitMovement.SetCurrentSpeed(unit, (int)unit.unitStatsModifier.movementStat.movementSpeed);
			// Turned off again on removal.
			unit.unitMovement.overrideDeceleration = true;
			unit.unitAttack.InterruptAttacks(unit);
			moveToCastleAttack = new NoAttack();
			unit.OverwriteAttackVerb(moveToCastleAttack);
		}

		public override void EffectRemoved(Unit unit)
		{
			unit.MoveToDefaultLayer();
			unit.StopSeeking();
			unit.unitMovement.overrideDeceleration = false;
			unit.RevertAttackVerb(moveToCastleAttack);

			//temp hack to show that territories should not trigger when fearing
			CapturePointUnitEffect capture = unit.GetUnitEffect<CapturePointUnitEffect>();
			if (capture != null)
			{
				capture.Activate();
			}
		}
	}
}
