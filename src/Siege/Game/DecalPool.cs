/*
 * Draws decals as never-dying particles of one ParticleSystem. AddDecal writes the next slot of a
 * ring of DecalData sized to maxParticles. DisplayParticles then emits a full set and overwrites
 * the live particles with the stored slots, so the system holds one particle per slot. Start must
 * run before AddDecal, because it builds the arrays.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class DecalData
	{
		public Vector3 position;
		public float rotation;
		public float size;
		public int frameNumber;
	}

	public class DecalPool : MonoBehaviour 
	{
		public float positionY = 0.25f;
		
		private ParticleSystem _particleSystem;
		
		private int maxDecals;
		
		private int particleDecalDataIndex;
		
		private DecalData[] particleData;
		private ParticleSystem.Particle[] particles;		
		
		private void Start() 
		{
			this._particleSystem = GetComponent<ParticleSystem>();
			ParticleSystem.MainModule main = _particleSystem.main;
			main.startLifetime = Mathf.Infinity;
			
			this.maxDecals = main.maxParticles;
			
			this.particles = new ParticleSystem.Particle[this.maxDecals];
			this.particleData = new DecalData[this.maxDecals];
			
			for (int i = 0; i < this.maxDecals; i++) {
				this.particleData[i] = new DecalData();
			}			
		}
		
		public void AddDecal(Vector3 position, float size) 
		{
			this.SetParticleData(position, size);
			this.DisplayParticles();
		}
		
		private void SetParticleData(Vector3 position, float size) 
		{
			// Wraps to slot 0 once every slot is used: with maxParticles 3, the fourth decal
			// replaces the first.
			if (this.particleDecalDataIndex >= this.maxDecals) {
				this.particleDecalDataIndex = 0;
			}
			 
			position.y = this.positionY;
			
			this.particleData[this.particleDecalDataIndex].position = position;
			// The int overload gives whole degrees from 0 to 359.
			this.particleData[this.particleDecalDataIndex].rotation = Random.Range(0, 360);
			this.particleData[this.particleDecalDataIndex].size = size;
			
			this.particleDecalDataIndex++;
		}
		
		private void DisplayParticles() 
		{
			this.particles = new ParticleSystem.Particle[this.particleData.Length];
			// Emitting first provides enough live particles for GetParticles to fill the whole
			// array.
			this._particleSystem.Emit(particleData.Length);
			this._particleSystem.GetParticles(particles);
			
			for (int i = 0; i < this.particleData.Length; i++) {
				this.particles[i].position = particleData[i].position;
				this.particles[i].rotation = particleData[i].rotation;
				this.particles[i].startSize = particleData[i].size;
			}

			this._particleSystem.SetParticles(particles, particles.Length);
		}
	}
}
