/*
 * Emits pooled TrailEmitterTrail copies of trailTemplate from random points around this object.
 * Start builds maxTrails copies parented here and hides the template. While the emitter is active,
 * EmitTrail activates one idle trail and schedules itself again after 1 / trailsPerSecond seconds.
 * A positive emitterLifeTime ends emission through Stop, and a tick where every trail is busy
 * emits nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrailEmitter : MonoBehaviour
{
	public enum TrailEmitterShape
	{
		Sphere,
		Hemisphere,
		Circle,
		Line
	}

	public bool playOnStart;
	public float startDelay;

	public TrailEmitterTrail trailTemplate;
	public int maxTrails;
	public float emitterLifeTime;
	public float trailsPerSecond;
	public Vector2 trailLifeTime;
	public Vector2 radiusOffset;
	public float radiusScale { get; set; }
	public TrailEmitterShape shape;

	bool emitterValid;
	bool emitterActive;

	TrailEmitterTrail[] trails;

	float emissionStopTime;

	float nextEmissionTime;

	List<TrailEmitterTrail> availableTrails = new List<TrailEmitterTrail>();

	void Start()
	{
		if (trailTemplate == null)
		{
			Debug.LogWarning("TrailEmitter missing reference for trailTemplate");
			emitterValid = false;

			return;
		}

		emitterValid = true;

		// This is reset to 1 here, so a scale set before Start is overwritten.
		radiusScale = 1f;

		trails = new TrailEmitterTrail[maxTrails];

		for (int i = 0; i < trails.Length; i++)
		{
			trails[i] = Instantiate(trailTemplate, transform.position, transform.rotation);
			trails[i].transform.parent = this.transform;

			trails[i].Initialize(this);
		}

		trailTemplate.gameObject.SetActive(false);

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
			StartEmitter();
		}
	}

	IEnumerator StartAfterDelay()
	{
		yield return new WaitForSeconds(startDelay);

		StartEmitter();
	}

	public void StartEmitter()
	{
		if (!emitterValid)
		{
			return;
		}

		if (emitterLifeTime > 0f)
		{
			StartCoroutine(StopAfterDelay());
		}

		emitterActive = true;

		EmitTrail();
	}

	IEnumerator StopAfterDelay()
	{
		yield return new WaitForSeconds(emitterLifeTime);

		Stop();
	}

	public void Stop()
	{
		if (!emitterValid)
		{
			return;
		}

		emitterActive = false;
	}

	IEnumerator EmitAfterDelay()
	{
		// For trailsPerSecond 4, this waits 0.25 seconds between emissions.
		yield return new WaitForSeconds(1f / trailsPerSecond);

		EmitTrail();
	}

	void EmitTrail()
	{
		// Stop only clears the flag, and the pending emission chain ends here on its next tick.
		if (!emitterActive)
		{
			return;
		}

		availableTrails.Clear();

		for (int i = 0; i < trails.Length; i++)
		{
			if (!trails[i].active)
			{
				availableTrails.Add(trails[i]);
			}
		}

		if (availableTrails.Count > 0)
		{
			availableTrails[0].Activate();
		}

		StartCoroutine(EmitAfterDelay());
	}

	public Vector3 GetEmissionPoint()
	{
		Vector3 point = Random.onUnitSphere * (Random.Range(radiusOffset.x, radiusOffset.y) * radiusScale);

		if (shape == TrailEmitterShape.Hemisphere)
		{
			if (point.y < 0f)
			{
				// Lower points are mirrored upward, so hemisphere points keep y at 0 or above.
				point = new Vector3(point.x, point.y * -1f, point.z);
			}
		}
		else if (shape == TrailEmitterShape.Circle)
		{
			point = new Vector3(point.x, 0f, point.z);
		}
		else if (shape == TrailEmitterShape.Line)
		{
			// The Line shape ignores the sphere point and places a point along local z at a
			// distance taken from radiusOffset, without radiusScale.
			point = new Vector3(0f, 0f, Random.Range(radiusOffset.x, radiusOffset.y));
		}

		return point;
	}
}
