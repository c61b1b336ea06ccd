/*
 * Drives the radioman's two attack looks: attack 0 shows a radio and draws an air-strike line from
 * the unit to the next strike point, and attack 1 shows a pistol. Init tints the reticle, line and
 * dots with the team's color and material, then hides the line parts. AttackStarted launches the
 * AirStrikeLine coroutine, AttackHitTarget plays the reticle at the next strike point, and
 * AttackInterrupted stops the coroutine and hides everything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
public class RadiomanUnitVisualizer : UnitVisualizer
{
	public GameObject pistol;
	public GameObject radio;
	/// <summary>
	/// Indexed by TeamSide, as is airStrikeDotMaterials.
	/// </summary>
	public Color[] airStrikeEffectColors;
	public ParticleSystem airStrikeReticle;
	public LineRenderer airStrikeLine;
	/// <summary>
	/// Seconds the fully drawn line stays visible before it is hidden.
	/// </summary>
	public float airStrikeLineHideDelay;
	public Transform airStrikeStartDot;
	public Transform airStrikeEndDot;
	public Material[] airStrikeDotMaterials;
	
	private RadiomanAttack radiomanAttack;
	/// <summary>
	/// Kept so that AttackInterrupted can stop a line that is still animating.
	/// </summary>
	private Coroutine airStrikeLineCoroutine;
	
	public override void Init(Unit unit)
	{
		base.Init(unit);
		
		SetAttackMode(0);
		
		this.radiomanAttack = (unit.unitAttack as RadiomanAttack);

		var main = airStrikeReticle.main;
		main.startColor = airStrikeEffectColors[this.TeamSide];
		
		airStrikeStartDot.GetComponent<MeshRenderer>().sharedMaterial = airStrikeDotMaterials[this.TeamSide];
		airStrikeEndDot.GetComponent<MeshRenderer>().sharedMaterial = airStrikeDotMaterials[this.TeamSide];
		
		airStrikeLine.startColor = airStrikeEffectColors[this.TeamSide];
		airStrikeLine.endColor = airStrikeEffectColors[this.TeamSide];

		// World space lets SetPosition take the world points computed in AttackStarted directly.
		airStrikeLine.useWorldSpace = true;

		airStrikeLine.gameObject.SetActive(false);
		airStrikeStartDot.gameObject.SetActive(false);
		airStrikeEndDot.gameObject.SetActive(false);
	}

	public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
	{
		SetAttackMode(attackIndex);
		if (attackIndex == 0)
		{
			Vector3 unitPos = unit.Position.ToVector3();
			Vector3 next = radiomanAttack.nextAirStrikePosition.ToVector3();
			// Both ends of the line are raised 0.55 units above the simulation positions.
			unitPos += Vector3.up * 0.55f;
			next += Vector3.up * 0.55f;
			airStrikeLineCoroutine = StartCoroutine(AirStrikeLine(unitPos, next));
		}

		base.AttackStarted(attackIndex, otherUnit);
	}
	
	IEnumerator AirStrikeLine(Vector3 startPos, Vector3 targetPos)
	{		
		// Get game speed multiplier for drawing line at approprite speed
		float gameSpeedMultiplier = 1f;
		if (GameCoordinator.instance != null && GameCoordinator.instance.gameSimulationContext != null && GameCoordinator.instance.gameSimulationContext.ruleset != null)
		{
			// The ruleset stores the speed multiplier in thousandths, so 2000 becomes 2.0; without
			// a context or ruleset the multiplier stays at 1.
			gameSpeedMultiplier = GameCoordinator.instance.gameSimulationContext.ruleset.MatchRuleset.GameSpeedMultiplier / 1000f;
		}

		// Calculate line draw duration
		float lineDrawDuration = 0f;
		MultipleAttackStatModifier stat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
		// The draw time is the first damage delay in milliseconds, converted to seconds and
		// divided by the speed. For example, a 1500 ms delay at a multiplier of 2.0 gives 0.75
		// seconds.
		lineDrawDuration = (int) stat.durationsUntilDamage[0] / 1000f;
		lineDrawDuration /= gameSpeedMultiplier;
		
		// Draw line
		airStrikeLine.gameObject.SetActive(true);
		airStrikeStartDot.gameObject.SetActive(true);

		float progress = 0f;
		// The line tip moves from start to target in proportion to elapsed time over draw time.
		// The end dot appears only after this loop finishes.
		while(progress <= lineDrawDuration)
		{			
			airStrikeStartDot.position = startPos;
			airStrikeEndDot.position = targetPos;

			Vector3 lineEndPos = Vector3.Lerp(startPos, targetPos, Mathf.Clamp01(progress / (lineDrawDuration)));			
			airStrikeLine.SetPosition(0, startPos);
			airStrikeLine.SetPosition(1, lineEndPos);
			
			progress += Time.deltaTime;
			
			yield return null;
		}
		
		airStrikeEndDot.gameObject.SetActive(true);

		// Wait for specified amount of time after draw line completes
		while(progress < lineDrawDuration + airStrikeLineHideDelay)
		{			
			airStrikeStartDot.position = startPos;
			airStrikeEndDot.position = targetPos;

			airStrikeLine.SetPosition(0, startPos);
			airStrikeLine.SetPosition(1, targetPos);
			
			progress += Time.deltaTime;
			
			yield return null;
		}
		
		// Hide line
		airStrikeLine.gameObject.SetActive(false);
		airStrikeStartDot.gameObject.SetActive(false);
		airStrikeEndDot.gameObject.SetActive(false);
	}

	public override void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit)
	{
		base.AttackHitTarget(attackIndex, otherUnit);
		if (attackIndex == 0)
		{
			Vector3 next = radiomanAttack.nextAirStrikePosition.ToVector3();
			// The reticle is placed 0.5 units above nextAirStrikePosition as read right after the
			// hit.
			airStrikeReticle.transform.position = next + Vector3.up * 0.5f;
			airStrikeReticle.Play();
		}
	}
	
	private void SetAttackMode(int attackIndex)
	{
		// Animator mode 0 pairs with the radio and mode 1 with the pistol; any other index changes
		// nothing.
		if (attackIndex == 0)
		{
			modelAnimator.SetFloat(animModeHash, 0f);

			this.radio.SetActive(true);
			this.pistol.SetActive(false);
		}
		else if (attackIndex == 1)
		{
			modelAnimator.SetFloat(animModeHash, 1f);

			this.radio.SetActive(false);
			this.pistol.SetActive(true);
		}
	}

	public override void AttackInterrupted(int attackIndex)
	{
		base.AttackInterrupted(attackIndex);
		
		// The line parts are hidden even when no coroutine was ever started.
		if(airStrikeLineCoroutine != null)
		{
			StopCoroutine(airStrikeLineCoroutine);
		}

		airStrikeLine.gameObject.SetActive(false);
		airStrikeStartDot.gameObject.SetActive(false);
		airStrikeEndDot.gameObject.SetActive(false);
	}
}
}
