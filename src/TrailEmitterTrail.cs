/*
 * Runs one pooled trail; Initialize must run first, because it finds the renderer and captures the
 * base and faded colours. Activate takes a lifetime from the parent's trailLifeTime range and an
 * emission point, turns to face that point and places the trail renderer at the start of its path.
 * Update then moves the renderer along local z toward or away from the centre while fading its
 * colour. When the lifetime ends, Deactivate hides the trail so the emitter can reuse it.
 */
using UnityEngine;

public class TrailEmitterTrail : MonoBehaviour
{
	public bool moveOutward;

	TrailRenderer trailRenderer;
	Transform trailTransform;

	Color trailBaseColor;
	Color trailFadeColor;

    public bool active { get; set; }
	public float lifeTime { get; set; }
	public float lifeProgress { get; set; }

	public TrailEmitter parentEmitter { get; set; }

	public AnimationCurve fadeCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);

	Vector3 emitPos;

	public void Initialize(TrailEmitter parent)
	{
		parentEmitter = parent;
		active = false;

		trailRenderer = GetComponentInChildren<TrailRenderer>();
		trailRenderer.sortingLayerName = "Effects";
		trailTransform = trailRenderer.GetComponent<Transform>();

		trailBaseColor = trailRenderer.material.GetColor("_Color");
		trailFadeColor = new Color(trailBaseColor.r, trailBaseColor.g, trailBaseColor.b, 0f);

		trailRenderer.enabled = false;
	}

	void Update()
	{
		if (!active)
		{
			return;
		}

		if (lifeProgress <= lifeTime)
		{
			lifeProgress += Time.deltaTime;
			// With lifeTime 2 and progress 0.5, t is 0.25, a quarter of the way along the path.
			float t = lifeProgress / lifeTime;

			if (moveOutward)
			{
				trailTransform.localPosition = Vector3.Lerp(Vector3.zero, emitPos, t);
			}
			else
			{
				trailTransform.localPosition = Vector3.Lerp(emitPos, Vector3.zero, t);
			}

			trailRenderer.material.SetColor("_Color", Color.Lerp(trailFadeColor, trailBaseColor, fadeCurve.Evaluate(t)));
		}
		else
		{
			Deactivate();
		}
	}

	public void Activate()
	{
		lifeTime = Random.Range(parentEmitter.trailLifeTime.x, parentEmitter.trailLifeTime.y);
		lifeProgress = 0f;
		transform.parent = parentEmitter.transform;

		emitPos = parentEmitter.GetEmissionPoint();
		// The trail object faces the emission direction, so local z positions below lie along its
		// own axis.
		transform.LookAt(transform.position + emitPos);

		float radialDistance = Vector3.Distance(Vector3.zero, emitPos);
		emitPos = new Vector3(0f, 0f, radialDistance);

		if (moveOutward)
		{
			trailTransform.localPosition = Vector3.zero;
		}
		else
		{
			trailTransform.localPosition = new Vector3(0f, 0f, radialDistance);
		}

		trailRenderer.enabled = true;
		trailRenderer.material.SetColor("_Color", trailBaseColor);
		// Clear removes the points left from the previous use, so no streak joins the old position
		// to the new one.
		trailRenderer.Clear();

		active = true;
	}

	public void Deactivate()
	{
		active = false;
		trailRenderer.enabled = false;
	}
}
