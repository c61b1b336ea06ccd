/*
 * Fills a countdown display on the unit's visualizer while a SpawnUnitAndDieEffect runs, using the
 * effect's spawn time as the full length.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
public class SpawnUnitAndDieVisualizer : UnitEffectVisualizer
{
	public long spawnInMilliseconds{get; set;}

	private CountdownVisualizer countDownEffect;

	public override void Init(Unit unit)
	{
		base.Init(unit);

		SpawnUnitAndDieEffect spawnUnitAndDieEffect = unit.GetUnitEffect<SpawnUnitAndDieEffect>();
		if (spawnUnitAndDieEffect != null)
		{
			spawnInMilliseconds = spawnUnitAndDieEffect.stat.spawnInMilliseconds;
		}

		IUnityUnitVisualizer unitVisualizer = unit.unitVisualizer as IUnityUnitVisualizer;
		if (unitVisualizer != null)
		{
			countDownEffect = unitVisualizer.gameObject.GetComponent<CountdownVisualizer>();
			if (countDownEffect != null)
			{
				// A team material index of 0 maps to countdown style 0; any other value maps to 1.
				countDownEffect.Init(GameCoordinator.instance.teamMaterialIndex[unit.playerIndex] == 0 ? 0 : 1);
			}
		}
	}
	
	public override void UpdateEffect(Unit unit, long accumulatedMilliseconds)
	{
		if (countDownEffect != null)
		{
			// Progress is elapsed time over total time, so 1500 of 3000 ms gives 0.5.
			countDownEffect.UpdateCountDown((float) accumulatedMilliseconds/(float) spawnInMilliseconds);
		}
	}
}
}
