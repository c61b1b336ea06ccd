/*
 * Draws a three-point world-space line from this object to an end point. The end point is
 * fixedEndPoint when useFixedEndPoint is set, otherwise a point offset from target, otherwise a
 * point just in front of this object. Play starts the line at once or after startDelay, and Update
 * keeps the points and the end effect in place while the line is visible. LineSequence fades the
 * material colour through lineFadeCurve over lineLifeTime and then calls Stop. With lineLifeTime 0
 * or less, no fade runs and the line stays until Stop is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TargetedLineRenderer : MonoBehaviour
{
	public bool playOnStart;
	public float startDelay;

	public float lineLifeTime = 1f;
	public AnimationCurve lineFadeCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);

	public Transform target;

	public Transform endPointEffect;
	public ParticleSystem endPointParticles;

	public float endPointOffset;

	public bool useFixedEndPoint { get; set; }
	public Vector3 fixedEndPoint { get; set; }

	public bool overrideLineWidth { get; set; }
	public float lineWidth { get; set; }

	bool isVisible;

	LineRenderer lineRenderer;
	int colorHash;
	int scrollTimeHash;

	Color startColor;
	Color fadeColor;

	Coroutine lineSequence;

	void Awake()
	{
		lineRenderer = GetComponent<LineRenderer>();
		colorHash = Shader.PropertyToID("_Color");
		scrollTimeHash = Shader.PropertyToID("_ScrollTimeOffset");
	}

	void Start()
	{
		if (lineRenderer != null)
		{
			if (lineLifeTime > 0f)
			{
				// The colours are captured only when a fade will run; fadeColor is the same colour
				// with zero alpha.
				startColor = lineRenderer.material.GetColor(colorHash);
				fadeColor = new Color(startColor.r, startColor.g, startColor.b, 0f);
			}

			lineRenderer.enabled = false;
		}

		if (playOnStart)
		{
			Play();
		}
	}

	public void Play()
	{
		if (startDelay > 0f)
		{
			StartCoroutine(StartAfterDelay());
		}
		else
		{
			StartLine();
		}
	}

	IEnumerator StartAfterDelay()
	{
		yield return new WaitForSeconds(startDelay);

		StartLine();
	}

	void StartLine()
	{
		if (lineSequence != null)
		{
			StopCoroutine(lineSequence);
			lineSequence = null;
			// Stop clears useFixedEndPoint, so the flag is saved and restored here; a restart then
			// keeps a fixed end point that was set before Play.
			bool keepFixedEndPoint = useFixedEndPoint;
			Stop();
			useFixedEndPoint = keepFixedEndPoint;
		}

		isVisible = true;

		if (lineRenderer != null && lineRenderer.material.HasProperty(scrollTimeHash))
		{
			// This gives each started line its own phase of the scrolling material.
			lineRenderer.material.SetFloat(scrollTimeHash, Random.Range(0f, 3f));
		}

		if (lineRenderer != null)
		{
			lineRenderer.positionCount = 3;
			lineRenderer.useWorldSpace = true;

			lineRenderer.SetPosition(0, this.transform.position);

			lineRenderer.SetPosition(2, GetEndPointPosition());

			// The middle point is the midpoint of the two ends; ends at x 0 and x 4 give x 2.
			lineRenderer.SetPosition(1, (lineRenderer.GetPosition(0) + lineRenderer.GetPosition(2)) * 0.5f);

			if (overrideLineWidth)
			{
				lineRenderer.widthMultiplier = lineWidth;
			}

			lineRenderer.enabled = true;
		}

		if (endPointEffect != null)
		{
			endPointEffect.position = GetEndPointPosition();
		}

		if (endPointParticles != null)
		{
			endPointParticles.Simulate(0.01f);
			endPointParticles.Play();
		}

		if (lineLifeTime > 0f)
		{
			lineSequence = StartCoroutine(LineSequence());
		}
	}

	IEnumerator LineSequence()
	{
		float lineProgress = 0f;

		float particleStopTime = 1f;
		if (endPointParticles != null)
		{
			var ma = endPointParticles.main;
			// The particles stop at this fraction of the lifetime; a duration of 0.25 with a
			// lifetime of 1.5 gives 0.5, so they stop halfway. A duration of 1 or more gives 0,
			// which stops them on the first frame.
			particleStopTime = Mathf.Clamp01((1f - ma.duration) / lineLifeTime);
		}

		while (lineProgress <= lineLifeTime)
		{
			lineProgress += Time.deltaTime;
			float t = Mathf.Clamp01(lineProgress / lineLifeTime);

			if (endPointParticles != null && endPointParticles.isPlaying && t >= particleStopTime)
			{
				endPointParticles.Stop();
			}

			lineRenderer.material.SetColor(colorHash, Color.Lerp(fadeColor, startColor, lineFadeCurve.Evaluate(t)));

			yield return null;
		}

		lineSequence = null;
		Stop();
	}

	public void Stop(bool stopCoroutines)
	{
		if (lineSequence != null && stopCoroutines)
		{
			StopCoroutine(lineSequence);
		}

		Stop();
	}

	public void Stop()
	{
		isVisible = false;

		useFixedEndPoint = false;

		if (lineRenderer != null)
		{
			lineRenderer.enabled = false;
		}

		if (endPointParticles != null)
		{
			endPointParticles.Stop();
		}
	}

	Vector3 GetEndPointPosition()
	{
		Vector3 vec;

		vec = transform.position + transform.forward * 0.1f;

		if (target != null)
		{
			// This pulls the end back from the target toward this object by endPointOffset; a
			// negative offset pushes it past the target.
			vec = target.position + Vector3.Normalize(transform.position - target.position) * endPointOffset;
		}

		if (useFixedEndPoint)
		{
			vec = fixedEndPoint;
		}

		return vec;
	}

	void Update()
	{
		if (lineRenderer != null && isVisible)
		{
			lineRenderer.SetPosition(0, this.transform.position);

			lineRenderer.SetPosition(2, GetEndPointPosition());

			lineRenderer.SetPosition(1, (lineRenderer.GetPosition(0) + lineRenderer.GetPosition(2)) * 0.5f);

			if (endPointEffect != null)
			{
				endPointEffect.position = GetEndPointPosition();
				endPointEffect.LookAt(this.transform.position);
			}
		}
	}
}
