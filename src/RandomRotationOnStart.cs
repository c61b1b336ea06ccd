/*
 * On Start, sets each local Euler angle to a random value between the x and y of its range.
 */
using UnityEngine;

public class RandomRotationOnStart : MonoBehaviour {
	public Vector2 xRange;
	public Vector2 yRange;
	public Vector2 zRange;

	void Start () {
		this.transform.localEulerAngles = new Vector3(Random.Range(this.xRange.x, this.xRange.y), Random.Range(this.yRange.x, this.yRange.y), Random.Range(this.zRange.x, this.zRange.y));
	}
}
