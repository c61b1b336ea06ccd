/*
 * Shrinks a two-point line from a fixed end point into this object's position over
 * collapseDuration, then hides it. StartCollapse fetches the LineRenderer, so it must be called
 * before the coroutine runs.
 */
using System.Collections;
using UnityEngine;

public class CollapsingTrail : MonoBehaviour {
	public bool active {get; set;}
	
	public float collapseDuration = 0.5f;
	public AnimationCurve collapseCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	
	public Vector3 endPoint { get; set; }
	
	LineRenderer lineRenderer;
	float collapseProgress;
	
    public void StartCollapse(Vector3 end) {
		this.endPoint = end;
		this.lineRenderer = this.GetComponent<LineRenderer>();
		this.lineRenderer.sortingLayerName = "Effects";
        StartCoroutine(CollapseTrail());
    }

	private IEnumerator CollapseTrail() {
		this.collapseProgress = 0f;
		this.lineRenderer.useWorldSpace = true;
		this.lineRenderer.positionCount = 2;
		while(this.collapseProgress <= this.collapseDuration)
		{
			this.collapseProgress += Time.deltaTime;
			
			float t = this.collapseProgress / this.collapseDuration;
			// The far point moves from endPoint toward the object by the curve value: with
			// duration 0.5 and a linear curve it is halfway after 0.25 s, and the loop ends once
			// progress passes the duration.
			Vector3 endPosition = Vector3.Lerp(this.endPoint, this.transform.position, this.collapseCurve.Evaluate(t));
			
			this.lineRenderer.SetPosition(0, this.transform.position);
			this.lineRenderer.SetPosition(1, endPosition);
			
			yield return null;
		}
		this.lineRenderer.enabled = false;
	}
}
