/*
 * Sends a freshly spawned unit toward moveToPoint and, for the effect's lifetime, strips its
 * capture-point behavior and attacks. On add, it deactivates any capture effect, moves the unit to
 * the wisp layer, seeks the point at full movement speed with deceleration overridden, and swaps
 * in a NoAttack verb. On removal, it undoes each of these, reactivating capture last. moveToPoint
 * must be set before the effect is added.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public class SpawnFromUnitEffect : TimeLimitedEffect, IUnitSpellEffect
	{
		public Vector2Fixed moveToPoint;
		/// <summary>
		/// This keeps the NoAttack instance so that EffectRemoved reverts exactly the verb this
		/// effect installed.
		/// </summary>
		protected IUnitAttack spawnFromUnitAttack;
		
		public SpawnFromUnitEffect() { }
		
		public override void EffectAdded (Unit unit)
		{
			CapturePointUnitEffect capturePointUnitEffect = unit.GetUnitEffect<CapturePointUnitEffect>();
			if (capturePointUnitEffect != null)
			{
				capturePointUnitEffect.Deactivate(unit);
			}
			
			unit.MoveToWispLayer();
			unit.SetSeekPoint(moveToPoint, 100);
			unit.unitMovement.SetCurrentSpeed(unit, (int)unit.unitStatsModifier.movementStat.movementSpeed);
			unit.unitMovement.overrideDeceleration = true;
			unit.unitAttack.InterruptAttacks(unit);
			
			spawnFromUnitAttack = new NoAttack();
			unit.OverwriteAttackVerb(spawnFromUnitAttack);
		}
		
		public override void EffectRemoved (Unit unit)
		{
			unit.MoveToDefaultLayer();
			unit.StopSeeking();
			unit.unitMovement.overrideDeceleration = false;
			unit.RevertAttackVerb(spawnFromUnitAttack);
			
			CapturePointUnitEffect capturePointUnitEffect = unit.GetUnitEffect<CapturePointUnitEffect>();
			if (capturePointUnitEffect != null)
			{
				capturePointUnitEffect.Activate();
			}
		}
	}
}
