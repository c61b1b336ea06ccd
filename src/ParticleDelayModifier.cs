/*
 * Sets the start delay of this object's ParticleSystem and by default plays it; Awake turns off
 * play-on-awake so the system waits for that call.
 */
using UnityEngine;

public class ParticleDelayModifier : MonoBehaviour {
	private ParticleSystem ps;		
	
	void Awake()
	{
		this.ps = this.GetComponent<ParticleSystem>();
		if(ps) {
			ParticleSystem.MainModule main = ps.main;
			main.playOnAwake = false;
		}
	}
	
	public void SetParticleStartDelay(float delay, bool playNow = true) {
		if(this.ps) {
			ParticleSystem.MainModule main = this.ps.main;
			main.startDelay = delay;
			
			if(playNow) {
				this.ps.Play();
			}
		}
	}
}
