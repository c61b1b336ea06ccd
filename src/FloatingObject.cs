/*
 * Offsets the object each frame from its starting local pose. It applies either a sine bob on the
 * up axis or, if that is off, random jitter, plus a sine swing of the Y angle; both sines share
 * one random phase.
 */
using UnityEngine;

public class FloatingObject : MonoBehaviour {
	public bool useHeight = true;
	public float heightMagnitude = 1f;
	public float heightFrequency = 1f;
	
	public bool useJitter;
	public float jitterMagnitude = 0.1f;
	
	public bool useRotate = true;
	public float rotationAngle;
	public float rotationFrequency;
	
	Vector3 startingPosition;
	Vector3 startingRotation;
	
	public bool useRandomTimeOffset = true;
	float timeOffset;
	
	void Awake ()
	{
		startingPosition = this.transform.localPosition;
		startingRotation = this.transform.localEulerAngles;
		
		if(this.useRandomTimeOffset) {
			this.timeOffset = Random.value * Mathf.PI / 2;
		}
	}
	
	void Update ()
	{
		if(this.useHeight)
		{
			// heightFrequency scales the amplitude just as heightMagnitude does: magnitude 1 and
			// frequency 2 bob within ±2 units, and the period stays 2π seconds.
			this.transform.localPosition = startingPosition + Vector3.up * heightMagnitude * Mathf.Sin(Time.time + this.timeOffset) * heightFrequency;
		}
		else if(this.useJitter)
		{
			this.transform.localPosition = startingPosition + Random.insideUnitSphere * this.jitterMagnitude;
		}
		
		if(this.useRotate) {
			this.transform.localEulerAngles = startingRotation + Vector3.up * this.rotationAngle * Mathf.Sin (Time.time + this.timeOffset) * this.rotationFrequency;
		}
	}
}
