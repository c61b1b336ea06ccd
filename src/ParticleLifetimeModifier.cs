/*
 * Sets a constant start lifetime on this object's ParticleSystem and by default plays it; Awake
 * stops the system from playing by itself.
 */
using UnityEngine;

public class ParticleLifetimeModifier : MonoBehaviour {
	private ParticleSystem ps;		

	void Awake()
	{
		this.ps = this.GetComponent<ParticleSystem>();
		if(ps) {
			ParticleSystem.MainModule main = ps.main;
			main.playOnAwake = false;
		}
	}
	
	public void SetParticleLifetime(float lifeTime, bool playNow = true) {
		if(this.ps) {
			ParticleSystem.MainModule main = this.ps.main;
			main.startLifetime = lifeTime;
			
			if(playNow) {
				this.ps.Play();
			}
		}
	}
}
