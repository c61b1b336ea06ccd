/*
 * Picks the launch transform for the attack index before the base tank visualizer starts the
 * attack, so each attack fires from its own point.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
public class SuperHeavyTankUnitVisualizer : TankUnitVisualizer
{
	public Transform[] projectileLaunchTransforms;
	
	public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
	{	
		projectileLaunchTransform = projectileLaunchTransforms[attackIndex];
		
		base.AttackStarted(attackIndex, otherUnit);
	}
}
}
