/*
 * Sets a constant start size on this object's ParticleSystem, either directly or as a fraction of
 * startSizeRange, and by default plays it; Awake disables play-on-awake.
 */
using UnityEngine;

public class ParticleStartSizeModifier : MonoBehaviour {
	public Vector2 startSizeRange;
	
	private ParticleSystem ps;
	
	void Awake()
	{
		this.ps = this.GetComponent<ParticleSystem>();
		if(ps) {
			ParticleSystem.MainModule main = ps.main;
			main.playOnAwake = false;
		}
	}

	public void SetParticleStartSize(float startSize, bool playNow = true) {
		if(this.ps) {
			ParticleSystem.MainModule main = this.ps.main;
			main.startSize = startSize;
			
			if(playNow) {
				this.ps.Play();
			}
		}
	}

	public void SetParticleStartSizeRelative(float sizeFactor, bool playNow = true) {
		if(this.ps) {
			ParticleSystem.MainModule main = this.ps.main;
			// The factor is clamped to 0..1: with range (1, 3), 0.5 gives 2 and -1 gives 1.
			main.startSize = Mathf.Lerp(this.startSizeRange.x, startSizeRange.y, sizeFactor);
			
			if(playNow) {
				this.ps.Play();
			}
		}
	}
}
