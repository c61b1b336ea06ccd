/*
 * Turns this object each frame so its forward axis faces targetTransform.
 */
using UnityEngine;

public class LookAtTransform : MonoBehaviour {
	public Transform targetTransform;

	void Update () {
		this.transform.LookAt(this.targetTransform);
	}
}
