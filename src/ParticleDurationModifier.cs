/*
 * Sets the duration of this object's ParticleSystem, which is held back from playing on awake, and
 * by default plays it.
 */
using UnityEngine;

public class ParticleDurationModifier : MonoBehaviour {
	public bool subtractLifetime;
	
	private ParticleSystem ps;		

	void Awake()
	{
		this.ps = this.GetComponent<ParticleSystem>();
		if(ps) {
			ParticleSystem.MainModule main = ps.main;
			main.playOnAwake = false;
		}
	}
	
	public void SetParticleDuration(float duration, bool playNow = true) {
		if(this.ps) {
			ParticleSystem.MainModule main = this.ps.main;
			// 3 s requested with a 1 s lifetime gives 2 s of emission.
			if(this.subtractLifetime) {
				duration -= main.startLifetime.constant;
			}
			main.duration = duration;
			
			if(playNow) {
				this.ps.Play();
			}
		}
	}
	
}
