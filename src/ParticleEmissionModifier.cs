/*
 * Sets the emission rate multiplier of this object's ParticleSystem, either directly or as a
 * fraction of emissionRateRange, and by default plays it; Awake disables play-on-awake.
 */
using UnityEngine;

public class ParticleEmissionModifier : MonoBehaviour {
	public Vector2 emissionRateRange;
	
	private ParticleSystem ps;		
	
	void Awake()
	{
		this.ps = this.GetComponent<ParticleSystem>();
		if(ps) {
			ParticleSystem.MainModule main = ps.main;
			main.playOnAwake = false;
		}
	}
	
	public void SetParticleEmissionRate(float emissionRate, bool playNow = true) {
		if(this.ps) {
			ParticleSystem.EmissionModule emission = this.ps.emission;
			emission.rateOverTimeMultiplier = emissionRate;
			
			if(playNow) {
				this.ps.Play();
			}
		}
	}

	public void SetParticleEmissionRateRelative(float rateFactor, bool playNow = true) {
		if(this.ps) {
			ParticleSystem.EmissionModule emission = this.ps.emission;
			// Mathf.Lerp clamps the factor to 0..1: a range of (10, 50) gives 30 for 0.5 and 50
			// for 2.
			emission.rateOverTimeMultiplier = Mathf.Lerp(this.emissionRateRange.x, emissionRateRange.y, rateFactor);
			
			if(playNow) {
				this.ps.Play();
			}
		}
	}

}
