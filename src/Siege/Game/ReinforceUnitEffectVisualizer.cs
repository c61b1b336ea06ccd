/*
 * Shows a reinforcement on a tower or castle. Init spawns a spawn effect and a fortification model
 * at the unit's visualizer, parents both to this object, and raises the fortification into place
 * from below. RemoveEffect replays the spawn particles, sinks the fortification, and then destroys
 * this visualizer. Castles get the castle prefabs, and every other unit gets the tower prefabs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
public class ReinforceUnitEffectVisualizer: UnitEffectVisualizer
{
	public GameObject towerFortification;
	public GameObject towerSpawnEffect;
	public GameObject castleFortification;
	public GameObject castleSpawnEffect;
	/// <summary>
	/// The vertical distance the fortification travels in each move; each move takes
	/// fortificationSinkDuration seconds.
	/// </summary>
	public float fortificationSinkDepth;
	public float fortificationSinkDuration;
	public AnimationCurve fortificationRiseCurve;
	public AnimationCurve fortificationSinkCurve;

	private Unit 		affectedUnit;
	private GameObject 	fortification;
	private GameObject	spawnEffect;

	public override void Init(Unit unit)
	{
		IUnityUnitVisualizer unitVisualizer = unit.unitVisualizer as IUnityUnitVisualizer;
		if (unitVisualizer != null)
		{
			affectedUnit = unit; 

			GameObject fortificationPrefab = this.towerFortification;
			GameObject spawnEffectPrefab = this.towerSpawnEffect;
			if (unit.unitStatsModifier.unitStats.lifeStat.isCastle)
			{
				fortificationPrefab = this.castleFortification;
				spawnEffectPrefab = this.castleSpawnEffect;
			}
			else
			{
				fortificationPrefab = this.towerFortification;
				spawnEffectPrefab = this.towerSpawnEffect;
			}

			spawnEffect = GameObject.Instantiate(spawnEffectPrefab, unitVisualizer.transform.position, unitVisualizer.visualizerRotation);
			spawnEffect.transform.parent = this.transform;

			fortification = GameObject.Instantiate(fortificationPrefab, unitVisualizer.transform.position, unitVisualizer.visualizerRotation);
			fortification.transform.parent = this.transform;

			Vector3 fortificationStartPos = fortification.transform.localPosition;
			// The rise starts fortificationSinkDepth below the instantiated position and ends at
			// it.
			Vector3 fortificationEndPos = fortification.transform.localPosition - (Vector3.up * fortificationSinkDepth);

			StartCoroutine(MoveFortification(fortification.transform, fortificationEndPos, fortificationStartPos, fortificationRiseCurve));
		}
	}

	public override void RemoveEffect()
	{
		IUnityUnitVisualizer unitVisualizer = affectedUnit.unitVisualizer as IUnityUnitVisualizer;
		if(unitVisualizer != null)
		{
			spawnEffect.GetComponent<ParticleSystem>().Play();

			 // Sinks the fortification by the same depth from wherever it is now, and passes
			 // destroy so that the visualizer is removed when the move ends.
			 Vector3 fortificationStartPos = fortification.transform.localPosition;
			 Vector3 fortificationEndPos = fortification.transform.localPosition - (Vector3.up * fortificationSinkDepth);
			 StartCoroutine(MoveFortification(fortification.transform, fortificationStartPos, fortificationEndPos, fortificationRiseCurve, true));
		}
		else
		{
			DestroyUnitEffectVisualizer();
		}
	}

	protected IEnumerator MoveFortification(Transform fortificationRoot, Vector3 startPos, Vector3 endPos, AnimationCurve curve, bool destroy=false)
	{
		float riseDelta = 0;
		// Elapsed time is clamped to the range 0 to 1 before the curve is evaluated. The final
		// assignment to endPos places the model exactly, even if the curve does not end at 1.
		while(riseDelta < fortificationSinkDuration)
		{
			riseDelta += Time.deltaTime;
			
			float t = Mathf.Clamp01(riseDelta/fortificationSinkDuration);
			float lerpValue = curve.Evaluate(t);
			
			fortificationRoot.localPosition = Vector3.Lerp(startPos, endPos, lerpValue);
			
			yield return null;
		}
		
		fortificationRoot.localPosition = endPos;

		if (destroy)
		{
			DestroyUnitEffectVisualizer();
		}
	}

	private void DestroyUnitEffectVisualizer()
	{
		// Don't destroy this game object until all visual effects that are attached to it are destroyed
		if (this != null)
		{
			// The Unity null check fails once this component has been destroyed, so a repeat call
			// does nothing. Effects in parentToEffectTransform are moved under this object first
			// so that they go away with it after destroyVisualDelay seconds.
			foreach (Transform parentToEffectTransform in this.parentToEffectTransform)
			{
				parentToEffectTransform.SetParent(transform, true);
			}
			this.transform.SetParent(null, true); // orphan myself
			Destroy(this.gameObject, destroyVisualDelay);
			Destroy(this);
		}
	}
}
}
