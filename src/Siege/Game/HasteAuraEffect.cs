/*
 * Gives each unit inside the aura radius a haste that lasts until the unit leaves. Entering adds a
 * HasteFromAuraEffect whose expiry is long.MaxValue, and leaving removes the one GetUnitEffect
 * finds. Removing the aura strips the haste from each unit in previousTickTargets.
 */
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public class HasteAuraEffect : AuraEffect
	{
		public int attackSpeedMultiplierIncrease;
		public int moveSpeedMultiplierIncrease;

		protected override void TargetAddedToRadius(Unit target)
		{
			HasteAdded(target);
		}

		protected override void TargetRemovedFromRadius(Unit target)
		{
			HasteRemoved(target);
		}

		public void HasteAdded(Unit unit)
		{
			HasteFromAuraEffect haste = new HasteFromAuraEffect();
			haste.millisecondsTillEffectExpires = long.MaxValue;
			haste.attackSpeedMultiplierIncrease = attackSpeedMultiplierIncrease;
			haste.moveSpeedMultiplierIncrease = moveSpeedMultiplierIncrease;
			unit.AddIntrinsicEffect(haste);
		}

		public void HasteRemoved(Unit unit)
		{
			HasteFromAuraEffect haste = unit.GetUnitEffect<HasteFromAuraEffect>();
			if (haste != null)
			{
				unit.RemoveEffect(haste);
			}
		}

		public override void EffectRemoved(Unit unit)
		{
			foreach (Unit target in previousTickTargets)
			{
				HasteRemoved(target);
			}
		}
	}
}
