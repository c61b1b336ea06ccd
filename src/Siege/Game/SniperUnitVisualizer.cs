/*
 * Pins the sniper's attack lines to the target's position when an attack starts, and releases the
 * pin at fire time if the target is still alive.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
public class SniperUnitVisualizer : UnitVisualizer
{
	public TargetedLineRenderer[] attackLineRenderers;
	
	public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
	{
		if (otherUnit != null)
		{
			IUnityUnitVisualizer unityOtherUnit = otherUnit as IUnityUnitVisualizer;
			if (unityOtherUnit != null)
			{
				for(int i = 0; i < attackLineRenderers.Length; ++i)
				{
					attackLineRenderers[i].useFixedEndPoint = true;
					attackLineRenderers[i].fixedEndPoint = unityOtherUnit.transform.position;
				}
			}
		}

		base.AttackStarted(attackIndex, otherUnit);
	}

	public override void FireAttack(int attackIndex, IUnitVisualizer otherUnit)
	{
		// If the target died before the shot, the lines keep the position captured in
		// AttackStarted.
		if (unit.unitAttack.currentTarget.Alive)
		{
			for(int i = 0; i < attackLineRenderers.Length; ++i)
			{
				attackLineRenderers[i].useFixedEndPoint = false;
			}
		}

		base.FireAttack(attackIndex, otherUnit);
	}
}
}
