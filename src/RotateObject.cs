/*
 * Rotates the object every frame, in Update or in LateUpdate as chosen by useLateUpdate. It turns
 * by the rotation vector times rotationSpeed per second, or otherwise around local Z only.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour {
	public Vector3 rotation;
	public bool useLateUpdate;
	public bool useLocalSpace;

	public bool useRotateFunction;
	public float rotationSpeed = 1f;

	void Update () {
		if(!this.useLateUpdate) {
			if(this.useRotateFunction) {
				Space space = (this.useLocalSpace) ? Space.Self : Space.World;
				this.transform.Rotate(this.rotation * this.rotationSpeed * Time.deltaTime, space);
			}
			else {
				// This path ignores rotation and useLocalSpace: a rotationSpeed of 90 adds 90
				// degrees of Z per second.
				this.transform.localEulerAngles += Vector3.forward * Time.deltaTime * this.rotationSpeed;
			}
		}
	}

	void LateUpdate() {
		if(this.useLateUpdate) {
			if(this.useRotateFunction) {
				Space space = (this.useLocalSpace) ? Space.Self : Space.World;
				this.transform.Rotate(this.rotation * this.rotationSpeed * Time.deltaTime, space);
			}
			else {
				this.transform.localEulerAngles += Vector3.forward * Time.deltaTime * this.rotationSpeed;
			}
		}
	}
}
