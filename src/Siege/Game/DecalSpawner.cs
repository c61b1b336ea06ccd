/*
 * Turns collisions of this object's particles, or direct calls, into decals placed through
 * DestructionManager.instance. Each decal gets a random size between decalMinSize and decalMaxSize
 * and optional smoke. Nothing spawns when no manager instance exists.
 */
using UnityEngine;
using System.Collections.Generic;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public class DecalSpawner : MonoBehaviour
	{
		public DestructionManager.DecalType decalType;
		public float decalMinSize;
		public float decalMaxSize;
		
		public float decalSpawnChance = 1f;

		public bool addPersistentSmoke;

		ParticleSystem particleSys;
		List<ParticleCollisionEvent> collisionEvents;

		void Awake()
		{
			particleSys = GetComponent<ParticleSystem>();
			if(particleSys) {
				collisionEvents = new List<ParticleCollisionEvent>();
			}
		}
		
		void OnParticleCollision(GameObject other)
		{
			// The list is refilled with this collision's events on each call.
			ParticlePhysicsExtensions.GetCollisionEvents(this.particleSys, other, this.collisionEvents);
            
			for (int i = 0; i < this.collisionEvents.Count; i++) {
				// Chances of 0.99 and up spawn at every hit; lower values act as a per-hit
				// probability, so 0.3 spawns about three times in ten.
				if(this.decalSpawnChance < 0.99f) {
					if(Random.value < decalSpawnChance) {
						SpawnDecal(this.collisionEvents[i].intersection);
					}	
				}
				else {
					SpawnDecal(this.collisionEvents[i].intersection);
				}
			}			
		}

		public void SpawnDecal()
		{
			this.SpawnDecal(this.transform.position);
		}
		
		public void SpawnDecal(Vector3 position) 
		{
			if(DestructionManager.instance) {
				float finalDecalSize = Random.Range(this.decalMinSize, this.decalMaxSize);
				DestructionManager.instance.SpawnDecal(this.decalType, position, finalDecalSize);
				
				if(this.addPersistentSmoke) {
					DestructionManager.instance.SpawnSmoke(position);
				}
			}
		}		
	}
}
